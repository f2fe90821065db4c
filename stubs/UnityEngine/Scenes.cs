// Stand-in for Unity's UnityEngine.SceneManagement (no Unity here): scenes are built in code by builders the
// host registers (SceneManager.RegisterScene); objects created while a builder runs belong to that scene,
// and unloading it destroys them (DontDestroyOnLoad ones excepted).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	// Only additive loading is called (the host loads the first scene additively too).
	public enum LoadSceneMode { Additive = 1 }

	internal sealed class SceneData
	{
		internal string name;
		internal bool loaded;
	}

	public struct Scene
	{
		internal readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }

		public string name => data?.name;
		public bool isLoaded => data != null && data.loaded;
		public bool IsValid() => data != null;
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
		static readonly List<SceneData> _scenes = new List<SceneData>();
		static readonly List<(SceneData, AsyncOperation)> _pending = new List<(SceneData, AsyncOperation)>();
		static SceneData _active, _building;
		internal static readonly SceneData dontDestroyScene = new SceneData { name = "DontDestroyOnLoad", loaded = true };

		static SceneManager() => Clear();

		// Objects made outside a builder go to the active scene: the untitled one the program starts with.
		internal static SceneData sceneForNewObjects => _building ?? _active;

		public static void RegisterScene(string name, Action build) => _builders[name] = build;

		public static Scene GetSceneByName(string name) => new Scene(_scenes.Find(s => s.name == name));

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!_builders.ContainsKey(sceneName))
			{
				Debug.LogError($"Scene '{sceneName}' couldn't be loaded: no builder registered for it.");
				return null;
			}
			var op = new AsyncOperation();
			_pending.Add((new SceneData { name = sceneName }, op));
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			scene.data.loaded = false;
			_scenes.Remove(scene.data);
			foreach (var go in World.objects.ToArray())
				if (go.transform._parent == null && go._scene == scene.data)
					Object.Destroy(go);
			var op = new AsyncOperation();
			_pending.Add((null, op));
			return op;
		}

		// Scenes asked for in the previous frame are built at the start of this one.
		internal static void BuildPending()
		{
			var pending = _pending.ToArray();
			_pending.Clear();
			foreach (var (scene, op) in pending)
			{
				if (scene != null)
				{
					_scenes.Add(scene);
					scene.loaded = true;
					_building = scene;
					try
					{
						_builders[scene.name]();
					}
					finally
					{
						_building = null;
					}
				}
				op.isDone = true;
			}
		}

		internal static void Clear()
		{
			_scenes.Clear();
			_pending.Clear();
			_active = new SceneData { name = "", loaded = true };
			_scenes.Add(_active);
		}
	}
}

namespace UnityEngine
{
	/// <summary>
	/// Unity's AsyncOperation also has progress, allowSceneActivation and a completed event; here
	/// there is only isDone.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}
