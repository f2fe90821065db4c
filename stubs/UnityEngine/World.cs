// Stand-in for Unity's native object bookkeeping (no Unity here): live objects, message dispatch by
// reflection (any access level, cached per type), activation, destruction and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal sealed class Messages
	{
		static readonly Dictionary<Type, Messages> _cache = new Dictionary<Type, Messages>();

		internal MethodInfo Awake, OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate, OnDestroy,
			OnTriggerEnter2D, OnApplicationPause, OnApplicationFocus, OnApplicationQuit;

		internal static Messages Of(MonoBehaviour b)
		{
			if (b._messages != null)
				return b._messages;
			var type = b.GetType();
			if (!_cache.TryGetValue(type, out var m))
			{
				_cache[type] = m = new Messages();
				foreach (var f in typeof(Messages).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
					f.SetValue(m, Find(type, f.Name));
			}
			return b._messages = m;
		}

		static MethodInfo Find(Type type, string name)
		{
			for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == (name.StartsWith("OnTrigger") || name.StartsWith("OnApplicationP") || name.StartsWith("OnApplicationF") ? 1 : 0) && !mi.IsAbstract)
						return mi;
			return null;
		}

		internal static void Send(MonoBehaviour b, MethodInfo m, object arg = null)
		{
			if (m == null)
				return;
			try
			{
				m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new[] { arg }, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		bool _done;
		int _frame;
		float _until;
		Coroutine _waitFor, _waiter;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			_stack.Push(routine);
		}

		// A coroutine waiting on this one resumes as soon as this one ends.
		internal bool done => _done;
		internal void Stop() => _done = true;

		void Finish()
		{
			_done = true;
			if (_waiter != null && !_waiter._done)
				_waiter.Advance();
		}

		internal bool Ready => !done && Time.frameCount > _frame && Time.time >= _until && (_waitFor == null || _waitFor.done);

		internal void Advance()
		{
			_waitFor = null;
			while (true)
			{
				bool more;
				try
				{
					more = _stack.Peek().MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish();
					return;
				}
				if (!more)
				{
					_stack.Pop();
					if (_stack.Count == 0)
					{
						Finish();
						return;
					}
					continue;
				}
				var y = _stack.Peek().Current;
				if (y is IEnumerator nested)
				{
					_stack.Push(nested);
					continue;
				}
				_frame = Time.frameCount;
				_until = y is WaitForSeconds w ? Time.time + w.seconds : 0;
				_waitFor = y as Coroutine;
				if (_waitFor != null)
				{
					if (_waitFor._done)
						continue;
					_waitFor._waiter = this;
				}
				return;
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	internal static class World
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> _toDestroy = new List<Object>();
		internal static bool inFrame;

		internal static void Wake(MonoBehaviour b)
		{
			if (!b._awoken)
			{
				b._awoken = true;
				Messages.Send(b, Messages.Of(b).Awake);
			}
			if (b._enabled && !b._live && !b._destroyed && b._go.activeInHierarchy)
				Enable(b);
		}

		internal static void Enable(MonoBehaviour b)
		{
			b._live = true;
			live.Add(b);
			if (!b._started)
				toStart.Add(b);
			Messages.Send(b, Messages.Of(b).OnEnable);
		}

		internal static void Disable(MonoBehaviour b)
		{
			b._live = false;
			live.Remove(b);
			toStart.Remove(b);
			Messages.Send(b, Messages.Of(b).OnDisable);
		}

		// go's activeInHierarchy just changed: walk the part of its subtree whose own flags are on.
		internal static void HierarchyActivation(GameObject go, bool active)
		{
			foreach (var c in go._components.ToArray())
				if (c is MonoBehaviour b && !b._destroyed && go.activeInHierarchy == active)
				{
					if (active)
						Wake(b);
					else if (b._live)
						Disable(b);
				}
			if (!active)
				Physics2D.EndContacts(go);
			if (!active)
				foreach (var co in coroutines)
					if (co.owner._go == go)
						co.Stop();
			foreach (var child in go.transform._children.ToArray())
				if (child._go._activeSelf && go.activeInHierarchy == active)
					HierarchyActivation(child._go, active);
		}

		internal static void Destroy(Object obj)
		{
			if (obj == null)
				return;
			// Outside a frame the object is destroyed at once in this stub. Unity always delays
			// the actual destruction until after the current Update loop.
			if (inFrame)
				_toDestroy.Add(obj);
			else
				DestroyNow(obj);
		}

		internal static void Flush()
		{
			while (_toDestroy.Count > 0)
			{
				var all = _toDestroy.ToArray();
				_toDestroy.Clear();
				foreach (var o in all)
					DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj._destroyed)
				return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy)
				{
					go._activeSelf = false;
					HierarchyActivation(go, false);
				}
				foreach (var child in go.transform._children.ToArray())
					DestroyNow(child._go);
				foreach (var c in go._components.ToArray())
					DestroyComponent(c);
				go.transform._parent?._children.Remove(go.transform);
				go._destroyed = true;
				objects.Remove(go);
			}
			else if (obj is Component c)
			{
				// Destroying a Transform destroys its whole GameObject in this stub. Unity
				// refuses, logs an error and leaves the object in place.
				if (c is Transform)
					DestroyNow(c._go);
				else
				{
					DestroyComponent(c);
					c._go._components.Remove(c);
				}
			}
			else
				obj._destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c._destroyed)
				return;
			if (c is MonoBehaviour b)
			{
				if (b._live)
					Disable(b);
				foreach (var co in coroutines)
					if (co.owner == b)
						co.Stop();
				if (b._awoken)
					Messages.Send(b, Messages.Of(b).OnDestroy);
			}
			c.Removed();
			c._destroyed = true;
		}

		internal static void RunStarts()
		{
			while (toStart.Count > 0)
			{
				var b = toStart[0];
				toStart.RemoveAt(0);
				b._started = true;
				Messages.Send(b, Messages.Of(b).Start);
			}
		}

		internal static void Broadcast(Func<Messages, MethodInfo> pick, object arg = null)
		{
			foreach (var b in live.ToArray())
				if (b._live && b._started)
					Messages.Send(b, pick(Messages.Of(b)), arg);
		}

		internal static void RunCoroutines()
		{
			foreach (var co in coroutines.ToArray())
				if (co.Ready)
					co.Advance();
			coroutines.RemoveAll(c => c.done);
		}

		internal static void Clear()
		{
			_toDestroy.Clear();
			foreach (var go in objects.ToArray())
				if (go.transform._parent == null)
					DestroyNow(go);
			objects.Clear();
			live.Clear();
			toStart.Clear();
			coroutines.Clear();
		}
	}
}
