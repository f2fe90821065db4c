/*
 * Pairs a 2D position with an integer score in the AI namespace.
 */
using UnityEngine;

namespace Server.AI
{
	public struct ScoredPosition
	{
		public Vector2 position;
		public int score;
	}
}
