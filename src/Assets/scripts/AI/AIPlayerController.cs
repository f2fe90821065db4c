/*
 * Drives a server-side bot player. On enable it rolls a personality and random steering limits,
 * then builds the AIContext that Apex AI fetches through GetContext. Actions call MoveTowards to
 * steer the player's rotation toward a target while pushing away from nearby obstacles, optionally
 * with a dash. They also start and stop a spinning coroutine. A dash presses the player's mouse
 * input through sync and releases it later, and a cooldown limits how often it fires. On death the
 * bot is disconnected and handed back to the AIManager after a delay.
 */
using System.Collections.Generic;
using Apex.AI.Components;
using Common;
using MEC;
using UnityEngine;

namespace Server.AI
{
	public sealed class AIPlayerController : PlayerControllerBase, IContextProvider
	{
		[Header("Personality")]
		[SerializeField, ReadOnly]
		private AIPersonalityType _personality;

		[Header("Scanning")]
		[SerializeField, Range(1f, 10f)]
		private float _minScanRadius = 4f;
		[SerializeField, Range(2f, 100f)]
		private float _maxScanRadius = 15f;
		[SerializeField]
		private float _randomPersonalityChance = 5f;
		[SerializeField]
		private float _defensivePersonalityChance = 20f;

		private AIContext _context;

		[Header("Dash")]
		[SerializeField, Tooltip("If this AI has a player target within this range, a dash will be started."), Range(0.1f, 10f)]
		private float _maxDashProximity = 3f;
		[SerializeField, Tooltip("If this AI has a player target outside of this range, a dash will be started."), Range(1f, 100f)]
		private float _minDashDistance = 10f;
		[SerializeField, Tooltip("How often the AI may dash."), Range(1f, 300f)]
		private float _maxDashFrequency = 30f;
		[SerializeField, Tooltip("How many seconds at minimum the AI charges up a dash."), Range(0.1f, 10f)]
		private float _minDashDuration = 1f;
		[SerializeField, Tooltip("How many seconds at maximum the AI charges up a dash."), Range(0.1f, 10f)]
		private float _maxDashDuration = 5f;

		/// <summary>
		/// Level time after which the next dash may start. It starts at 0, so the first dash is
		/// allowed as soon as level time passes zero.
		/// </summary>
		private float _nextDash;

		private bool _spinning;
		private CoroutineHandle _spinHandle;

		[Header("Movement")]
		[SerializeField, Tooltip("How many degrees +- at minimum the calculated rotation may deviate, randomly."), Range(1f, 360f)]
		private float _rotationImprecisionMin = 5f;
		[SerializeField, Tooltip("How many degrees +- at maximum the calculated rotation may deviate, randomly."), Range(1f, 360f)]
		private float _rotationImprecisionMax = 45f;
		[SerializeField, ReadOnly]
		private float _rotationImprecision = int.MinValue;

		[SerializeField, Range(1f, 360f), Tooltip("How much at maximum the AI can change its rotation.")]
		private float _minRotationDelta = 30f;
		[SerializeField, Range(1f, 360f), Tooltip("How much at maximum the AI can change its rotation.")]
		private float _maxRotationDelta = 120f;
		[SerializeField, ReadOnly]
		private float _rotationDelta = int.MinValue;

		[SerializeField]
		private byte _minSpinSpeed = 15;
		[SerializeField]
		private byte _maxSpinSpeed = 45;

		[SerializeField, Range(1f, 10f)]
		private float _delayedAIDisconnect = 5f;
		
