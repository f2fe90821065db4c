// Stand-in for Unity's UnityEngine.Debug, LayerMask, the inspector attributes, GUI/Gizmos (nothing is drawn:
// no renderer here), UnityEngine.Serialization (no Unity here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Debug
	{
		internal static event Action<string> errorLogged;

		// Standard output belongs to the device console's screen; the log goes to standard error.
		public static void Log(object message) => Console.Error.WriteLine(message);

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
			errorLogged?.Invoke(message?.ToString());
		}

		public static void LogException(Exception e) => LogError(e);
	}

	[Serializable]
	public struct LayerMask
	{
		static readonly List<string> _names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

		[SerializeField] int m_Mask;

		public int value { get => m_Mask; set => m_Mask = value; }

		public static implicit operator int(LayerMask m) => m.m_Mask;
		public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };

		// No project settings here: a user layer name gets the next free slot (8..31) the first time it is named.
		public static int NameToLayer(string layerName)
		{
			int i = _names.IndexOf(layerName);
			if (i < 0 && _names.Count < 32)
			{
				_names.Add(layerName);
				i = _names.Count - 1;
			}
			return i;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			// Once all 32 names are taken, an unknown name gives -1, and 1 << -1 sets bit 31.
			// Unity's GetMask leaves out a name that has no layer.
			foreach (var n in layerNames)
				mask |= 1 << NameToLayer(n);
			return mask;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public abstract class PropertyAttribute : Attribute { }

	public sealed class RangeAttribute : PropertyAttribute
	{
		public RangeAttribute(float min, float max) { }
	}

	public sealed class HeaderAttribute : PropertyAttribute
	{
		public HeaderAttribute(string header) { }
	}

	public sealed class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string tooltip) { }
	}

	public sealed class SpaceAttribute : PropertyAttribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type t) { }
		public RequireComponent(Type t, Type t2) { }
		public RequireComponent(Type t, Type t2, Type t3) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute { }

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static GUISkin skin { get; } = new GUISkin();

		public static void Label(Rect position, GUIContent content) { }
	}

	public sealed class GUISkin
	{
		public GUIStyle label { get; } = new GUIStyle();
	}

	public sealed class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { }

		// No font here: a fixed 8 x 16 pixel cell per character.
		public Vector2 CalcSize(GUIContent content) => new Vector2(8 * content.text.Length, 16);
	}

	public sealed class GUIContent
	{
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler { }
}
