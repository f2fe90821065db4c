/*
 * Builds a cumulative XP table once, where entry n is 200 * (0 + 1 + … + n) = 100n(n+1): 0, 200,
 * 600, 1200 and so on. The loop stops at the first sum of at least 65535 and clamps it, giving 27
 * entries (indexes 0 to 26). Levels are 1-based indexes into this table, and speed grows linearly
 * with level by 12/27 per level.
 */
using System;
using System.Collections.Generic;

namespace Common
{
	public static class XPUtils
	{
		private const int _xpIncreaser = 200;
		private const float _maxSpeed = 12;
		private static readonly float _speedFactor;
		private static readonly ushort[] _xpLookup;

		static XPUtils ( )
		{
			List<ushort> xpLookUp = new List<ushort>(27);
			
			int xpAmount = 0;
			for (int multiplier = 0; xpAmount < ushort.MaxValue; multiplier++)
			{
				xpAmount += multiplier * _xpIncreaser;
				xpLookUp.Add((ushort)Math.Min(xpAmount, ushort.MaxValue));
			}

			_xpLookup = xpLookUp.ToArray();
			_speedFactor = _maxSpeed / _xpLookup.Length;
		}

		public static ushort GetXP(byte level)
		{
			return _xpLookup[level - 1];
		}
    
		public static ushort GetNextXP(byte currentLevel)
		{
			return _xpLookup[currentLevel];
		}

		/// <summary>
		/// Returns the index of the first entry greater than points, for example 700 gives 3 (1200
		/// &gt; 700). Zero points gives level 1, and anything at or above 65535 falls back to the
		/// last index, 26.
		/// </summary>
		public static byte GetLevel(ushort points)
		{
			byte returnLevel = (byte)(_xpLookup.Length - 1);
			int length = _xpLookup.Length;
			for (byte i = 0; i < length; i++)
			{
				if (_xpLookup[i] > points)
				{
					returnLevel = i;
					break;
				}
			}

			return returnLevel;
		}

		public static float GetSpeed(byte level)
		{
			return (level) * _speedFactor;
		}
	}
}
