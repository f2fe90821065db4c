// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode (no Unity here): the device state that
// DeviceConsole's touch/untouch/key commands set; a frame sees it from frameStarted until its end (afterLateUpdate).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { Escape = 27 }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static Touch? _touch;
		static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

		static Input()
		{
			EngineLoop.resetting += () => { _touch = null; _keysDown.Clear(); };
		}

		public static int touchCount => _touch.HasValue ? 1 : 0;
		public static Touch GetTouch(int index) => _touch.Value;
		public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);

		internal static void SetTouch(Vector2 position)
		{
			var phase = !_touch.HasValue || _touch.Value.phase == TouchPhase.Ended ? TouchPhase.Began
				: _touch.Value.phase == TouchPhase.Began || _touch.Value.position == position ? _touch.Value.phase : TouchPhase.Moved;
			_touch = new Touch { position = position, phase = phase };
			Changed();
		}

		internal static void EndTouch()
		{
			if (!_touch.HasValue) return;
			_touch = new Touch { position = _touch.Value.position, phase = TouchPhase.Ended };
			Changed();
		}

		internal static void PressKey(KeyCode key)
		{
			_keysDown.Add(key);
			Changed();
		}

		static void Changed()
		{
			EngineLoop.afterLateUpdate -= EndFrame;
			EngineLoop.afterLateUpdate += EndFrame;
		}

		// Unity's input state moves on at the end of a frame: Began/Moved become Stationary, Ended goes away, keys come up.
		static void EndFrame()
		{
			EngineLoop.afterLateUpdate -= EndFrame;
			_keysDown.Clear();
			if (_touch?.phase == TouchPhase.Ended) _touch = null;
			else if (_touch.HasValue) _touch = new Touch { position = _touch.Value.position, phase = TouchPhase.Stationary };
		}
	}
}
