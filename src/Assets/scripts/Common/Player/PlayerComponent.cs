/*
 * Holds one player's pooled state and fans events out to listener components. Awake caches the
 * listener arrays and sibling components once, and Tick, FixedTick, Eaten, ToggleCrown, OnDash and
 * SetSkin loop over those arrays from last to first. Setting points recomputes the level. A level
 * change resets speed, and that resizes the view rectangle, which viewRect recenters on the
 * current position each time it is read.
 */
using System;
using UnityEngine;
using Client;
namespace Common
{
	[RequireComponent(typeof(PlayerSyncComponent), typeof(SpriteRenderer), typeof(Collider2D))]
	public sealed class PlayerComponent : PooledBase, IPlayer
	{
		[Header("Network"),SerializeField,Range(1f,60f)] int _sendRate = 15;
		[SerializeField,ReadOnly] float _lastUpdate = float.MinValue;
		[Header("Personal"),SerializeField,ReadOnly] string _playerName = string.Empty;
		[SerializeField,ReadOnly] byte _playerId;
		[SerializeField,ReadOnly] bool _isLocal;
		[SerializeField,ReadOnly] bool _connected;
		[SerializeField,ReadOnly] float _lastDisconnect;
		[SerializeField,ReadOnly] Color _playerColor;
		[SerializeField,ReadOnly] ushort _points;
		[SerializeField,ReadOnly] ushort _killCount;
		[SerializeField,ReadOnly] byte _level = 1;
		[Header("Movement"),SerializeField,ReadOnly] float _speed;
		[SerializeField,ReadOnly] byte _rotation;
		[SerializeField,ReadOnly] DashMode _dashMode;
		[Header("Death")] [SerializeField, ReadOnly] bool _isDead;
		[Header("Skin")] [SerializeField, ReadOnly] SkinType _skinType;
		[Header("View Rectangle"), SerializeField, Range(1f, 100f)] float _baseViewWidth = 40f;
		[SerializeField,Range(1f,100f)] float _baseViewHeight = 20f;
		[SerializeField,Range(0.001f,0.999f),Tooltip("How much the view radius grows (in percentage) per point increase in speed.")]
		float _viewRadiusGrowthPercentage = 0.2f;
		PlayerPowers _powers;
		Collider2D _collider;
		const double ratio = (double)byte.MaxValue / ushort.MaxValue;
		public int sendRate
		{
			get { return _sendRate; }
		}
		PlayerSyncComponent _sync;
		IPlayerEatenListener[] _eatenListeners;
		IOnToggleCrownListener[] _crownListeners;
		IDashListener[] _dashListeners;
		ISkinUpdateListener[] _skinListeners;
		ITickListener[] _tickListeners;
		IFixedTickListener[] _fixedTickListeners;
		ClientPlayerController _clientPlayer;
		Rect _viewRect;

		/// <summary>
		/// Only the position is refreshed here; the size is set by the speed setter.
		/// </summary>
		public Rect viewRect
		{
			get
			{
				_viewRect.position = position - _viewRect.size * .5f;
				return _viewRect;
			}
		}

		public float speed
		{
			get { return _speed; }
			// The view grows linearly: size = base * (1 + growth * speed). With 40 by 20, growth
			// 0.2 and speed 2, that gives 56 by 28.
			set
			{
				_speed = value;
				Vector2 size = new Vector2(_baseViewWidth, _baseViewHeight) + new Vector2(_baseViewWidth, _baseViewHeight) * _viewRadiusGrowthPercentage * _speed;
				_viewRect.Set(position.x - size.x * .5f, position.y - size.y * .5f, size.x, size.y);
			}
		}
		public byte rotation
		{
			get { return _rotation; }
			set { _rotation = value; }
		}
		public byte playerId
		{
			get { return _playerId; }
			set { _playerId = value; }
		}
		public bool isLocal
		{
			get { return _isLocal; }
			set { _isLocal = value; }
		}
		public bool isBot { get; set; }

		public bool isDead
		{
			get { return _isDead; }
		}
		public bool connected
		{
			get { return _connected; }
			set { _connected = value; }
		}
		public float lastDisconnect
		{
			get { return _lastDisconnect; }
			set { _lastDisconnect = value; }
		}
		public string playerName
		{
			get { return _playerName; }
			set
			{
				_playerName = value;
				if (_clientPlayer != null)
				{
					_clientPlayer.SetName(value);
				}
			}
		}
		public Color playerColor
		{
			get { return _playerColor; }
			set { _playerColor = value; }
		}
		public PlayerSyncComponent sync
		{
			get { return _sync; }
		}
		public ushort points
		{
			get { return _points; }
			set
			{
				_points = value;
				
				// newLevel is compared before _level is overwritten, so newLevel > _level tells a
				// level-up from a level-down. Only a changed level touches speed.
				var newLevel = XPUtils.GetLevel(_points);
				if (newLevel != _level)
				{
					// Handle local player level up/down effects
					if (_isLocal)
					{
						if (newLevel > _level)
							GameFeedbackUI.LevelUp();
						else
							GameFeedbackUI.LevelDown();
					}

					_level = newLevel;
					speed = 2 + XPUtils.GetSpeed(_level);
				}

				// The local XP bar hears of every change in points, even when the level stays the
				// same.
				if (_isLocal)
				{
					SingletonMonoBehaviour<XPBarUI>.instance.OnPointChange();
				}
			}
		}
		public byte level
		{
			get { return _level; }
		}

