// Stand-in for Unity's UnityEngine.Color / Gradient (no Unity here): plain colour values and key interpolation.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white => new Color(1, 1, 1);
		public static Color black => new Color(0, 0, 0);
		public static Color red => new Color(1, 0, 0);
		public static Color green => new Color(0, 1, 0);
		public static Color blue => new Color(0, 0, 1);
		public static Color cyan => new Color(0, 1, 1);
		public static Color magenta => new Color(1, 0, 1);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f);

		public static Color Lerp(Color x, Color y, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}

		public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
		public static Color operator *(Color x, float f) => new Color(x.r * f, x.g * f, x.b * f, x.a * f);
		/// <summary>
		/// Colours compare exactly here. Unity's == converts both colours to Vector4, and that
		/// comparison counts them equal when their squared difference is below about 1e-10.
		/// </summary>
		public static bool operator ==(Color x, Color y) => x.Equals(y);
		public static bool operator !=(Color x, Color y) => !x.Equals(y);

		public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		// Unity's default gradient: white, opaque.
		[SerializeField] GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
		[SerializeField] GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

		public GradientColorKey[] colorKeys { get => (GradientColorKey[])_colorKeys.Clone(); set => _colorKeys = (GradientColorKey[])value.Clone(); }

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			_colorKeys = (GradientColorKey[])colorKeys.Clone();
			_alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
		}

		public Color Evaluate(float time)
		{
			Color c = Pick(_colorKeys.Length, i => _colorKeys[i].time, i => _colorKeys[i].color, time);
			c.a = Pick(_alphaKeys.Length, i => _alphaKeys[i].time, i => new Color(0, 0, 0, _alphaKeys[i].alpha), time).a;
			return c;
		}

		static Color Pick(int n, Func<int, float> t, Func<int, Color> c, float time)
		{
			if (n == 0)
				return Color.white;
			if (time <= t(0))
				return c(0);
			for (int i = 1; i < n; i++)
				if (time <= t(i))
					return Color.Lerp(c(i - 1), c(i), (time - t(i - 1)) / (t(i) - t(i - 1)));
			return c(n - 1);
		}
	}
}
