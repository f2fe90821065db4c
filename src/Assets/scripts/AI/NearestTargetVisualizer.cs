/*
 * Draws a wire sphere gizmo, in the configured size and color, at the nearest player stored in the
 * bot's context. Nothing is drawn for a context of another type or when no player was found.
 */
using Apex.AI;
using Apex.AI.Visualization;
using Common;
using UnityEngine;

namespace Server.AI
{
	public sealed class NearestTargetVisualizer : ContextGizmoVisualizerComponent
	{
		public float sphereSize = 0.75f;
		public Color sphereColor = Color.cyan;

		protected override void DrawGizmos(IAIContext context)
		{
			var ctx = context as AIContext;

			if (ctx == null)
			{
				return;
			}

			IPlayer nearestPlayer = ctx.nearestPlayer;

			if (nearestPlayer == null)
			{
				return;
			}

			Gizmos.color = sphereColor;
			Gizmos.DrawWireSphere(nearestPlayer.position, sphereSize);
		}
	}
}
