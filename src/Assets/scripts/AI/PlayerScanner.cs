/*
 * Finds the closest living player, other than the bot itself, within the bot's points-based scan
 * radius. It stores that player as nearestPlayer, or null if none is found. Colliders on the
 * players layer fill the shared buffer, and empty slots are skipped. Distances are compared
 * squared to avoid square roots.
 */
using Apex.AI;
using Common;
using UnityEngine;
using UnityEngine.Profiling;

namespace Server.AI
{
	public sealed class PlayerScanner : ActionBase
	{
		public override void Execute(IAIContext context)
		{
			var ctx = (AIContext) context;
			var player = ctx.player;
			var position = player.position;
			IPlayer nearestPlayer = null;
			var nearestSqr = float.MaxValue;
			var colliders = AIContext.colliderBuffer;
			Physics2D.OverlapCircleNonAlloc(position, ctx.ai.scanRadius, colliders, ctx.playersLayer);

			for (var i = 0; i < colliders.Length; i++)
			{
				var collider = colliders[i];

				if (collider == null)
				{
					continue;
				}

				// Colliders that map to no player are filtered out below.
				var possibleTarget = EntityManager.GetPlayer(collider);

				// No player, not a target.
				if (possibleTarget == null || possibleTarget.isDead)
				{
					continue;
				}

				// Is self, not possible.
				if (possibleTarget == player)
				{
					continue;
				}

				var dirSqr = (position - possibleTarget.position).sqrMagnitude;

				if (dirSqr < nearestSqr)
				{
					nearestSqr = dirSqr;
					nearestPlayer = possibleTarget;
				}
			}

			// Written on every run, so a target that is no longer in range is cleared.
			ctx.nearestPlayer = nearestPlayer;
		}
	}
}
