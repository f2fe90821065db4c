/*
 * Shows the end-of-round panel with the local player's level, points, survival time, cause of
 * death and kill count. It returns to the menu when the player presses the button or after
 * _maxTimeShown seconds, whichever comes first. Show fills the texts and starts a delayed call
 * held in _endHandle, and Hide and OnMenuButton cancel that call. The panel is the first child of
 * this object and is toggled together with the button's interactable flag.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MEC;
using Common;

namespace Client
{
	// class needs to be sealed for singleton to work
	public sealed class EndGameUIController : SingletonMonoBehaviour<EndGameUIController>
	{
		// Data
		private enum SocialMedia
		{
			None,
			Facebook,
			Twitter,
			Google,
			VK
		}

		// Editor Properties
		[SerializeField]
		private float _maxTimeShown = 10f;

		[SerializeField]
		private TextMeshProUGUI _pointsText;

		[SerializeField]
		private TextMeshProUGUI _timeText;

		[SerializeField]
		private TextMeshProUGUI _eatenCauseText;
		
		[SerializeField]
		private TextMeshProUGUI _killCount;

		[SerializeField]
		private Button _button;

		[Header("Social Media")]
		[SerializeField]
		private GameObject _socialMediaParent;
		[SerializeField]
		private Button _facebookButton;
		[SerializeField]
		private Button _twitterButton;
		[SerializeField]
		private Button _googleButton;
		[SerializeField]
		private Button _vkButton;

		/// <summary>
		/// Handle of the pending automatic return to the menu. It is killed before each new delay
		/// and on Hide, so an old timer cannot fire after the panel is reshown or closed.
		/// </summary>
		private CoroutineHandle _endHandle;

		#region System Methods

		private void OnEnable ()
		{
			// The panel starts hidden on enable, so it only appears through Show.
			_socialMediaParent.SetActive(false);
			ToggleActive(false);
		}

		#endregion

		#region Public Methods

		public void Show (ushort killCount, EatenType eatenType)
		{
			ToggleActive(true);

			IPlayer localPlayer = SingletonMonoBehaviour<ClientController>.instance.localPlayer;
			// The kill count passed in is stored on the local player, where OnSocialMediaShare
			// later reads it back.
			localPlayer.killCount = killCount;

			_pointsText.text = "(Lvl " + localPlayer.level + ") " + localPlayer.points;
			// Throws for EatenType values other than Player, Obstacle and Map, after the panel is
			// already on and the points text is set.
			_eatenCauseText.text = GetEatenCauseText(eatenType);
			_timeText.text = GetTimeTextString();
			_killCount.text = killCount.ToString();

			Timing.KillCoroutines(_endHandle);
			_endHandle = Timing.CallDelayed(_maxTimeShown, OnMenuButton);
		}

		public void Hide ()
		{
			Timing.KillCoroutines(_endHandle);
			ToggleActive(false);
		}

		#endregion

		#region Private Methods

		private void ToggleActive (bool toggle)
		{
			_button.interactable = toggle;
			// The panel content is taken to be child 0, so reordering children in the hierarchy
			// changes what gets shown.
			transform.GetChild(0).gameObject.SetActive(toggle);
		}

		private string GetTimeTextString ()
		{
			// Elapsed play time in seconds since startPlayTime. For example, 125 seconds gives
			// "02:05", and 3725 seconds reaches the hour format below as "01:02:05".
			TimeSpan t = TimeSpan.FromSeconds(Time.timeSinceLevelLoad - SingletonMonoBehaviour<ClientController>.instance.startPlayTime);
			// A DateTime built from the span's ticks is used only so the mm:ss and HH:mm:ss format
			// strings can be applied.
			DateTime elapsed = new DateTime(t.Ticks);
			string timeText = elapsed.ToString("mm:ss");

			if (t.TotalMinutes >= 60d)
			{
				timeText = elapsed.ToString("HH:mm:ss");
			}

			return timeText;
		}

		private void OnSocialMediaShare (SocialMedia media)
		{
			IPlayer localPlayer = SingletonMonoBehaviour<ClientController>.instance.localPlayer;

			ushort points = localPlayer.points;
			ushort killCount = localPlayer.killCount;

			switch (media)
			{
				case SocialMedia.Facebook:
					{
						break;
					}

				case SocialMedia.Google:
					{
						break;
					}

				case SocialMedia.Twitter:
					{
						break;
					}

				case SocialMedia.VK:
					{
						break;
					}

				default:
					{
						// None and any value without its own case reach this branch, which only
						// logs an error.
						Helpers.DebugError(ToString(), " SocialMedia (", media.ToString(), ") not implemented");
						break;
					}
			}
		}

		private string GetEatenCauseText (EatenType eatenType)
		{
			switch(eatenType)
			{
				case EatenType.Player:
					{
						return "You were eaten by a Paceman from behind.";
					}

				case EatenType.Obstacle:
					{
						return "You were hit by a roundsaw.";
					}

				case EatenType.Map:
					{
						return "You left the map.";
					}

				default:
					{
						throw new NotImplementedException("Unhandled Eaten type == " + eatenType);
					}
			}
		}

		#endregion

		#region Public Event Methods

		public void OnMenuButton ()
		{
			// Cancelling first stops the delayed call from invoking this method again when the
			// button was pressed before the timer ran out.
			Timing.KillCoroutines(_endHandle);
			SingletonMonoBehaviour<ClientController>.instance.LeaveToMenu();
		}

		#endregion
	}
}
