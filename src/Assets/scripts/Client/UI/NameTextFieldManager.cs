/*
 * Hands out pooled name labels for players, tracks the active ones and moves each of them every
 * frame. Turning the show-names option off returns all active labels to the pool.
 */
using Common;
using UnityEngine;
using System.Collections.Generic;

namespace Client
{
	public sealed class NameTextFieldManager : SingletonMonoBehaviour<NameTextFieldManager>, IOptionsUpdateListener
	{
		[SerializeField]
		private GameObject _prefab;

		[SerializeField]
		private int _preallocation = 150;

		private PoolBase<NameTextField> _nameFieldPool;
		private List<NameTextField> _currentNameFields;

		protected override void Awake()
		{
			base.Awake();
			// The pool and the list are both sized by _preallocation.
			_nameFieldPool = new PoolBase<NameTextField>(_prefab, gameObject, _preallocation);
			_currentNameFields = new List<NameTextField>(_preallocation);
		}

		private void Update ()
		{
			for(int n = _currentNameFields.Count, i = 0; i < n; i++)
			{
				_currentNameFields[i].FixedTick();
			}
		}

		public NameTextField Get (ClientPlayerController player)
		{
			// The label is taken at the player's position so it appears in place before the first
			// Update moves it.
			NameTextField pooled = _nameFieldPool.Get(player.position);
			pooled.Initialize(player);
			_currentNameFields.Add(pooled);

			return pooled;
		}

		public void Return (NameTextField nameTextField)
		{
			_currentNameFields.Remove(nameTextField);
			_nameFieldPool.Return(nameTextField);
		}

		void IOptionsUpdateListener.OnOptionsUpdate()
		{
			bool showNames = OptionsHelper.GetShowNameFields();

			if (!showNames)
			{
				// Walks backwards because each Deactivate calls Return, which removes that field
				// from _currentNameFields.
				for(int i = _currentNameFields.Count - 1; i >= 0; i--)
				{
					_currentNameFields[i].Deactivate();
				}
			}
			else
			{
				foreach(IPlayer player in ClientController.instance.players.Values)
				{
					if(player.active && !player.isDead)
					{
						// Re-assigns each active, living player's name to itself through the
						// playerName setter. This branch does nothing else to bring labels back.
						player.playerName = player.playerName;
					}
				}
			}
		}
	}
}
