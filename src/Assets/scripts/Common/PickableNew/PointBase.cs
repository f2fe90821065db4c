/*
 * A pooled pickup that gives points to the player who touches it. On the server, a touch adds the
 * scaled points and returns the point to PointManager at once. On a client, it slides the point
 * toward the player and returns it afterwards. The deactivating flag, set on the first valid touch
 * and cleared by PoolReset, stops one point being eaten twice.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
namespace Common
{
	[RequireComponent(typeof(Collider2D))]
	public class PointBase : PooledBase, IPoint
	{
		[SerializeField,ReadOnly] protected ushort _points;
		[SerializeField] float _pointEatenMoveSpeedFactor = 2f;
		[SerializeField] float _maxMoveEatenTime = 1.5f;
		[SerializeField] float _minMoveEatenFactor = 1.5f;
		[SerializeField] float _eatenDistanceThreshold = 0.25f;
		[SerializeField] ushort _botPointFactor = 3;

		public virtual PointType type
		{
			get { return PointType.Basic; }
		}

		public virtual ushort points
		{
			get { return _points; }
			set { _points = value; }
		}

		public bool deactivating { get; set; }

		protected virtual void OnTriggerEnter2D(Collider2D other)
		{
			if (!active || deactivating || !other.CompareTag("Player"))
			{
				return;
			}

			var player = EntityManager.GetPlayer(other);

			if (player.isDead || !player.active)
			{
				return;
			}

			deactivating = true;

			if (Helpers.isServer)
			{
				// Power factor
				var points = (ushort)Mathf.Min(ushort.MaxValue - player.points,
					Mathf.RoundToInt(this.points * player.powers.pointFactor));

				if (player.points + points < ushort.MaxValue)
				{
					// Ratio per player level: The higher level the player, the fewer the point gain.
					var gain = (ushort)Mathf.CeilToInt((1f - player.points / Constants.floatingUshortMax) * points);

					if(player.isBot)
					{
						gain *= _botPointFactor;
					}

					player.points += (ushort)Mathf.Min(gain, ushort.MaxValue - player.points);
				}

				SingletonMonoBehaviour<PointManager>.instance.Return(this);
			}
			else if (Helpers.isClient)
			{
				Timing.RunCoroutine(DeathMove(player));
			}
		}

		IEnumerator<float> DeathMove(IPlayer target)
		{
			var elapsedTime = 0f;
			var thresholdSqr = _eatenDistanceThreshold * _eatenDistanceThreshold;
			var position = this.position;
			while (!Equals(null) && isActiveAndEnabled && elapsedTime < _maxMoveEatenTime && (target.position - this.position).sqrMagnitude > thresholdSqr)
			{
				var deltaTime = Time.deltaTime;
				// With the defaults, the pull speed grows from 1.5 to 2.5 times twice the player's
				// sync speed. A player moving at 4 pulls the point at 12 units/s, rising to 20 by
				// 1.5 s.
				this.position = Vector2.MoveTowards(this.position, target.position, deltaTime * (target.sync.speed * _pointEatenMoveSpeedFactor * (_minMoveEatenFactor + elapsedTime / _maxMoveEatenTime)));
				elapsedTime += deltaTime;
				yield return 0f;
			}

			// Returned with the position captured before the move, not where the point ended up.
			SingletonMonoBehaviour<PointManager>.instance.Return(this, position);
		}

		public override void PoolReset()
		{
			points = 0;
			deactivating = false;
		}
	}
}
