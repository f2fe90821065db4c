// Stand-in for Unity's serializer (no Unity here): Instantiate copies serialized fields the way Unity does
// (references into the cloned tree point at the clone's parts), and a newly added component gets the values
// a scene would have given it (new serializable objects, child objects for its UI/renderer references).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialized
	{
		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] Fields(Type type)
		{
			if (_fields.TryGetValue(type, out var found))
				return found;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
						list.Add(f);
			return _fields[type] = list.ToArray();
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
			// A list of lists or of arrays passes this check here, while Unity's serializer skips
			// nested containers such as List<List<int>>.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsComposite(t);
		}

		internal static bool IsComposite(Type t) =>
			!t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !t.IsInterface && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false) &&
			!typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsArray &&
			(t.IsValueType || t.Assembly != typeof(object).Assembly);

		internal static object New(Type t) =>
			t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
				? RuntimeHelpers.GetUninitializedObject(t)
				: Activator.CreateInstance(t, true);
	}

	internal static class Cloner
	{
		internal static T Clone<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			// Only a GameObject or a Component can be cloned here. Any other Object, such as a
			// ScriptableObject that Unity's Instantiate copies, fails the cast to Component.
			var source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var root = Shell(source, map);
			root._name = source._name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component c)
					Copy(c, (Component)pair.Value, map);
			var t = root.transform;
			root._scene = SceneManagement.SceneManager.sceneForNewObjects;
			if (parent != null)
				t.SetParent(parent, false);
			t.position = position;
			t.rotation = rotation;
			Register(root);
			if (source._activeSelf)
				root.SetActive(true);
			return (T)map[original];
		}

		static GameObject Shell(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source._name, false) { tag = source.tag, layer = source.layer, _activeSelf = false };
			map[source] = go;
			foreach (var c in source._components)
			{
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy._go = go;
				go._components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in source.transform._children)
			{
				var clone = Shell(child._go, map);
				clone._activeSelf = child._go._activeSelf;
				clone.transform._parent = go.transform;
				go.transform._children.Add(clone.transform);
			}
			return go;
		}

		static void Register(GameObject go)
		{
			World.objects.Add(go);
			foreach (var c in go._components.ToArray())
				c.Added();
			foreach (var child in go.transform._children)
				Register(child._go);
		}

		static void Copy(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (var f in Serialized.Fields(from.GetType()))
				f.SetValue(to, Value(f.GetValue(from), map));
		}

		static object Value(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null:
					return null;
				case Object o:
					return map.TryGetValue(o, out var m) ? m : o;
				case Array a:
					var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
						arr.SetValue(Value(a.GetValue(i), map), i);
					return arr;
				case IList l:
					var list = (IList)Activator.CreateInstance(l.GetType());
					foreach (var x in l)
						list.Add(Value(x, map));
					return list;
			}
			var type = v.GetType();
			if (!Serialized.IsComposite(type) || type.Assembly == typeof(Object).Assembly && type.IsValueType)
				return v;
			var copy = type.IsValueType ? v : Serialized.New(type);
			Copy(v, copy, map);
			return copy;
		}
	}

	internal static class SceneFill
	{
		internal static void Fill(Component c) => Fill(c, () => c.transform, 0);

		// A serializable element of an array gets its own child object for the components it refers to.
		static void Fill(object target, Func<Transform> parent, int depth)
		{
			if (depth > 7)
				return;
			foreach (var f in Serialized.Fields(target.GetType()))
			{
				var type = f.FieldType;
				var v = f.GetValue(target);
				string name = f.Name.TrimStart('_');
				if (type.IsArray)
				{
					var elem = type.GetElementType();
					var a = (Array)v ?? Array.CreateInstance(elem, 0);
					for (int i = 0; i < a.Length; i++)
						a.SetValue(Element(a.GetValue(i), elem, name + i, parent, depth), i);
					f.SetValue(target, a);
				}
				else if (v == null && type == typeof(string))
					f.SetValue(target, "");
				else if (v == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(target, Activator.CreateInstance(type));
				else if (IsSceneComponent(type) && (Object)v == null)
					f.SetValue(target, Child(parent(), name, type));
				else if (Serialized.IsComposite(type) && !type.IsValueType)
				{
					v ??= Serialized.New(type);
					Fill(v, parent, depth + 1);
					f.SetValue(target, v);
				}
			}
		}

		static object Element(object v, Type type, string name, Func<Transform> parent, int depth)
		{
			if (IsSceneComponent(type))
				return (Object)v == null ? Child(parent(), name, type) : v;
			if (!Serialized.IsComposite(type) || type.IsValueType)
				return v;
			v ??= Serialized.New(type);
			Transform own = null;
			Fill(v, () => own ??= Child(parent(), name, typeof(Transform)).transform, depth + 1);
			return v;
		}

		static bool IsSceneComponent(Type t) =>
			typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly.GetName().Name.StartsWith("UnityEngine") &&
			!typeof(Collider2D).IsAssignableFrom(t) && t != typeof(Rigidbody2D) && t != typeof(Camera) && t != typeof(ParticleSystem);

		static Component Child(Transform parent, string name, Type type)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			return typeof(Transform) == type ? go.transform : go.AddComponent(type);
		}
	}
}
