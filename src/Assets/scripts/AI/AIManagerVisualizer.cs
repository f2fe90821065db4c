/*
 * Draws editor debug views for the AIManager found on this object or a parent. OnGUI labels each
 * region position with its rounded score, colored by the score's sign. The gizmo pass either marks
 * every region point in magenta, or colors positions from red to green between the lowest and
 * highest score and outlines each region rectangle. Three serialized flags switch the labels, the
 * gizmos and the point mode.
 */
using UnityEngine;

namespace Server.AI
{
	public sealed class AIManagerVisualizer : MonoBehaviour
	{
		[SerializeField]
		private bool _drawGUI;
		[SerializeField]
		private bool _drawGizmos = true;
		[SerializeField]
		private bool _highlightPoints;

		private AIManager _manager;

		private void Awake()
		{
			// Searches this object and then its parents; if none is found, both drawing methods
			// return early.
			_manager = GetComponentInParent<AIManager>();
		}

		private void OnGUI()
		{
			if (_manager == null || !_drawGUI)
			{
				return;
			}

			var regions = _manager.regions;

			if (regions == null)
			{
				return;
			}

			var cam = Camera.main;

			if (cam == null)
			{
				return;
			}

			for (var i = 0; i < regions.Length; i++)
			{
				var region = regions[i];
				var positions = region.positions;

				for (var j = 0; j < positions.Length; j++)
				{
					var posScore = positions[j];
					var pos = posScore.position;
					var score = posScore.score;
					var screenPos = cam.WorldToScreenPoint(pos);

					// WorldToScreenPoint counts y from the bottom, but GUI rectangles count from
					// the top, so y is flipped.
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

					// F0 rounds to a whole number, so 12.6 shows as 13.
					var content = new GUIContent(score.ToString("F0"));
					var size = new GUIStyle(GUI.skin.label).CalcSize(content);

					GUI.Label(new Rect(screenPos.x, screenPos.y, size.x, size.y), content);
				}
			}
		}

		private void OnDrawGizmosSelected()
		{
			if (_manager == null || !_drawGizmos)
			{
				return;
			}

			var regions = _manager.regions;

			if (regions == null)
			{
				return;
			}

			// Draw points instead of positions if highlight points is enabled.
			if (_highlightPoints)
			{
				Gizmos.color = Color.magenta;

				for (var i = 0; i < regions.Length; i++)
				{
					var points = regions[i].points;
					var len = points.Count;

					for (var j = 0; j < len; j++)
					{
						Gizmos.DrawSphere(points[j].position, 0.5f);
					}
				}

				// Returning here skips the score pass and the region outlines.
				return;
			}

			// Find minimum and maximum scores.
			var maxScore = float.MinValue;
			var minScore = float.MaxValue;

			for (var i = 0; i < regions.Length; i++)
			{
				var region = regions[i];
				var positions = region.positions;

				for (var j = 0; j < positions.Length; j++)
				{
					var posScore = positions[j];
					var score = posScore.score;

					if (score > maxScore)
					{
						maxScore = score;
					}

					if (score < minScore)
					{
						minScore = score;
					}
				}
			}

			// Scores are shifted by the minimum so GetColor sees values from 0 to the range.
			// Scores from -10 to 30 give a range of 40, and a score of 10 becomes 20, which is
			// halfway.
			var scoreRange = maxScore - minScore;

			for (var i = 0; i < regions.Length; i++)
			{
				var region = regions[i];
				var positions = region.positions;

				for (var j = 0; j < positions.Length; j++)
				{
					var posScore = positions[j];
					var pos = posScore.position;
					var score = posScore.score;
					var deltaScore = score - minScore;

					Gizmos.color = GetColor(deltaScore, scoreRange);
					Gizmos.DrawWireSphere(pos, 0.2f);
				}

				Gizmos.color = Color.magenta;
				Gizmos.DrawWireCube(region.rectangle.center, region.rectangle.size);
			}
		}

		/// <summary>
		/// Returns red at a shifted score of 0, blending toward green as the score rises, and cyan
		/// at exactly the maximum. When the range is not positive, as when all scores are equal,
		/// every position is green.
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

			// For example, 20 of 40 gives 0.5, which is half red and half green.
			var normalizedScore = score / maxScore;

			return new Color(1f - normalizedScore, normalizedScore, 0f, 1f);
		}
	}
}