		/// <summary>
		/// Gets the scan radius based on the points of the controlled player.
		/// </summary>
		/// <value>The scan radius.</value>
		public float scanRadius
		{
			get
			{
				// Points divided by Constants.floatingUshortMax give the fraction that sets the
				// radius between min and max. With the defaults 4 and 15, a fraction of 0.5 yields
				// 4 + 11 * 0.5 = 9.5.
				var pointsFraction = _player.points / Constants.floatingUshortMax;

				return _minScanRadius + (_maxScanRadius - _minScanRadius) * pointsFraction;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Assign the desired personality.
			_personality = GetAIPersonalityType();
			// The context stores the personality, so the personality is rolled first.
			_context = new AIContext(_player, this, _personality);
			// Rolled once per enable, so each bot keeps its own aim noise and turn speed until it
			// is enabled again.
			_rotationImprecision = Random.Range(_rotationImprecisionMin, _rotationImprecisionMax);
			_rotationDelta = Random.Range(_minRotationDelta, _maxRotationDelta);
		}

		private AIPersonalityType GetAIPersonalityType()
		{
			// The thresholds are cumulative. With the defaults 5 and 20, a roll below 5 gives
			// Random, 5 up to 20 gives Defensive (15%), and the rest give Offensive (80%).
			var chance = Random.value * 100f;

			if (chance < _randomPersonalityChance)
			{
				return AIPersonalityType.Random;
			}

			if (chance < _defensivePersonalityChance)
			{
				return AIPersonalityType.Defensive;
			}

			return AIPersonalityType.Offensive;
		}

		protected override void OnDeath()
		{
			Timing.RunCoroutine(DelayedDisconnect());
		}

		private IEnumerator<float> DelayedDisconnect()
		{
			yield return Timing.WaitForSeconds(_delayedAIDisconnect);

			// Runs only after the wait, then disconnects the bot and returns the player to the
			// AIManager.
			_server.HandlePlayerBotDisconnect(_player);
			SingletonMonoBehaviour<AIManager>.instance.Return(_player);
		}

		/// <summary>
		/// Makes the AI spin in a random direction at a random speed until stopped.
		/// </summary>
		public void StartSpinAround()
		{
			// This guard stops a second call from starting another coroutine and overwriting the
			// first handle.
			if (_spinning)
			{
				return;
			}

			_spinning = true;
			_spinHandle = Timing.RunCoroutine(Spinning(), Segment.SlowUpdate);
		}

		private IEnumerator<float> Spinning()
		{
			// Random.Range with ints excludes the upper bound, so the direction is 0 or 1 and the
			// speed is from 15 to 44 with the defaults.
			var randomDir = Random.Range(0, 2);
			var spinSpeed = (byte) Random.Range(_minSpinSpeed, _maxSpinSpeed);

			while (_spinning)
			{
				if (randomDir == 0)
				{
					_player.rotation += spinSpeed;
				}
				else
				{
					_player.rotation -= spinSpeed;
				}

				// Dash checks the cooldown itself, so calling it every frame only dashes once the
				// cooldown has passed.
				Dash();

				yield return Timing.WaitForOneFrame;
			}
		}

		/// <summary>
		/// Stops spinning around.
		/// </summary>
		public void StopSpinAround()
		{
			if (!_spinning)
			{
				return;
			}

			_spinning = false;
			// Killing the coroutine stops it at once instead of waiting for the loop to see the
			// flag.
			Timing.KillCoroutines(_spinHandle);
		}

		/// <summary>
		/// Moves the AI towards a target, avoiding obstacles, taking imprecision into account - assuming Server AI.
		/// </summary>
		/// <param name="target">Target position.</param>
		/// <param name="allowDash">If set to <c>true</c> allow dash.</param>
		public void MoveTowards(Vector2 target, bool allowDash)
		{
			var aiPosition = _player.position;
			var direction = target - aiPosition;
			var normDirection = direction.normalized;
			var obstaclesMask = SingletonMonoBehaviour<AIManager>.instance.obstaclesLayer;
			var ownPosition = _player.position;
			var obstacles = AIContext.colliderBuffer;
			// Results go into the shared, freshly cleared buffer, so slots beyond the hits stay
			// null.
			Physics2D.OverlapCircleNonAlloc(_player.position, scanRadius, obstacles, obstaclesMask);

			// Flee from obstacles.
			for (var i = 0; i < obstacles.Length; i++)
			{
				var obstacle = obstacles[i];

				if (obstacle == null)
				{
					continue;
				}

				var obstaclePos = (Vector2) obstacle.transform.position;
				var avoidDir = ownPosition - obstaclePos;
				var avoidMagnitude = avoidDir.magnitude;
				var avoidPower = Mathf.Max(1f, scanRadius - avoidMagnitude);

				// Each obstacle adds a push away from itself. The push is a unit vector times
				// max(1, scanRadius - distance), so nearer obstacles push harder. With radius 9.5
				// and distance 2, the weight is 7.5 against the unit-length target direction.
				normDirection += avoidDir / avoidMagnitude * avoidPower;
			}

			// Atan2 measures degrees from +x, and subtracting 90 makes 0 point along +y. A random
			// offset within the rolled imprecision is then added.
			var newAngle = Mathf.Atan2(normDirection.y, normDirection.x) * Mathf.Rad2Deg - 90f + Random.Range(-_rotationImprecision, _rotationImprecision);
			// Scales the byte rotation to degrees; a rotation of 100 becomes about 141.2.
			var currentAngle = (float) (_player.rotation * 1.411764705882353);
			// Turns at most _rotationDelta degrees per call, taking the shorter way around.
			var rotation = Mathf.MoveTowardsAngle(currentAngle, newAngle, _rotationDelta);

			// The factor here is the reciprocal of the one above, so 141.2 degrees rounds back to
			// 100.
			_player.rotation = (byte) Mathf.RoundToInt((float) (rotation * 0.7083333333333334));

			if (allowDash)
			{
				HandleDash(direction);
			}
		}

		private void HandleDash(Vector2 direction)
		{
			var mag = direction.sqrMagnitude;

			// Dashes when the target is farther than _minDashDistance or closer than
			// _maxDashProximity. The squared compare means the defaults test against 100 and 9.
			if (mag > _minDashDistance * _minDashDistance || mag < _maxDashProximity * _maxDashProximity)
			{
				Dash();
			}
		}

		private void Dash()
		{
			var time = Time.timeSinceLevelLoad;

			if (time > _nextDash)
			{
				// The cooldown counts from the dash start, so with the default 30 the next dash
				// can begin 30 seconds later, even though a charge lasts at most 5.
				_nextDash = time + _maxDashFrequency;
				_player.sync.MouseDown();

				Timing.RunCoroutine(StopDash());
			}
		}

		private IEnumerator<float> StopDash()
		{
			// Holds the press for a random time between the min and max duration, then releases it
			// only if the player is still alive.
			yield return Timing.WaitForSeconds(Random.Range(_minDashDuration, _maxDashDuration));

			if (_player.isDead)
			{
				yield break;
			}

			_player.sync.MouseUp();
		}

		public Apex.AI.IAIContext GetContext(System.Guid aiId)
		{
			// The same context is returned whatever AI id is asked for.
			return _context;
		}
	}
}
