// Stand-in for Trinary Software's MEC (More Effective Coroutines) Timing (no Unity here): IEnumerator<float>
// coroutines run from the engine loop's afterUpdate/afterLateUpdate; a yielded time in the future waits until then,
// anything else waits a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
	/// <summary>
	/// This stub has only three of MEC's segments. MEC also has FixedUpdate, RealtimeUpdate and
	/// others.
	/// </summary>
	public enum Segment { Update, LateUpdate, SlowUpdate }

	public struct CoroutineHandle
	{
		internal int id;
	}

	public static class Timing
	{
		public const float WaitForOneFrame = float.NegativeInfinity;
		const float SlowUpdateInterval = 1f / 7f;

		sealed class Routine
		{
			public int id;
			public IEnumerator<float> coroutine;
			public Segment segment;
			public float resumeAt;
		}

		static readonly List<Routine> _routines = new List<Routine>();
		static GameObject _controller;
		static int _lastId;
		static float _lastSlowUpdate = float.NegativeInfinity;

		static Timing()
		{
			EngineLoop.afterUpdate += () => Tick(false);
			EngineLoop.afterLateUpdate += () => Tick(true);
		}

		public static float WaitForSeconds(float seconds) => Time.time + seconds;

		public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment = Segment.Update)
		{
			// Like MEC's "Timing Controller" object: when the engine is reset it is destroyed, and its coroutines go.
			if (_controller == null)
			{
				_routines.Clear();
				_lastSlowUpdate = float.NegativeInfinity;
				_controller = new GameObject("Timing Controller");
				UnityEngine.Object.DontDestroyOnLoad(_controller);
			}
			var routine = new Routine { id = ++_lastId, coroutine = coroutine, segment = segment };
			// MEC runs a new coroutine at once up to its first yield.
			if (Step(routine)) _routines.Add(routine);
			return new CoroutineHandle { id = routine.id };
		}

		public static CoroutineHandle CallDelayed(float delay, Action action) => RunCoroutine(DelayedCall(delay, action));

		static IEnumerator<float> DelayedCall(float delay, Action action)
		{
			yield return WaitForSeconds(delay);
			action();
		}

		public static void KillCoroutines(CoroutineHandle handle)
		{
			var routine = _routines.Find(r => r.id == handle.id);
			if (routine != null) routine.coroutine = null;
		}

		static void Tick(bool late)
		{
			if (_controller == null) _routines.Clear();
			var now = Time.time;
			var slow = !late && now >= _lastSlowUpdate + SlowUpdateInterval;
			if (slow) _lastSlowUpdate = now;
			var count = _routines.Count;
			for (var i = 0; i < count; i++)
			{
				var routine = _routines[i];
				if (routine.coroutine == null || now < routine.resumeAt) continue;
				var due = routine.segment == Segment.LateUpdate ? late : routine.segment == Segment.Update ? !late : slow;
				if (due && !Step(routine)) routine.coroutine = null;
			}
			_routines.RemoveAll(r => r.coroutine == null);
		}

		static bool Step(Routine routine)
		{
			var coroutine = routine.coroutine;
			try
			{
				if (!coroutine.MoveNext()) return false;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return false;
			}
			routine.resumeAt = coroutine.Current;
			return true;
		}
	}
}
