/*
 * A rectangle of the map with positionsPerSide squared positions at the centers of equal cells,
 * plus the points and powers AIManager files under it.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;

namespace Server.AI
{
	public sealed class AIRegion
	{
		public readonly Rect rectangle;
		public readonly ScoredPosition[] positions;
		public readonly List<IPoint> points = new List<IPoint>();
		public readonly List<PowerComponent> powers = new List<PowerComponent>();

		public AIRegion(Rect rectangle, int positionsPerSide)
		{
			this.rectangle = rectangle;
			positions = new ScoredPosition[positionsPerSide * positionsPerSide];

			var step = rectangle.size / positionsPerSide;

			for (var i = 0; i < positions.Length; i++)
			{
				// For a 10-unit square at the origin with 4 per side, the cells are 2.5 units, so
				// i = 5 lies at (3.75, 3.75).
				positions[i].position = new Vector2(rectangle.xMin + (i % positionsPerSide + 0.5f) * step.x, rectangle.yMin + (i / positionsPerSide + 0.5f) * step.y);
			}
		}
	}
}
