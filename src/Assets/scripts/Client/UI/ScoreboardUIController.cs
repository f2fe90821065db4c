/*
 * Fills a fixed list of scoreboard rows from server updates, keeps a crown on the first-placed
 * player and tells GameFeedbackUI when the local player's position changes. _points caches each
 * row's last shown value so its text is only rewritten on change. _localPlayerIndex remembers the
 * local player's last row. Rows past the update's item count are hidden.
 */
using Common;
using System;
using TMPro;
using UnityEngine;

namespace Client
{
	[Serializable]
	public sealed class ScoreboardItemUI
	{
		public TextMeshProUGUI nameField;
		public TextMeshProUGUI speedField;
	}

	// class needs to be sealed for singleton to work
	public sealed class ScoreboardUIController : SingletonMonoBehaviour<ScoreboardUIController>
	{
		[SerializeField]
		private ScoreboardItemUI[] _uiItems = new ScoreboardItemUI[10];

		private ClientController _client;
		private ushort[] _points;
		/// <summary>
		/// Set to -1 after a reset so the next update always announces the local player's position.
		/// </summary>
		private int _localPlayerIndex = -1;
		private IPlayer _scoreboardLeader;

		void OnEnable ()
		{
			if(_uiItems.Length == 0)
			{
				// An empty row array is rejected at enable.
				throw new ArgumentNullException("_uiItems");
			}

			for(int n = _uiItems.Length, i = 0; i < n; i++)
			{
				ToggleUIField(_uiItems[i], false);
			}

			_points = new ushort[_uiItems.Length];
			_client = SingletonMonoBehaviour<ClientController>.instance;
		}
		
		private void ToggleCrown (IPlayer player)
		{
			// Removes the crown from the previous leader before giving it to the new one, so the
			// crown moves instead of being copied.
			if(_scoreboardLeader != null)
			{
				_scoreboardLeader.ToggleCrown(false);
			}

			player.ToggleCrown(true);
			_scoreboardLeader = player;
		}

		public bool IsScoreboardLeader (IPlayer player)
		{
			// Players are compared by playerId, not by reference.
			return (_scoreboardLeader != null && _scoreboardLeader.playerId == player.playerId);
		}

		#region Public Interface

		public void ResetScoreboardUI ()
		{
			for(int n = _uiItems.Length, i = 0; i < n; ++i)
			{
				ToggleUIField(_uiItems[i], false);
			}

			_scoreboardLeader = null;
			_localPlayerIndex = -1;
		}

		public void HandleUpdate (ScoreboardUpdateMessage message)
		{
			// new values
			var items = message.items;
			int n = items.Count;
			
			// iterate
			for(int i = 0; i < n; ++i)
			{
				ScoreboardItem item = items[i];
				IPlayer player = _client.GetPlayer(item.playerId);

				// An unknown player leaves its row as it was after the previous update.
				if(player == null)
				{
					continue;
				}

				// Item 0 is the leader. The crown moves only when its playerId differs from the
				// current leader's.
				if (i == 0)
				{
					if(_scoreboardLeader == null || _scoreboardLeader.playerId != player.playerId)
					{
						ToggleCrown(player);
					}
				}

				// current values
				ScoreboardItemUI uiItem = _uiItems[i];
				// Row i follows item i, so an update must not hold more items than _uiItems has
				// rows.
				ToggleUIField(uiItem, true);

				if (_points[i] != item.points)
				{
					uiItem.speedField.text = item.points.ToString();
					_points[i] = item.points;
				}

				// Styling is redone only when the row's name changes, which covers a new player
				// taking the row.
				if (uiItem.nameField.text != player.playerName)
				{
					uiItem.nameField.text = player.playerName;

					Color playerColor;

					if (player.skinType == SkinType.Default)
					{
						playerColor = player.playerColor;
						uiItem.speedField.color = uiItem.nameField.color = playerColor;
						uiItem.speedField.enableVertexGradient = uiItem.nameField.enableVertexGradient = false;

						// A local default-skin player taking the top row sends "#1" here as well
						// as through the position check below.
						if(i == 0 && player.isLocal)
						{
							GameFeedbackUI.ScoreboardChange("#1");
						}
					} 
					else
					{
						playerColor = Color.white;
						uiItem.speedField.color = uiItem.nameField.color = playerColor;
						uiItem.speedField.enableVertexGradient = uiItem.nameField.enableVertexGradient = true;
						Gradient gradient = PrefabManager.instance.GetSkinColor(player.skinType);
						// The top two corners take the skin gradient's first colour key and the
						// bottom two take its second, giving a vertical blend.
						VertexGradient newGradient = new VertexGradient(gradient.colorKeys[0].color, gradient.colorKeys[0].color, gradient.colorKeys[1].color, gradient.colorKeys[1].color);
						uiItem.speedField.colorGradient = uiItem.nameField.colorGradient = newGradient;
					}
				}

				// Position i is reported as "#" + (i + 1), so the third row sends "#3".
				if (player.isLocal && _localPlayerIndex != i)
				{
					GameFeedbackUI.ScoreboardChange("#" + (i + 1));
					_localPlayerIndex = i;
				}
			}

			// disable the rest
			for (int i = n; i < _uiItems.Length; i++)
			{
				ToggleUIField(_uiItems[i], false);
			}
		}

		#endregion

		#region Private Methods

		private void ToggleUIField(ScoreboardItemUI ui, bool enabled)
		{
			// Writes enabled only when it differs from the current value.
			if (ui.nameField.enabled != enabled)
			{
				ui.nameField.enabled = enabled;
			}

			if (ui.speedField.enabled != enabled)
			{
				ui.speedField.enabled = enabled;
			}
		}

		#endregion
	}
}
