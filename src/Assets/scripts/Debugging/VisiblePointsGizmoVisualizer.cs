/*
 * After each frame's updates, collects the points from PointManager that lie inside the attached
 * player's view rectangle. When the object is selected in the editor, it draws a magenta wire
 * sphere of radius 0.5 around each of them.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;

namespace Server.Debugging
{
    [RequireComponent(typeof(IPlayer))]
    public sealed class VisiblePointsGizmoVisualizer : MonoBehaviour
    {
        private readonly List<IPoint> _currentPoints = new List<IPoint>();

        private IPlayer _player;

        private void OnEnable()
        {
            _player = GetComponent<IPlayer>();
        }

        /// <summary>
        /// The list is rebuilt from scratch every frame: it is cleared, then refilled with each
        /// point whose position lies inside viewRect. Nothing is collected while the player is
        /// missing or inactive, and drawing is also skipped in that state.
        /// </summary>
        private void LateUpdate()
        {
            if (_player == null || !_player.active)
            {
                return;
            }

            Rect viewRect = _player.viewRect;

            _currentPoints.Clear();

            List<IPoint> points = PointManager.instance.points;
            var count = points.Count;
            for (var i = 0; i < count; i++)
            {
                if (!viewRect.Contains(points[i].position))
                {
                    continue;
                }

                _currentPoints.Add(points[i]);
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (_player == null || _currentPoints == null || !_player.active || _currentPoints.Count == 0)
            {
                return;
            }

            Gizmos.color = Color.magenta;
            foreach (IPoint point in _currentPoints)
            {
                Gizmos.DrawWireSphere(point.position, 0.5f);
            }
        }
    }
}
