/*
 * Pooled world-space label that shows a player's name and follows that player. FixedTick positions
 * it, and Deactivate hands it back to NameTextFieldManager.
 */
using Common;
using UnityEngine;
using TMPro;

namespace Client
{
	public sealed class NameTextField : PooledBase
	{
		private ClientPlayerController _player;
		private TextMeshPro _textMesh;

		[SerializeField]
		private Vector2 _positionOffset = new Vector2(0, -1);
		
		void Awake ()
		{
			_textMesh = GetComponent<TextMeshPro>();
		}

		// Run by the NameTextFieldManager
		public void Initialize (ClientPlayerController player)
		{
			_player = player;
			_textMesh.text = _player.playerName;
		}

		public void FixedTick ()
		{
			// The offset grows with the player's x scale, so the name stays clear of larger
			// players.
			transform.position = _player.position + _player.transform.localScale.x * _positionOffset;
		}

		public void Deactivate ()
		{
			// The player's reference is cleared before returning, so the player no longer points
			// at a pooled label.
			_player.nameTextField = null;
			NameTextFieldManager.instance.Return(this);
		}

		public override void PoolReset()
		{
			_player = null;
			_textMesh.text = string.Empty;
		}
	}
}
