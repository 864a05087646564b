// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement), written from the
// game's calls. A scene's objects come from a builder registered under the scene's name (the Player
// registers them; scenes are not written here); a scene with no builder loads empty and the load is
// logged. Loads happen at the end of the frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	internal sealed class SceneData
	{
		static int nextHandle;
		public readonly int handle = ++nextHandle;
		public readonly string name;
		public readonly int buildIndex;
		public readonly List<GameObject> roots = new List<GameObject>();
		public bool isLoaded = true;
		public SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
	}

	public struct Scene : IEquatable<Scene>
	{
		internal readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }
		public string name => data?.name;
		public int buildIndex => data?.buildIndex ?? -1;
		public int handle => data?.handle ?? 0;
		public bool isLoaded => data != null && data.isLoaded;
		/// <summary>
		/// The path is always built under Assets/Scenes here, whereas Unity returns the scene's
		/// real asset path, wherever it lies.
		/// </summary>
		public string path => data == null ? null : "Assets/Scenes/" + data.name + ".unity";
		public int rootCount => data?.roots.Count ?? 0;
		public bool IsValid() => data != null;
		public GameObject[] GetRootGameObjects() => data?.roots.Where(g => !g.isDestroyed).ToArray() ?? new GameObject[0];
		public bool Equals(Scene other) => data == other.data;
		public override bool Equals(object o) => o is Scene s && Equals(s);
		public override int GetHashCode() => handle;
		public static bool operator ==(Scene a, Scene b) => a.data == b.data;
		public static bool operator !=(Scene a, Scene b) => a.data != b.data;
	}

	public static class SceneManager
	{
		static readonly List<(string name, Action build)> registered = new List<(string, Action)>();
		static readonly List<(string name, bool additive, bool unload, AsyncOperation op)> pending = new List<(string, bool, bool, AsyncOperation)>();

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		/// <summary>Registers the builder of a scene; its build index is the order of registration (not a Unity member).</summary>
		public static void RegisterScene(string name, Action build)
		{
			registered.RemoveAll(r => r.name == name);
			registered.Add((name, build));
		}
		/// <summary>Every scene load asked for, in order (not a Unity member): the Player prints them.</summary>
		public static readonly List<string> requested = new List<string>();

		internal static void Reset() { pending.Clear(); requested.Clear(); registered.Clear(); }

		public static int sceneCount => EngineLoop.scenes.Count;
		public static int sceneCountInBuildSettings => registered.Count;
		public static Scene GetActiveScene() => new Scene(EngineLoop.activeScene ?? EngineLoop.SceneForNewObjects);
		public static Scene GetSceneAt(int index) => new Scene(EngineLoop.scenes[index]);
		public static Scene GetSceneByName(string name) => new Scene(EngineLoop.scenes.FirstOrDefault(s => s.name == name));
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			var old = new Scene(EngineLoop.activeScene);
			EngineLoop.activeScene = scene.data;
			activeSceneChanged?.Invoke(old, scene);
			return true;
		}

		/// <summary>
		/// A build index outside the registered scenes throws here; Unity logs an error instead and
		/// loads nothing.
		/// </summary>
		static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < registered.Count ? registered[buildIndex].name : throw new ArgumentException("Scene with build index " + buildIndex + " is not in the build");

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode == LoadSceneMode.Additive, false);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode == LoadSceneMode.Additive, false);
		public static AsyncOperation UnloadSceneAsync(string sceneName) => Queue(sceneName, true, true);
		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Queue(NameOf(sceneBuildIndex), true, true);
		public static AsyncOperation UnloadSceneAsync(Scene scene) => Queue(scene.name, true, true);

		static AsyncOperation Queue(string name, bool additive, bool unload)
		{
			var op = new AsyncOperation();
			pending.Add((name, additive, unload, op));
			return op;
		}

		/// <summary>Carries out the loads and unloads asked for during the frame (the engine loop calls it).</summary>
		internal static void RunPending()
		{
			while (pending.Count > 0)
			{
				var p = pending[0];
				pending.RemoveAt(0);
				if (p.unload)
				{
					var s = EngineLoop.scenes.FirstOrDefault(x => x.name == p.name);
					// An unload of a scene that is not loaded is skipped, but its operation still
					// completes, and nothing stops the last loaded scene from being unloaded;
					// Unity refuses to unload the last loaded scene.
					if (s != null) { EngineLoop.UnloadScene(s); RaiseUnloaded(s); }
				}
				else
				{
					requested.Add(p.name);
					int index = registered.FindIndex(r => r.name == p.name);
					// Unity, by contrast, loads nothing for a scene that is missing from the build
					// settings and logs an error.
					if (index < 0) Debug.Log($"Scene '{p.name}' requested: it has no builder here, so it loads empty");
					var old = new Scene(EngineLoop.activeScene);
					var s = EngineLoop.LoadScene(p.name, index, index < 0 ? null : registered[index].build, p.additive);
					if (!p.additive) activeSceneChanged?.Invoke(old, new Scene(s));
					sceneLoaded?.Invoke(new Scene(s), p.additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
				}
				p.op.SetDone();
			}
		}

		internal static void RaiseUnloaded(SceneData s) => sceneUnloaded?.Invoke(new Scene(s));
	}
}
