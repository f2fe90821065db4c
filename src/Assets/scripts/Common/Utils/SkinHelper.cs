using UnityEngine;

namespace Common
{
    public static class SkinHelper
    {
        /// <summary>
        /// GetRandom assumes the SkinType values run from 0 to count − 1 with no gaps.
        /// </summary>
        private static readonly int _skinCount = System.Enum.GetValues(typeof(SkinType)).Length;

        // Default: a random palette colour; a flag skin: its own palette colour.
        public static Color GetSkinColor(this SkinType type)
        {
            // A flag skin's enum value serves as its palette index and wraps past the palette's
            // end.
            return type == SkinType.Default ? ColorHelper.GetRandomColor() : ((byte)type).GetColor();
        }

        public static SkinType GetRandom()
        {
            return (SkinType)Random.Range(0, _skinCount);
        }
    }
}
