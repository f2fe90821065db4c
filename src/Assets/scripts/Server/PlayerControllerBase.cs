/*
 * Server-side base for a player's collision, movement broadcast and death handling. Tick runs the
 * per-tick work for a living player: a delayed bounce resolution, then a rate-limited position
 * update that also kills the player for leaving the map. Trigger contacts with other players
 * either eat the other player, when approached from behind, or record a collision that Tick later
 * hands to the sync component. OnEaten applies death: it drops points, broadcasts the kill and
 * calls the OnDeath hook for subclasses.
 */
using Common;
using UnityEngine;

namespace Server
{
    [RequireComponent(typeof(IPlayer), typeof(CircleCollider2D), typeof(Rigidbody2D))]
    public abstract class PlayerControllerBase : MonoBehaviour, IPlayerEatenListener, ITickListener
    {
        protected ServerController _server;
        protected IPlayer _player;

        /// <summary>
        /// One reused record, so a later contact overwrites an earlier one that hasn't been
        /// resolved yet.
        /// </summary>
        private readonly CollisionData _collision = new CollisionData();

        private float _nextMoveSend;
        private bool _checkBounce;
        /// <summary>
        /// Level time until which OnEaten ignores hits, set each time the component is enabled.
        /// </summary>
        private float _startInvulnerability;

        /// <summary>
        /// Dot-product thresholds derived from _eatingAngle in Awake; this is why that field is
        /// read-only at runtime.
        /// </summary>
        private float _behindEatingAngle;
        private float _facingEatingAngle;
        private float _radius;

        [Header("Collisions")]
        [SerializeField]
        [Range(0.1f, 89.999f)]
        [ReadOnly(runtimeOnly = true)]
        private float _eatingAngle = 89.0f;

        [SerializeField]
        [Range(0.001f, 1.0f)]
        private float _bounceCheckDelay = 0.02f;

        [Header("Points")]
        [SerializeField]
        [Range(0.01f, 0.99f)]
        private float _dropPointsPercentage = 0.40f;

        [SerializeField]
        [Range(1, 65534)]
        private int _maxDropPoints = 10000;

        [Header("Death")]
        [SerializeField]
        [Range(0.0f, 10.0f)]
        private float _startInvulnerabilityTime = 3.0f;

        [SerializeField]
        [Range(0, 100)]
        [Tooltip("The absolute minimum of deathpoints a player can drop not restricted by drop rate percentage")]
        private float _minimumDeathPointsDrop = 25.0f;

        protected virtual void Awake()
        {
            _player = GetComponent<IPlayer>();
            _server = SingletonMonoBehaviour<ServerController>.instance;

            // With the default 89: 89/180 - 1 ≈ -0.506, so the contact point must sit more than
            // about 120 degrees away from the victim's facing.
            _behindEatingAngle = (_eatingAngle / 180.0f) - 1.0f;
            // With the default 89: 1 - 89/90 ≈ 0.011, so both players must face within about 89
            // degrees of each other.
            _facingEatingAngle = 1.0f - (_eatingAngle / 90.0f);
            // The collider's declared radius is read once. It is used to place the contact point
            // on our own circle.
            _radius = GetComponent<CircleCollider2D>().radius;
        }

        protected virtual void OnEnable()
        {
            _nextMoveSend = Time.timeSinceLevelLoad;
            // E.g. enabled at t = 12 with the default 3 gives immunity until t = 15.
            _startInvulnerability = Time.timeSinceLevelLoad + _startInvulnerabilityTime;
        }

        public virtual void Tick()
        {
            if (_player.isDead)
                return;

            CheckForBounce();
            SendPlayerUpdate();
        }

        private void CheckForBounce()
        {
            float now = Time.timeSinceLevelLoad;
            // Waits until more than _bounceCheckDelay seconds have passed since the contact. If
            // the other player died in the meantime, the check is skipped and the flag stays set.
            if (_checkBounce && now - _collision.timestamp > _bounceCheckDelay
                && !_collision.other.isDead)
            {
                _player.sync.HandleCollision(_collision);
                _checkBounce = false;
            }
        }

