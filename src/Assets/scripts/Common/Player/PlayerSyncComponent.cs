/*
 * Shared base for player movement sync. On each fixed tick, reached through IFixedTickListener
 * from PlayerComponent.FixedTick, it turns the body toward the player's byte rotation and lets the
 * subclass move it. Subclasses supply movement, position updates, collisions, input and dash mode.
 */
using Server;
using UnityEngine;
namespace Common
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(Rigidbody2D),typeof(IPlayer))]
	public abstract class PlayerSyncComponent : MonoBehaviour,IFixedTickListener
	{
		
		[Header("Speed"),SerializeField,Range(1f,100f),Tooltip("How fast the player can rotate")]
		protected float _angularVelocity = 5f;
		[SerializeField,Range(1f,100f),Tooltip("Caps the speed that the player ultimately moves by, thus encompasses dash and bounce, as well as speed")]
		protected float _maxSpeed = 12f;
		[SerializeField,ReadOnly] protected float _speed;

		public float maxSpeed
		{
			get { return _maxSpeed; }
		}
		public float speed
		{
			get { return _speed; }
		}
		public Vector2 velocity
		{
			get { return _rb.velocity; }
		}
        public abstract PlayerUpdateData last { get; }
		protected Rigidbody2D _rb;
		protected IPlayer _player;
		byte _lastRotation;
		
		void Awake()
		{
			_player = GetComponent<IPlayer>();
			_rb = GetComponent<Rigidbody2D>();
		}
		
		public void FixedTick()
		{
			// A dead player is stopped, and is neither rotated nor moved.
			if (_player.isDead)
			{
                _rb.velocity = Vector2.zero;
                return;
			}

			UpdateRotation();
			Move();
		}

		void UpdateRotation()
		{
			// Maps 0..255 onto 0..360 degrees, so 64 gives about 90.4. Slerp covers a fixed share
			// of the remaining angle each step, for example 0.02 s times 5 is 10%, so the turn
			// eases out.
			var rotation = Quaternion.AngleAxis((float)(360.0 / byte.MaxValue * _player.rotation ), Vector3.forward);
			transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.fixedDeltaTime * _angularVelocity);
		}

		protected abstract void Move();
		public abstract void HandlePositionUpdate(PlayerUpdateData data);
		public abstract void HandleCollision(CollisionData collisionData);
		public abstract bool MouseDown();
		public abstract bool MouseUp();

		public virtual void Warp(Vector2 destination)
		{
			_player.position = destination;
		}

		public abstract void SetDashMode(DashMode mode);
	}
}
