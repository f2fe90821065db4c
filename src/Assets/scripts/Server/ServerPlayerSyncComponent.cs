using Common;
using System;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// The data representation component of the player object on the server and client side (copied data). This component holds information about the player regarding
    /// their current score, states of their Power Ups (Power Ups are coupled with this class via events but not cast as subClasses of interfaces or abstract classes),
    /// and their current 'point diameter level', which is a 'tier system'  that scales growth per tier. Growths of points per tier are configurable just like everything else.
    /// </summary>
    public sealed class ServerPlayerSyncComponent : PlayerSyncComponent
    {
        //                                                  DASHING                                                     //

        /// <summary>
        /// The maximum speed factor that can be gained from dashing, used to cap the dash factor.
        /// </summary>
        [Header("Dash")]
        [SerializeField]
        [Range(1f, 100f)]
        [Tooltip("The maximum speed factor that can be gained from dashing, used to cap the dash factor.")]
        private float _dashMaxSpeedFactor = 12f;

        /// <summary>
        /// How large a percentage of the player's points are lost every dash point splash frequency, while dashing (after mouse release).
        /// </summary>
        [SerializeField]
        [Range(0.001f, 0.999f)]
        [Tooltip("How large a percentage of the player's points are lost every dash point splash frequency, while dashing (after mouse release).")]
        private float _dashPointsCost = 0.01f;

        /// <summary>
        /// How often during a dash (after mouse release) that points are 'splashed' onto the ground.
        /// </summary>
        [SerializeField]
        [Range(0.01f, 1f)]
        [Tooltip("How often during a dash (after mouse release) that points are 'splashed' onto the ground.")]
        private float _dashPointSplashFrequency = 0.075f;

        /// <summary>
        /// If a dash is started and ended within this time in seconds that dash is ignored.
        /// </summary>
        [SerializeField]
        [Range(0.01f, 1f)]
        [Tooltip("If a dash is started and ended within this time in seconds that dash is ignored.")]
        private float _minDashTimeThreshold = 0.35f;

        //Default Dash

        /// <summary>
        /// The amount that the player will speed up while mouse is down.
        /// </summary>
        [Header("Default Dash")]
        [SerializeField]
        [Range(1f, 10f)]
        private float _dashSpeedUpFactor = 2f;

        //Spring Dash

        /// <summary>
        /// How much dash factor is earned per second, while mouse is down.
        /// </summary>
        [Header("Spring Dash")]
        [SerializeField]
        [Range(1f, 100f)]
        [Tooltip("How much dash factor is earned per second, while mouse is down.")]
        private float _dashFactorPerSecond = 25f;

        /// <summary>
        /// The maximum value that the dash factor may increase to while mouse is down.
        /// </summary>
        [SerializeField]
        [Range(2f, 10000f)]
        [Tooltip("The maximum value that the dash factor may increase to while mouse is down.")]
        private float _maxDashFactor = 200f;

        /// <summary>
        /// The minimum dash factor that is obtained while holding mouse down - that is, how slow the player moves when moving at its slowest (as percentage of normal speed).
        /// </summary>
        [SerializeField]
        [Range(0.01f, 0.999f)]
        [Tooltip("The minimum dash factor that is obtained while holding mouse down - that is, how slow the player moves when moving at its slowest (as percentage of normal speed).")]
        private float _minDashFactor = 0.35f;

        /// <summary>
        /// How fast the units slows down while holding mouse down.
        /// </summary>
        [SerializeField]
        [Range(0.5f, 0.9999f)]
        [Tooltip("How fast the units slows down while holding mouse down.")]
        private float _slowDownDecay = 0.9975f;

        /// <summary>
        /// How quickly built up dash speed is lost while dashing (after mouse release).
        /// </summary>
        [SerializeField]
        [Range(0.5f, 0.9999f)]
        [Tooltip("How quickly built up dash speed is lost while dashing (after mouse release).")]
        private float _speedUpDecay = 0.95f;

        /// <summary>
        /// Dash currently used while moving (dashing, holding, or standing still) - a speed factor
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private float _dashFactor = 1.0f;

        /// <summary>
        /// A scalar used when in spring dash mode that records how long to continue the dash even after mouse release. The wait to continue is based
        /// on how long the mouse was held.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private float _backDash = 1.0f;

        //                                                  BOUNCING                                                     //

        /// <summary>
        /// The factor applied to speed as the starting value when bouncing
        /// </summary>
        [Header("Bouncing")]
        [SerializeField]
        [Range(0.001f, 20f)]
        [Tooltip("The factor applied to speed as the starting value when bouncing")]
        private float _forcePower = 10.0f;

        /// <summary>
        /// The factor applied as the decay product when bouncing. How fast the player slows down after a bounce collision. This is the minimum decay, used
        /// if the other's speed in collision is near max speed.
        /// </summary>
        [SerializeField]
        [Range(0.001f, 0.999f)]
        [Tooltip("The factor applied as the decay product when bouncing. How fast the player slows down after a bounce collision. This is the minimum decay, used if the other's speed in collision is near max speed.")]
        private float _minForceDecay = 0.875f;

        /// <summary>
        /// The factor applied as the decay product when bouncing. How fast the player slows down after a bounce collision. This is the maximum decay, used if the
        /// other's speed in collision is near 0.
        /// </summary>
        [SerializeField]
        [Range(0.001f, 0.999f)]
        [Tooltip("The factor applied as the decay product when bouncing. How fast the player slows down after a bounce collision. This is the maximum decay, used if the other's speed in collision is near 0.")]
        private float _maxForceDecay = 0.975f;

        /// <summary>
        /// Determines how much of the force scale factor is retained when multiplying the force vector.
        /// </summary>
        [SerializeField]
        [Range(0.01f, 1f)]
        [Tooltip("Determines how much of the force scale factor is retained when multiplying the force vector.")]
        private float _forceScaleFactor = 0.1f;

        /// <summary>
        /// OnEnable sets this to 0, so float.MinValue never reaches Move; each collision then sets
        /// it between _minForceDecay and _maxForceDecay.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private float _forceDecay = float.MinValue;

        [Header("Dash Debugging")]
        [SerializeField]
        [ReadOnly]
        private bool _mouseDown;

        /// <summary>
        /// Holds a Time.timeSinceLevelLoad stamp; SplashDashPoints does nothing before it.
        /// </summary>
        private float _nextSplashTime;

        private Vector2 _forceVector;

        /// <summary>
        /// The time stamp recorded when the dash is started via mouse down event.
        /// </summary>
        private float _lastStartDash;
        /// <summary>
        /// Stays null until SetDashMode runs, and HandleDashing calls it without a check, so
        /// SetDashMode must come before the first Move.
        /// </summary>
        private Action<Vector2> _dashMethod;

        /// <inheritdoc />
        private void OnEnable()
        {
            // Resets all dash and bounce state so a re-enabled component starts at normal speed
            // with no leftover push.
            _mouseDown = false;

            //dash/energy bar
            _backDash = 1.0f;
            _dashFactor = 1.0f;

            _forceVector = Vector2.zero;
            _forceDecay = 0f;

            //forces the first dash splash when the mouse is pressed because the frequency isn't being met
            _nextSplashTime = 0f;

            _lastStartDash = 0f;
        }

        /// <inheritdoc />
        public override void SetDashMode(DashMode mode)
        {
            // Any mode other than Default selects spring dash.
            if (mode == DashMode.Default)
                _dashMethod = DefaultDash;
            else
                _dashMethod = SpringDash;
        }

        /// <summary>
        /// The server keeps no last update and ignores position updates.
        /// </summary>
        public override PlayerUpdateData last => default(PlayerUpdateData);

        public override void HandlePositionUpdate(PlayerUpdateData data) { }

        /// <summary>
        /// Applies the speed, dashing and bounce forces to the player's rigidbody.
        /// </summary>
        protected override void Move()
        {
            //movement of a unit is just speed based on generally a current multiplier
            _speed = Mathf.Min(_player.speed * _player.powers.speed * Mathf.Min(_dashMaxSpeedFactor, _dashFactor), _maxSpeed);

            //dash movement - only positive impact during dash
            var up = (Vector2)_player.transform.up;

            // Runs after _speed is computed, so a dash factor changed here only affects the next
            // Move.
            HandleDashing(up);

            //bounce movement
            _rb.velocity = Vector2.ClampMagnitude(up * speed + _forceVector, _maxSpeed);

            //force vector, decay facto is calculated on collision
            if (_forceVector.sqrMagnitude > 0f)
            {
                // Geometric decay per call: at 0.875 the push falls to about 26% after 10 calls
                // (0.875^10 ≈ 0.263).
                _forceVector *= _forceDecay;
            }
        }

        private void HandleDashing(Vector2 up)
        {
            _dashMethod(up);
        }

        private void DefaultDash(Vector2 up)
        {
            if (_mouseDown)
            {
                //while mouse is down, increment the dash bar and apply the increment
                _dashFactor = _dashSpeedUpFactor;

                // Default dash splashes points on every call while held; SplashDashPoints limits
                // how often that happens.
                SplashDashPoints(up);
            }
            else
            {
                _dashFactor = 1f;
            }
        }

        private void SpringDash(Vector2 up)
        {
            if (_mouseDown)
            {
                //while mouse is down, increment the dash bar and apply the increment
                if (_dashFactor > _minDashFactor)
                {
                    // The hold slows the player geometrically. From 1 at 0.9975 it takes about 420
                    // calls to reach 0.35, and it can end one step below _minDashFactor.
                    _dashFactor *= _slowDownDecay;
                }

                if (_backDash < _maxDashFactor)
                {
                    // The charge grows by 25 per second of hold by default, so it reaches 200
                    // after about 8 seconds. It can pass _maxDashFactor by one increment.
                    _backDash += Time.fixedDeltaTime * _dashFactorPerSecond;
                }
            }
            else if (_dashFactor > 1.0f)
            {
                // After release the factor decays by 0.95 per call until it is at or below 1. Move
                // caps the speed effect at _dashMaxSpeedFactor, so a 200 charge runs at the 12×
                // cap for about 55 calls (200·0.95^n ≤ 12).
                _dashFactor *= _speedUpDecay;

                SplashDashPoints(up);
            }
        }

        private void SplashDashPoints(Vector2 up)
        {
            //-------Begin section of spitting points out back when dashing-------//
            var points = _player.points;
            //Don't spit points if the player has none
            if (points == 0)
            {
                // Returns before _nextSplashTime is updated, so a player who gains points splashes
                // on the next call.
                return;
            }

            var currentTime = Time.timeSinceLevelLoad;
            if (currentTime < _nextSplashTime)
            {
                return;
            }

            // At 0.075 s this allows about 13 splashes per second.
            _nextSplashTime = currentTime + _dashPointSplashFrequency;

            // Rounds to the nearest whole point and scales by pointFactor. Example: 1000 points ·
            // 0.01 · 1 + 0.5 = 10.5, which casts to 10.
            var lostPoints = (ushort)((points * _dashPointsCost * _player.powers.pointFactor) + 0.5f);

            // Math.Min keeps the loss from exceeding the points held when pointFactor pushes
            // lostPoints above them.
            _player.points -= Math.Min(points, lostPoints);

            // This skips pointFactor and truncates, so the amount spawned can differ from the
            // amount lost. Example: 50 points loses 1 but spawns 0.
            var trailPoints = (int)(points * _dashPointsCost);
            PointManager.instance.SpawnTrailPoints(_player.position, up, trailPoints);
        }

        /// <inheritdoc />
        public override void HandleCollision(CollisionData collisionData)
        {
            var other = collisionData.other;
            // A ratio of 1 gives _maxForceDecay, so a faster other player makes the push last
            // longer. Example: ratio 0.5 gives 0.875 + 0.5·0.1 = 0.925.
            var factor = other.sync.speed / other.sync.maxSpeed;

            //the decay is interpolated between the minimum and maximum by the colliding player's relative speed
            _forceDecay = _minForceDecay + (factor * (_maxForceDecay - _minForceDecay));

            //change the bouncing depending on the size difference between two colliding players.
            var scale = other.transform.localScale.x / _player.transform.localScale.x;

            //if the collided player is not equal in scale to us then we manage the force scales
            if (scale != 1)
            {
                // A smaller other gives a scale below 1 and a larger one gives above 1. Example:
                // half size gives 1 − 0.05 = 0.95; double size gives 1.2.
                if (scale < 1f)
                    scale = 1f - (scale * _forceScaleFactor);
                else
                    scale = (scale * _forceScaleFactor) + 1f;
            }

            // Points from the other player toward this one, so the push moves us away. Equal
            // positions normalize to zero and add no force.
            var deltaForce = _player.position - other.position;

            // Adds to any push still decaying from earlier collisions instead of replacing it.
            _forceVector += deltaForce.normalized * _forcePower * scale;

            //reset the dash factor after the player 'bounces off'
            _dashFactor = 1f;

            // Drops any spring charge built up while holding.
            _backDash = 1f;
        }

        /// <inheritdoc />
        /// <summary>
        /// Called when the player presses the mouse down event. Returns true if the dash should attempt to engage, false if, for example, the dash is already engaged.
        /// </summary>
        public override bool MouseDown()
        {
            // A repeated press while already held is rejected, and _lastStartDash keeps the first
            // press time.
            if (_mouseDown)
                return false;

            _mouseDown = true;

            //While mouse is down the dash has positive biased.
            _dashFactor = 1f;
            _lastStartDash = Time.timeSinceLevelLoad;

            return true;
        }

        /// <summary>
        /// Called when the player releases the mouse up event. Returns true if the dash should attempt to disengage, false if the dash is not engaged.
        /// </summary>
        public override bool MouseUp()
        {
            if (!_mouseDown)
                return false;

            // A release sooner than _minDashTimeThreshold restores normal speed. In spring mode
            // _backDash is kept in this case.
            if (Time.timeSinceLevelLoad - _lastStartDash < _minDashTimeThreshold)
            {
                _dashFactor = 1f;
            }
            else if (_player.dashMode == DashMode.SpringDash)
            {
                //The dash is currently tied to the type of dash mode on the player object which is a configurable on the server.
                _dashFactor = _backDash;

                //reset the energy capacity appropriately based on press/hold ratio.
                _backDash = 1f;
            }

            _mouseDown = false;
            return true;
        }
    }
}