        private void SendPlayerUpdate()
        {
            float now = Time.timeSinceLevelLoad;
            if (now < _nextMoveSend)
                return;

            // The bounds check only runs when an update is due. On this path _nextMoveSend isn't
            // advanced, so if the player survives the Eaten call the check repeats on the next
            // tick.
            if (!Constants.mapBounds.Contains(_player.position))
            {
                _player.Eaten(_player.position, EatenType.Map);
                return;
            }

            // The next update time comes from the player's own sendRate, e.g. 10 gives updates
            // every 0.1 seconds.
            _nextMoveSend = now + (1.0f / _player.sendRate);

            MessageHandler.AddPlayerUpdate(_player);
        }

        private void OnTriggerEnter2D(Collider2D otherCollider)
        {
            if (!_player.active || _player.isDead)
                return;

            if (!otherCollider.CompareTag("Player"))
                return;

            IPlayer other = EntityManager.GetPlayer(otherCollider);
            if (other.isDead)
                return;

            Vector2 ourPosition = _player.position;
            Vector2 ourFacingDirection = _player.transform.up;
            Vector2 otherPosition = other.position;
            Vector2 theirFacingDirection = other.transform.up;

            // Positive only when both face roughly the same way; head-on contacts never pass and
            // fall through to a bounce.
            float alignment = Vector2.Dot(ourFacingDirection, theirFacingDirection);
            if (alignment > _facingEatingAngle)
            {
                // A point on our circle, _radius out from our centre toward the other player. The
                // vector from them to it says where on their body we touch.
                Vector2 theirOuterEdge = ourPosition + (otherPosition - ourPosition).normalized * _radius;
                Vector2 attackVector = (theirOuterEdge - otherPosition).normalized;
                // E.g. we are directly behind them and both face north: the attack vector points
                // south, the dot is -1, which is below ≈ -0.506, so they are eaten.
                float behind = Vector2.Dot(theirFacingDirection, attackVector);

                if (behind < _behindEatingAngle)
                {
                    other.Eaten(otherPosition, EatenType.Player);
                    // Eaten can be refused, for instance by invulnerability, so a kill is counted
                    // only if the other player actually died. The bounce is skipped either way.
                    if (other.isDead)
                        _player.killCount++;
                    return;
                }
            }

            // Contacts that don't eat are resolved later in CheckForBounce, after the delay.
            _checkBounce = true;
            _collision.other = other;
            _collision.direction = (ourPosition - otherPosition).normalized;
            _collision.timestamp = Time.timeSinceLevelLoad;
        }

        public void OnEaten(Vector2 position, EatenType eatenType)
        {
            // Ignored while dead, while invulnerable through powers, or inside the spawn window,
            // so repeated hits can't kill twice.
            if (_player.isDead || _player.powers.invulnerable || Time.timeSinceLevelLoad < _startInvulnerability)
                return;

            _player.SetIsDead();
            _player.powers.OnDeath();

            // Leaving the map drops no points.
            if (eatenType != EatenType.Map)
            {
                // Drop is points × pointFactor × _dropPointsPercentage, clamped and rounded up.
                // E.g. 500 × 1 × 0.4 = 200. 20 points gives 8, raised to 25. 100000 gives 40000,
                // capped at 10000.
                int deathPoints = Mathf.CeilToInt(Mathf.Clamp(_player.points * _player.powers.pointFactor * _dropPointsPercentage,
                                                              _minimumDeathPointsDrop,
                                                              _maxDropPoints));

                SingletonMonoBehaviour<PointManager>.instance.SpawnDeathPoints(_player.position, deathPoints);
            }

            // The message reports the position passed by the caller, which may differ from the
            // player's current one, and the killer-side count from this player.
            PlayerEatenMessage message = MessagePool.Get<PlayerEatenMessage>(_player.playerId);
            message.position = position;
            message.killCount = _player.killCount;
            message.eatenType = eatenType;
            MessageHandler.AddToAllMessage(message, false);

            // Runs after the death is broadcast and points are spawned; subclasses override it for
            // their own cleanup.
            OnDeath();
        }

        protected virtual void OnDeath()
        {
        }
    }
}
