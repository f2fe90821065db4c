/*
 * Tracks a player's active powers and the stat multipliers and flags they set. Each up or down
 * setter takes a multiplier, not a new value: it multiplies the stored factor and caps it, and
 * assigning 0 resets it to 1. The speed, size and pointFactor getters clamp the product of both
 * factors. Update, called from the player's Tick, removes expired powers. AddPower either stacks a
 * power onto a held one of the same type or stores it.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
namespace Common
{
	public class PlayerPowers
	{
		public const byte spinningSpeed = 15;
		const float _scaleDuration = 2f;
		const float _maxSpeedBoost = 6f;
		const float _minSpeedBoost = 0.2f;
		const float _maxSizeBoost = 6f;
		const float _minSizeBoost = 0.2f;
		const float _maxPointBoost = 4f;
		const float _minPointBoost = 0.2f;
		readonly IPlayer _player;
		float _sizeUp = 1f;
		float _sizeDown = 1f;
		float _speedUp = 1f;
		float _speedDown = 1f;
		float _pointUp = 1f;
		float _pointDown = 1f;
		bool _invisible;
		bool _drunk;
		bool _invulnerable;
		/// <summary>
		/// One slot per power type known to PowerManager; empty slots are null.
		/// </summary>
		readonly IPower[] _powers = new IPower[PowerManager.powerTypes.Length];
		readonly IPlayerDrunkListener[] _drunkListeners;
		readonly IPlayerInvisibleListener[] _invisibleListeners;
		readonly IPlayerInvulnerableListener[] _invulnerableListeners;

		public PlayerPowers(IPlayer player)
		{
			_player = player;
			var tr = _player.transform;
			_drunkListeners = tr.GetComponents<IPlayerDrunkListener>();
			_invisibleListeners = tr.GetComponents<IPlayerInvisibleListener>();
			_invulnerableListeners = tr.GetComponents<IPlayerInvulnerableListener>();
		}

		public float speed { get { return Mathf.Clamp(_speedUp * _speedDown, _minSpeedBoost, _maxSpeedBoost); } }
		public float speedDown { get { return _speedDown;} set { _speedDown = value == 0 ? 1f : Mathf.Max(_speedDown * value, _minSpeedBoost); } }
		/// <summary>
		/// Example for speedUp: starting at 1, assigning 2 gives 2, assigning 2 again gives 4, and
		/// a third time gives min(8, 6) = 6. Down factors work the same way but floor at 0.2.
		/// </summary>
		public float speedUp { get { return _speedUp; } set { _speedUp = value == 0 ? 1f : Mathf.Min(_speedUp * value, _maxSpeedBoost); } }
		public float size { get { return Mathf.Clamp(_sizeUp * _sizeDown, _minSizeBoost, _maxSizeBoost); } }
		/// <summary>
		/// Changing either size factor starts a new GradualScaling coroutine toward the new
		/// combined size.
		/// </summary>
		public float sizeDown { get { return _sizeDown; } set { _sizeDown = value == 0 ? 1f : Mathf.Max(_sizeDown * value, _minSizeBoost); Timing.RunCoroutine(GradualScaling()); } }
		public float sizeUp { get { return _sizeUp; } set { _sizeUp = value == 0 ? 1f : Mathf.Min(_sizeUp * value, _maxSizeBoost); Timing.RunCoroutine(GradualScaling()); } }
		public float pointFactor { get { return Mathf.Clamp(_pointUp * _pointDown, _minPointBoost, _maxPointBoost); } }
		public float pointFactorUp { get { return _pointUp; } set { _pointUp = value == 0 ? 1f : Mathf.Min(_pointUp * value, _maxPointBoost); } }
		public float pointFactorDown { get { return _pointDown; } set { _pointDown = value == 0 ? 1f : Mathf.Max(_pointDown * value, _minPointBoost); } }

		/// <summary>
		/// Flag setters pass every assignment on to the matching listener components taken from the
		/// player in the constructor.
		/// </summary>
		public bool drunk
		{
			get { return _drunk; }
			set
			{
				_drunk = value;
				for (var i = _drunkListeners.Length - 1; i >= 0; i--)
				{
					_drunkListeners[i].ToggleDrunk(_drunk);
				}
			}
		}

		public bool invulnerable
		{
			get { return _invulnerable; }
			set
			{
				_invulnerable = value;
				for (var i = _invulnerableListeners.Length - 1; i >= 0; i--)
				{
					_invulnerableListeners[i].SetInvulnerable(_invulnerable);
				}
			}
		}
		public bool spinning { get; set; }
		public bool reverseControls { get; set; }
		public bool invisible
		{
			get { return _invisible; }
			set
			{
				_invisible = value;
				for (var i = _invisibleListeners.Length - 1; i >= 0; i--)
				{
					_invisibleListeners[i].OnInvisibility(_invisible);
				}
			}
		}

		/// <summary>
		/// Lerps local scale from its value at the start to the clamped size over two seconds, one
		/// step per frame. It runs at least one frame and stops early if the player becomes
		/// inactive or dead, which leaves the scale part way.
		/// </summary>
		IEnumerator<float> GradualScaling()
		{
			var tr = _player.transform;
			var originalScale = (Vector2)tr.localScale;
			var targetScale = size * Vector2.one;
			if (originalScale != targetScale)
			{
				var currentTime = 0f;
				do
				{
					currentTime += Time.deltaTime;
					tr.localScale = Vector2.Lerp(originalScale, targetScale, currentTime / _scaleDuration);
					yield return 0f;
				} while (currentTime <= _scaleDuration && _player.active && !_player.isDead);
			}
		}
		
        public void Update()
        {
	        var count = _powers.Length;
	        if (count == 0)
	        {
		        return;
	        }
	        var manager = PowerManager.instance;
	        for (var i = 0; i < count; i++)
	        {
		        var power = _powers[i];
		        if (power == null)
		        {
			        continue;
		        }
		        // The effect is removed before the instance goes back to PowerManager, and the
		        // slot is cleared so later calls skip it.
		        if (power.lifeLeft <= 0)
		        {
			        power.Remove(_player);
			        manager.Return(power);
			        _powers[i] = null;
		        }
	        }
        }

        public void OnDeath()
        {
	        Clear();
        }
        
        /// <summary>
        /// Every held power is undone and returned. The flags are then reset through their setters
        /// so the drunk, invulnerable and invisible listeners hear the change.
        /// </summary>
        public void Clear()
        {
	        var manager = PowerManager.instance;
			var count = _powers.Length;
			for (var i = count - 1; i >= 0; i--)
			{
				var power = _powers[i];
				if (power == null)
				{
					continue;
				}
				power.Remove(_player);
				manager.Return(power);
			}
			_powers.Clear();
			
			invulnerable = false;
			drunk = false;
			spinning = false;
			reverseControls = false;
			invisible = false;
		}

        /// <summary>
        /// Apply runs on the picked power even when one of its type is held, so the effects add up.
        /// The held instance gains a stack and a fresh timer, and the new instance goes straight
        /// back to PowerManager.
        /// </summary>
        public void AddPower(IPower power)
		{
			IPower existing = null;
			for (int total = _powers.Length, j = 0; j < total; j++)
			{
				var hold = _powers[j];
				if (hold == null)
				{
					continue;
				}
				if (hold.type == power.type)
				{
					existing = hold;
					break;
				}
			}
			power.Apply(_player);
			if (existing != null)
			{
				existing.stack++;
				existing.RestartTime();
				PowerManager.instance.Return(power);
			}
			else
			{
				power.RestartTime();
				_powers.Add(power);
			}
		}
	}
}
