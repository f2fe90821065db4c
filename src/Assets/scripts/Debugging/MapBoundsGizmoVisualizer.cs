/*
 * Holds two colors for map bounds gizmos, set in the inspector: a translucent yellow fill and a
 * magenta outline.
 */
using UnityEngine;

namespace Server.Debugging
{
    public sealed class MapBoundsGizmoVisualizer : MonoBehaviour
    {
        public Color mapColor = new Color(1, 1, 0, 0.3f);
        public Color outlineColor = Color.magenta;
    }
}
