// Stand-in for Unity's renderers, materials, sprites, textures, particle systems and Camera (no Unity here):
// plain data, nothing is drawn; Texture2D keeps real pixels, Camera does the orthographic projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

		/// <summary>
		/// Any name gives a new Shader in this stub, unlike Unity, which returns null for a shader
		/// it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { _name = name };

		public static int PropertyToID(string name)
		{
			if (!_ids.TryGetValue(name, out int id))
				_ids[name] = id = _ids.Count + 1;
			return id;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<int, Vector2> _offsets = new Dictionary<int, Vector2>();

		/// <summary>
		/// The shader argument is ignored in this stub. In Unity the new material uses it as its
		/// shader.
		/// </summary>
		public Material(Shader shader) { }

		public void SetTextureOffset(int nameID, Vector2 value) => _offsets[nameID] = value;
	}

	public sealed class Sprite : Object { }

	public class Texture : Object
	{
		public FilterMode filterMode { get; set; }
	}

	public enum FilterMode { Point }
	public enum TextureFormat { ARGB32 = 5 }

	public sealed class Texture2D : Texture
	{
		readonly Color[] _pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
		}

		public int width { get; }
		public int height { get; }

		public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
		/// <summary>
		/// Coordinates outside the texture are always clamped to the edge in this stub. Unity
		/// clamps or repeats them by the texture's wrap mode, which is Repeat by default.
		/// </summary>
		public Color GetPixel(int x, int y) => _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
		public void Apply(bool updateMipmaps) { }
	}

	public class Renderer : Component
	{
		[SerializeField] Material _material;
		public int sortingOrder;

		public Material material
		{
			get => _material ??= new Material(Shader.Find("Standard"));
			set => _material = value;
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class ParticleSystem : Component
	{
		[SerializeField] float _duration = 5;
		[SerializeField] Color _startColor = Color.white;
		[SerializeField] bool _colorOverLifetimeEnabled;
		[SerializeField] Gradient _colorOverLifetime = new Gradient();
		bool _playing;

		public bool isPlaying => _playing;

		public void Play() => _playing = true;

		public void Stop() => _playing = false;

		public MainModule main => new MainModule(this);
		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

		public struct MinMaxGradient
		{
			internal Color color;
			internal Gradient gradient;

			public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient { color = c };
			public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient { gradient = g };
		}

		public struct MainModule
		{
			readonly ParticleSystem _s;
			internal MainModule(ParticleSystem s) { _s = s; }

			public float duration => _s._duration;
			public MinMaxGradient startColor { set => _s._startColor = value.color; }
		}

		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem _s;
			internal ColorOverLifetimeModule(ParticleSystem s) { _s = s; }

			public bool enabled { set => _s._colorOverLifetimeEnabled = value; }
			public MinMaxGradient color { set => _s._colorOverLifetime = value.gradient; }
		}
	}

	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5;

		static float aspect => (float)Screen.width / Screen.height;

		public static Camera main
		{
			get
			{
				foreach (var go in World.objects)
					if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c._enabled)
						return c;
				return null;
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3(
				(local.x / (orthographicSize * aspect) + 1) * 0.5f * Screen.width,
				(local.y / orthographicSize + 1) * 0.5f * Screen.height,
				local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			var local = new Vector3(
				(p.x / Screen.width * 2 - 1) * orthographicSize * aspect,
				(p.y / Screen.height * 2 - 1) * orthographicSize,
				p.z);
			return transform.position + transform.rotation * local;
		}
	}
}