		public float lastUpdate
		{
			get { return _lastUpdate; }
			set { _lastUpdate = value; }
		}

		public float lastDash { get; set; }

		public PlayerPowers powers
		{
			get { return _powers; }
		}

		public SkinType skinType
		{
			get { return _skinType; }
		}

		public ushort killCount
		{
			get { return _killCount; }
			set { _killCount = value; }
		}

		public DashMode dashMode
		{
			get
			{
				return _dashMode;
			}
			set
			{
				_dashMode = value;
				// Fetched here as well as in Awake, so the mode reaches the sync component even if
				// this setter runs before Awake.
				_sync = _sync ?? GetComponent<PlayerSyncComponent>();
				_sync.SetDashMode(_dashMode);
			}
		}

		void Awake()
		{
			// These four kinds are looked up on this object only. Tick listeners are also found in
			// children, inactive ones included. The arrays are filled once, here.
			_eatenListeners = GetComponents<IPlayerEatenListener>();
			_crownListeners = GetComponents<IOnToggleCrownListener>();
			_dashListeners = GetComponents<IDashListener>();
			_skinListeners = GetComponents<ISkinUpdateListener>();
			_tickListeners = GetComponentsInChildren<ITickListener>(true);
			_fixedTickListeners = GetComponentsInChildren<IFixedTickListener>(true);
			_clientPlayer = GetComponent<ClientPlayerController>();
			_sync = _sync ?? GetComponent<PlayerSyncComponent>();
			_collider = _collider ?? GetComponent<Collider2D>();

			_powers = new PlayerPowers(this);
		}

		void OnEnable()
		{
			EntityManager.Register(this, _collider);
			// Goes through the setter, so the level is recomputed and a local player's XP bar
			// refreshes.
			points = 0;
		}

		void OnDisable()
		{
			EntityManager.Unregister(this, _collider);
		}

		public void Tick()
		{
			// Listeners tick even while the player is inactive. Power expiry and spinning run only
			// while active. Spinning adds 15 to the byte rotation and wraps past 255, which is
			// about 21 degrees per tick under PlayerSyncComponent's mapping.
			for (var i = _tickListeners.Length - 1; i >= 0; i--)
			{
				_tickListeners[i].Tick();
			}
			
			if(!active) return;
			
			_powers.Update();

			if (_powers.spinning)
			{
				_rotation += PlayerPowers.spinningSpeed;
			}
		}

		public void FixedTick()
		{
			for (var i = _fixedTickListeners.Length - 1; i >= 0; i--)
			{
				_fixedTickListeners[i].FixedTick();
			}
		}

		void IPlayer.SetIsDead()
		{
			_isDead = true;
		}

		public void Eaten(Vector2 deathPos, EatenType eatenType)
		{
			for (var i = _eatenListeners.Length - 1; i >= 0; i--)
			{
				_eatenListeners[i].OnEaten(deathPos, eatenType);
			}
		}
		
		public void ToggleCrown(bool enabled)
		{
			for (var i = _crownListeners.Length - 1; i >= 0; i--)
			{
				_crownListeners[i].OnToggleCrown(enabled);
			}
		}
		
		public void OnDash(bool dash)
		{
			for (var i = _dashListeners.Length - 1; i >= 0; i--)
			{
				_dashListeners[i].OnDash(dash);
			}
		}

		public void SetSkin(SkinType type)
		{
			_skinType = type;
			for (var i = _skinListeners.Length - 1; i >= 0; i--)
			{
				_skinListeners[i].OnSkinUpdate(type);
			}
		}
		
		public override void PoolReset()
		{
			// speed uses its setter, so the view rectangle shrinks back. _points and _level are
			// written directly, so no level feedback or XP bar update fires. ToggleCrown runs only
			// once Awake has filled the crown listeners.
			speed = 2;
			rotation = 0;
			isLocal = false;
			playerId = 0;
			connected = false;
			lastDisconnect = 0f;
			lastUpdate = 0;
			isBot = false;
			transform.localScale = Vector3.one;
			_killCount = 0;
			_level = 1;
			_points = 0;
			_playerName = string.Empty;
			_isDead = false;

			if (_powers != null)
			{
				_powers.Clear();
			}

			if (_crownListeners != null)
			{
				ToggleCrown(false);
			}
			EntityManager.Unregister(this, _collider ?? (_collider = GetComponent<Collider2D>()));
		}
		
		public override string ToString()
		{
			return "[PlayerComponent, playerName == " + _playerName + ", playerId = " + playerId + ", isLocal == " + isLocal + ", isBot == " + isBot + ", isDead == " + _isDead + "]";
		}
	}
}
