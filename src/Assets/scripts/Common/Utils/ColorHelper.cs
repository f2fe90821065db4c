using UnityEngine;

namespace Common
{
    // Player colours travel as their index in this palette (one byte).
    public static class ColorHelper
    {
        /// <summary>
        /// Players' colours travel as an index into this array, so reordering or inserting entries
        /// changes what every sent index means. The array must stay at 256 entries or fewer to fit
        /// a byte.
        /// </summary>
        private static readonly Color[] _palette =
        {
            new Color(0.96f, 0.26f, 0.21f),
            new Color(0.91f, 0.12f, 0.39f),
            new Color(0.61f, 0.15f, 0.69f),
            new Color(0.40f, 0.23f, 0.72f),
            new Color(0.25f, 0.32f, 0.71f),
            new Color(0.13f, 0.59f, 0.95f),
            new Color(0f, 0.74f, 0.83f),
            new Color(0f, 0.59f, 0.53f),
            new Color(0.30f, 0.69f, 0.31f),
            new Color(0.80f, 0.86f, 0.22f),
            new Color(1f, 0.92f, 0.23f),
            new Color(1f, 0.60f, 0f),
            new Color(1f, 0.34f, 0.13f),
            new Color(1f, 1f, 1f)
        };

        public static Color GetRandomColor()
        {
            // The int overload of Random.Range excludes its upper bound, so every entry, including
            // the last, can be picked.
            return _palette[Random.Range(0, _palette.Length)];
        }

        // Indexes past the palette wrap around (SkinHelper gives each flag skin one this way).
        public static Color GetColor(this byte index)
        {
            // With 14 entries, index 15 gives entry 1.
            return _palette[index % _palette.Length];
        }

        // The nearest palette colour's index (alpha ignored).
        public static byte GetColorIndex(this Color color)
        {
            byte nearest = 0;
            float nearestDistance = float.MaxValue;
            // A byte counter works here because the palette has fewer than 256 entries.
            for (byte i = 0; i < _palette.Length; i++)
            {
                Color c = _palette[i];
                // Squared RGB distance is enough because distances are only compared. The strict <
                // below keeps the earliest of equally near entries.
                float distance = (c.r - color.r) * (c.r - color.r) + (c.g - color.g) * (c.g - color.g) + (c.b - color.b) * (c.b - color.b);
                if (distance < nearestDistance)
                {
                    nearest = i;
                    nearestDistance = distance;
                }
            }

            return nearest;
        }
    }
}
