using Common;

using UnityEngine;

namespace Client
{
	/// <summary>
	/// Client-sided player synchronization component.
	/// </summary>
	public sealed class ClientPlayerSyncComponent : PlayerSyncComponent
	{
		[SerializeField]
		[Range(1f, 359f)]
		private float _rotationCorrectionThreshold = 180f;

		private float _lastUpdate;

		/// <summary>
		/// Timestamp 0 marks a slot that no update has filled yet. Move waits until at least one
		/// slot holds data.
		/// </summary>
		private PlayerUpdateData _prev;
		private PlayerUpdateData _last;

		private IWarpListener[] _warpListeners;

		public override PlayerUpdateData last => _last;

		private void OnEnable()
		{
			_warpListeners = GetComponentsInChildren<IWarpListener>();

			_last = _prev = new PlayerUpdateData();
			_lastUpdate = 0f;
		}

		protected override void Move()
		{
			// wait for player updates to arrive in case of lag
			if (_prev.timestamp == 0f && _last.timestamp == 0f)
				return;

			// clamp speed to max speed in case of lag
			_speed = Mathf.Min(_player.speed * _player.powers.speed, _maxSpeed);

			var now = Time.timeSinceLevelLoad;

			// furthest update we're getting is last timestamp (depending on latency)
			var delta = now - _lastUpdate;
			// Shifts local time into the timeline of the update timestamps, so both can be
			// subtracted from each other.
			var current = now + ClientController.instance.timeCompensation;

			// dot not predict too much into the future (max: one send frequency)
			var deltaSeconds = _last.timestamp - _prev.timestamp;
			// This is the share of one update interval that has passed since the last packet,
			// limited to [0, 1]. Example: updates 0.1 s apart with 0.05 s elapsed give 0.5, so the
			// two predictions are weighted equally.
			var deltaSecondsAdj = Mathf.Clamp01(delta / deltaSeconds);

			// blend last and previous position updates
			var adj = 1f - deltaSecondsAdj;

			// lastPosition + lastVelocity * (now - lastTimestamp)
			var predictionLastDelta = current - _last.timestamp;
			// Extrapolation is capped at one second either way, so stale or early timestamps can't
			// throw the position far away.
			var predictionLastDeltaClamped = Mathf.Clamp(predictionLastDelta, -1f, 1f);
			var predictionLast = _last.position + _last.velocity * predictionLastDeltaClamped;

			// interpolate both velocities, too
			var interpolatedVelocity = _last.velocity * deltaSecondsAdj + _prev.velocity * adj;

			// prevPosition + (lastVelocity + prevVelocity / 2) * (now - prevTimestamp)
			var predictionPrevDelta = current - _prev.timestamp;
			var predictionPrevDeltaClamped = Mathf.Clamp(predictionPrevDelta, -1f, 1f);
			var predictionPrev = _prev.position + interpolatedVelocity * predictionPrevDeltaClamped;

			var interpolated = predictionLast * deltaSecondsAdj + predictionPrev * adj;

			// interpolate position between current and last predicted position
			_player.position = Vector2.Lerp(_player.position, interpolated, Time.deltaTime * _maxSpeed);

			// always override local velocity
			if (_rb.velocity != Vector2.zero)
				_rb.velocity = Vector2.zero;
		}

		public override void HandlePositionUpdate(PlayerUpdateData data)
		{
			// Remote players always take the server rotation. The local player keeps its own
			// rotation unless the server value differs by more than the threshold, after
			// converting that threshold to rotation units.
			if (!_player.isLocal ||
			    Mathf.Abs(_player.rotation - data.rotation) > _rotationCorrectionThreshold * Constants.DegreeToRotation)
				_player.rotation = data.rotation;

			_player.points = data.points;
			_lastUpdate = Time.timeSinceLevelLoad;

			// The first two packets fill _prev and then _last. After that they shift along.
			if (_prev.timestamp == 0f)
			{
				// initial update we received
				_prev = data;

				// don't sync rotation on position sync
				_player.rotation = data.rotation;
			}
			else if (_last.timestamp == 0f)
			{
				// second initial update
				_last = data;

				// don't sync rotation on position sync
				_player.rotation = data.rotation;
			}
			else
			{
				// Copy before overwriting, or the older update is lost.
				_prev = _last;
				_last = data;
			}
		}

		public override void Warp(Vector2 destination)
		{
			base.Warp(destination);

			// Move extrapolates from these positions. If they weren't reset, the player would be
			// pulled back toward the spot it had before the warp.
			_prev.position = destination;
			_last.position = destination;

			for (var i = 0; i < _warpListeners.Length; i++)
				_warpListeners[i].OnWarp(destination);
		}

		public override void SetDashMode(DashMode mode)
		{
		}

		public override void HandleCollision(Server.CollisionData collisionData)
		{
		}

		public override bool MouseDown()
		{
			return false;
		}

		public override bool MouseUp()
		{
			return false;
		}
	}
}
