/*
 * Debug view for IdentifyBestPosition's options. It gathers every precomputed position from the
 * regions within scanRadius of the bot as the options to score. It then labels each position with
 * its rounded score on screen. It also draws a sphere colored from red at the lowest score to
 * green near the highest, and cyan at the top.
 */
using System.Collections.Generic;
using Apex.AI;
using Apex.AI.Visualization;
using Common;
using UnityEngine;

namespace Server.AI
{
	public sealed class PositionScoreVisualizer : ActionWithOptionsVisualizerComponent<IdentifyBestPosition, ScoredPosition>
	{
		/// <summary>
		/// Set independently of IdentifyBestPosition's _scanRadius; if the two differ, the drawn
		/// candidates differ from those the action scores.
		/// </summary>
		public float scanRadius = 10f;
		public float sphereSize = 0.25f;
		public float sphereAlpha = 0.5f;
		/// <summary>
		/// Both lists are reused and cleared in GetOptions. The same list instance is returned each
		/// time and holds only the current call's positions.
		/// </summary>
		private readonly List<AIRegion> _regions = new List<AIRegion>(10);
		private readonly List<ScoredPosition> _positions = new List<ScoredPosition>(1000);

		protected override IList<ScoredPosition> GetOptions(IAIContext context)
		{
			var ctx = (AIContext) context;

			_regions.Clear();
			_positions.Clear();

			SingletonMonoBehaviour<AIManager>.instance.GetRegions(ctx.player.position, scanRadius, _regions);

			var len = _regions.Count;

			for (var i = 0; i < len; i++)
			{
				var region = _regions[i];
				var regionPositions = region.positions;

				// Copies the positions of every nearby region into one flat list.
				for (var j = 0; j < regionPositions.Length; j++)
				{
					_positions.Add(regionPositions[j]);
				}
			}

			return _positions;
		}

		protected override void DrawGUI(IList<ScoredOption<ScoredPosition>> scoredOptions)
		{
			if (scoredOptions == null || scoredOptions.Count == 0)
			{
				return;
			}

			var cam = Camera.main;

			if (cam == null)
			{
				return;
			}

			var len = scoredOptions.Count;

			for (var i = 0; i < len; i++)
			{
				var pos = scoredOptions[i].option.position;
				var score = scoredOptions[i].score;
				var screenPos = cam.WorldToScreenPoint(pos);

				// Screen y counts from the bottom, but GUI rectangles count from the top, so y is
				// flipped.
				screenPos.y = Screen.height - screenPos.y;

				// Set the color.
				if (score < 0f)
				{
					GUI.color = Color.red;
				}
				else if (score == 0f)
				{
					GUI.color = Color.black;
				}
				else
				{
					GUI.color = Color.green;
				}

				// F0 rounds the label to a whole number; 999.6 shows as 1000.
				var content = new GUIContent(score.ToString("F0"));
				var size = new GUIStyle(GUI.skin.label).CalcSize(content);

				GUI.Label(new Rect(screenPos.x, screenPos.y, size.x, size.y), content);
			}
		}

		protected override void DrawGizmos(IList<ScoredOption<ScoredPosition>> scoredOptions)
		{
			if (scoredOptions == null || scoredOptions.Count == 0)
			{
				return;
			}

			var maxScore = float.MinValue;
			var minScore = float.MaxValue;
			var len = scoredOptions.Count;

			for (var i = 0; i < len; i++)
			{
				var score = scoredOptions[i].score;

				if (score > maxScore)
				{
					maxScore = score;
				}

				if (score < minScore)
				{
					minScore = score;
				}
			}

			// Shifting by the minimum makes colors relative. Scores from -200 to 800 give a range
			// of 1000, and a score of 300 becomes 500, which is halfway.
			var range = maxScore - minScore;

			for (var i = 0; i < len; i++)
			{
				var pos = scoredOptions[i].option.position;
				var score = scoredOptions[i].score;
				var deltaScore = score - minScore;

				Gizmos.color = GetColor(deltaScore, range);
				Gizmos.DrawSphere(pos, sphereSize);
			}
		}

		/// <summary>
		/// Shifted 0 is red, blending toward green as the score rises, and the exact maximum is
		/// cyan. Blended colors use sphereAlpha. A range of 0 or less, when all scores are equal,
		/// makes everything opaque green.
		/// </summary>
		private Color GetColor(float score, float maxScore)
		{
			if (maxScore <= 0f)
			{
				return Color.green;
			}

			if (score == maxScore)
			{
				return Color.cyan;
			}

			// For example, 500 of 1000 gives 0.5, which is half red and half green.
			var normalizedScore = score / maxScore;

			return new Color(1f - normalizedScore, normalizedScore, 0f, sphereAlpha);
		}
	}
}
