// Stand-in for Unity's player loop and UnityEngine.Time / Application (no Unity here): frames of
// input -> FixedUpdate steps (each followed by the physics step) -> Update -> coroutines -> LateUpdate,
// paced in real time by Run, or stepped at a fixed frame time by Step (tests); Unity's quit sequence.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static event Action frameStarted;
		public static event Action afterUpdate;
		public static event Action afterLateUpdate;
		internal static event Action resetting; // state kept by the other stand-ins (the device's input)

		internal static float stepFrameTime = 1f / 60f;

		public static void Run()
		{
			void OnSignal(PosixSignalContext c)
			{
				c.Cancel = true;
				Application.Quit();
			}
			using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);
			using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);
			var clock = Stopwatch.StartNew();
			double last = clock.Elapsed.TotalSeconds;
			while (!Application._quitting)
			{
				int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				double wait = last + 1.0 / fps - clock.Elapsed.TotalSeconds;
				if (wait > 0)
					Thread.Sleep(TimeSpan.FromSeconds(wait));
				double now = clock.Elapsed.TotalSeconds;
				Frame((float)(now - last));
				last = now;
			}
			Quit();
		}

		public static void Step(int frames)
		{
			for (int i = 0; i < frames && !Application._quitting; i++)
				Frame(stepFrameTime);
			if (Application._quitting)
				Quit();
		}

		public static void Reset()
		{
			World.Clear();
			Physics2D.Clear();
			SceneManagement.SceneManager.Clear();
			Time.Clear();
			PlayerPrefs._values = null;
			Application._quitting = false;
			resetting?.Invoke();
		}

		static void Frame(float dt)
		{
			World.inFrame = true;
			Time.frameCount++;
			Time._delta = Math.Min(dt, 0.3333333f);
			Time._time += Time._delta;
			SceneManagement.SceneManager.BuildPending();
			frameStarted?.Invoke();
			World.RunStarts();
			while (Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-6)
			{
				Time._fixedTime += Time.fixedDeltaTime;
				Time._inFixed = true;
				World.Broadcast(m => m.FixedUpdate);
				Physics2D.Simulate(Time.fixedDeltaTime);
				Time._inFixed = false;
				World.Flush();
				World.RunStarts();
			}
			World.Broadcast(m => m.Update);
			World.RunCoroutines();
			afterUpdate?.Invoke();
			World.Flush();
			World.RunStarts();
			World.Broadcast(m => m.LateUpdate);
			afterLateUpdate?.Invoke();
			World.Flush();
			World.inFrame = false;
		}

		// Unity's quit: OnApplicationQuit to every behaviour, then every object goes (OnDisable, OnDestroy).
		static void Quit()
		{
			foreach (var go in World.objects.ToArray())
				if (go.activeInHierarchy)
					foreach (var c in go._components.ToArray())
						if (c is MonoBehaviour b && b._awoken)
							Messages.Send(b, Messages.Of(b).OnApplicationQuit);
			PlayerPrefs.Save();
			World.Clear();
		}
	}

	public static class Time
	{
		// Kept in double, as Unity does inside, so a server running for days keeps its frame times.
		internal static double _time, _fixedTime;
		internal static float _delta;
		internal static int frameCount;
		internal static bool _inFixed;
		static readonly Stopwatch _real = Stopwatch.StartNew();

		public static float time => (float)(_inFixed ? _fixedTime : _time);
		// Scenes are only loaded additively here, so the level is the one loaded at the start of the clock.
		public static float timeSinceLevelLoad => time;
		public static float deltaTime => _inFixed ? fixedDeltaTime : _delta;
		public static float fixedDeltaTime => 0.02f;
		public static float realtimeSinceStartup => (float)_real.Elapsed.TotalSeconds;

		internal static void Clear()
		{
			_time = _fixedTime = 0;
			_delta = 0;
			frameCount = 0;
		}
	}

	public static class Application
	{
		internal static volatile bool _quitting;

		public static int targetFrameRate { get; set; } = -1;

		public static void Quit() => _quitting = true;

		// The device going to the background and back (the device console's pause/resume), in a phone's order.
		internal static void SetPaused(bool paused)
		{
			if (paused)
				World.Broadcast(m => m.OnApplicationFocus, false);
			World.Broadcast(m => m.OnApplicationPause, paused);
			if (!paused)
				World.Broadcast(m => m.OnApplicationFocus, true);
		}
	}

	public static class Screen
	{
		public static int width => 1080;
		public static int height => 1920;
	}
}
