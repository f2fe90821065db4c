// Stand-in for Unity's UnityEngine.Object / GameObject / Component / Behaviour / MonoBehaviour (no Unity here):
// the object model, Unity's null rule, activation messages, Instantiate's deep clone with reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int _ids;
		readonly int _id = ++_ids;
		internal bool _destroyed;
		internal string _name = "";

		public int GetInstanceID() => _id;

		public string name
		{
			get => this is Component c ? c._go._name : _name;
			set
			{
				if (this is Component c) c._go._name = value;
				else _name = value;
			}
		}

		public override string ToString() => $"{name} ({GetType().FullName})";

		static bool IsNull(Object o) => (object)o == null || o._destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			return xn || yn ? xn && yn : ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
			Cloner.Clone(original, position, rotation, parent);

		public static void Destroy(Object obj) => World.Destroy(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? ((Component)target).gameObject;
			// For a child object this stub marks the root of its hierarchy, so the whole hierarchy
			// moves. Unity applies DontDestroyOnLoad only to root objects, or components on them,
			// and logs a warning for a child.
			go.transform.root.gameObject._scene = SceneManagement.SceneManager.dontDestroyScene;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (var go in World.objects)
				if (go.activeInHierarchy)
				{
					if (go is T g) list.Add(g);
					foreach (var c in go._components)
						if (c is T t) list.Add(t);
				}
			return list.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal SceneManagement.SceneData _scene;

		public string tag = "Untagged";
		public int layer;

		public GameObject(string name, params Type[] components)
		{
			_name = name;
			_scene = SceneManagement.SceneManager.sceneForNewObjects;
			_components.Add(new Transform { _go = this });
			World.objects.Add(this);
			foreach (var t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool _) { _name = name; }

		public Transform transform => (Transform)_components[0];
		public bool activeSelf => _activeSelf;

		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t._parent)
					if (!t._go._activeSelf)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value || _destroyed)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy)
				World.HierarchyActivation(this, !was);
		}

		public bool CompareTag(string t) => tag == t;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			Component c;
			if (typeof(Transform).IsAssignableFrom(type))
			{
				// A RectTransform takes the Transform's place, as in Unity.
				var old = transform;
				var t = (Transform)Activator.CreateInstance(type, true);
				t._go = this;
				t.CopyFrom(old);
				_components[0] = t;
				c = t;
			}
			else
			{
				c = (Component)Activator.CreateInstance(type, true);
				c._go = this;
				_components.Add(c);
			}
			c.Added();
			SceneFill.Fill(c);
			if (c is MonoBehaviour b && activeInHierarchy)
				World.Wake(b);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in _components)
				if (c is T t)
					return t;
			return default;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in _components)
				if (c is T t)
					list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			var all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(transform, list, includeInactive);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, List<T> list, bool includeInactive)
		{
			if (!includeInactive && !t._go.activeInHierarchy)
				return;
			foreach (var c in t._go._components)
				if (c is T x)
					list.Add(x);
			foreach (var child in t._children)
				Collect(child, list, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t._parent)
				if (t._go.activeInHierarchy && t._go.GetComponent<T>() is T found)
					return found;
			return default;
		}
	}

	public class Component : Object
	{
		internal GameObject _go;

		public GameObject gameObject => _go;
		public Transform transform => _go.transform;
		public string tag { get => _go.tag; set => _go.tag = value; }

		internal virtual void Added() { }
		internal virtual void Removed() { }

		public bool CompareTag(string t) => _go.tag == t;
		public T GetComponent<T>() => _go.GetComponent<T>();
		public T[] GetComponents<T>() => _go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		[SerializeField] internal bool _enabled = true;

		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				if (this is MonoBehaviour b && b._awoken && _go.activeInHierarchy)
				{
					if (value) World.Enable(b);
					else World.Disable(b);
				}
			}
		}

		public bool isActiveAndEnabled => _enabled && _go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _live, _started;
		internal Messages _messages;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!_go.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			World.coroutines.Add(co);
			co.Advance();
			return co;
		}
	}
}
