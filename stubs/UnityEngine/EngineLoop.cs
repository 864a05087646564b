// Stand-in for the Unity engine's player loop (UnityEngine core), written from the game's calls:
// MonoBehaviour messages by name in Unity's order, coroutines, Invoke, end-of-frame Destroy and scene
// loads, simulated time. EngineLoop itself is not a Unity type: it is what the Player and the tests
// call to run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>Unscaled seconds that one frame lasts.</summary>
		public static float frameTime = 1f / 30f;
		/// <summary>Exceptions thrown by the game's messages, coroutines and invokes (Unity logs them and goes on).</summary>
		public static readonly List<Exception> errors = new List<Exception>();

		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeCall> invokes = new List<InvokeCall>();
		static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static List<Behaviour> deferred;
		static bool inFrame;

		class InvokeCall { public MonoBehaviour target; public string method; public float due, rate; }

		// ---------------- scenes ----------------
		internal static readonly List<SceneData> scenes = new List<SceneData>();
		internal static SceneData activeScene, loadingScene;
		static SceneData keptScene;
		internal static bool buildingAsset;
		internal static SceneData SceneForNewObjects
		{
			get
			{
				if (buildingAsset) return null;
				if (loadingScene != null) return loadingScene;
				if (activeScene == null) { activeScene = new SceneData("Untitled", -1); scenes.Add(activeScene); }
				return activeScene;
			}
		}
		internal static SceneData KeptScene => keptScene ?? (keptScene = new SceneData("DontDestroyOnLoad", -1));

		/// <summary>Every live GameObject of the loaded scenes (the DontDestroyOnLoad scene included).</summary>
		public static IEnumerable<GameObject> SceneObjects()
		{
			var roots = scenes.SelectMany(s => s.roots).ToList();
			if (keptScene != null) roots.AddRange(keptScene.roots);
			foreach (var root in roots)
				foreach (var t in Walk(root.transform))
					if (!t.isDestroyed) yield return t.gameObject;
		}
		static IEnumerable<Transform> Walk(Transform t)
		{
			yield return t;
			foreach (var c in t.children.ToArray())
				foreach (var d in Walk(c)) yield return d;
		}

		/// <summary>Ends the run as a closing player does (every object destroyed, with OnDisable and OnDestroy), then drops every
		/// scene, coroutine and invoke, and sets time back to zero (for tests).</summary>
		public static void Reset()
		{
			DestroyAll();
			foreach (var go in SceneObjects().ToList()) MarkDestroyed(go);
			scenes.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); errors.Clear();
			activeScene = loadingScene = keptScene = null;
			SceneManager.Reset();
			Resources.Reset();
			Time.Reset();
		}

		// ---------------- lifecycle ----------------
		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; m == null && t != null && t != typeof(object); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsAbstract)
					.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return methods[(type, name)] = m;
		}

		/// <summary>Calls a method by name, as Unity sends its messages; exceptions are logged, not thrown.</summary>
		public static object CallByName(object target, string name, object arg = null)
		{
			var m = FindMethod(target.GetType(), name);
			if (m == null) return null;
			try
			{
				var result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (result is IEnumerator e && target is MonoBehaviour mb && IsMessage(name)) return StartCoroutine(mb, e);
				return result;
			}
			catch (TargetInvocationException ex) { Report(ex.InnerException); return null; }
		}
		/// <summary>
		/// A MonoBehaviour whose Awake returns an IEnumerator has it run as a coroutine here, where
		/// Unity does not run Awake as a coroutine.
		/// </summary>
		static bool IsMessage(string name) => name == "Start" || name == "OnEnable" || name == "Awake";

		internal static void Report(Exception ex)
		{
			errors.Add(ex);
			Debug.LogException(ex);
		}

		internal static void Activated(Behaviour b)
		{
			if (b.isDestroyed) return;
			if (deferred != null) { if (!deferred.Contains(b)) deferred.Add(b); return; }
			if (!behaviours.Contains(b)) behaviours.Add(b);
			if (!b.awoken)
			{
				b.awoken = true;
				if (b is MonoBehaviour) CallByName(b, "Awake");
			}
			if (b.m_Enabled && !b.enableCalled && !b.isDestroyed && b.gameObject.activeInHierarchy)
			{
				b.enableCalled = true;
				if (b is MonoBehaviour) CallByName(b, "OnEnable");
			}
		}

		internal static void Deactivated(Behaviour b, bool objectInactive)
		{
			if (b.enableCalled)
			{
				b.enableCalled = false;
				if (b is MonoBehaviour) CallByName(b, "OnDisable");
			}
			if (objectInactive && b is MonoBehaviour mb) StopCoroutines(mb, c => true);
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			void Visit(GameObject g)
			{
				if (!g.activeSelf || g.isDestroyed) return;
				foreach (var c in g.components.ToArray())
					if (c is Behaviour b) { if (nowActive) Activated(b); else Deactivated(b, true); }
				foreach (var child in g.transform.children.ToArray()) Visit(child.gameObject);
			}
			if (!go.activeSelf && nowActive) return;
			if (nowActive) Visit(go);
			else
			{
				foreach (var c in go.components.ToArray()) if (c is Behaviour b) Deactivated(b, true);
				foreach (var child in go.transform.children.ToArray()) Visit(child.gameObject);
			}
		}

		/// <summary>Holds Awake and OnEnable until <paramref name="build"/> has made all its objects, as a scene load does.</summary>
		internal static void Deferred(Action build)
		{
			var outer = deferred;
			deferred = new List<Behaviour>();
			try { build(); }
			finally
			{
				var list = deferred;
				deferred = outer;
				foreach (var b in list) if (!b.isDestroyed && b.gameObject.activeInHierarchy) Activated(b);
			}
		}

		// ---------------- destroy ----------------
		internal static void QueueDestroy(Object obj, float t)
		{
			if (!Object.Alive(obj)) return;
			destroyQueue.Add((obj, Time.time + t));
		}

		/// <summary>
		/// A Transform passed in destroys its whole GameObject here, where Unity refuses to destroy
		/// a Transform and logs an error.
		/// </summary>
		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj)) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) ActiveChanged(go, false);
				foreach (var t in Walk(go.transform).ToList())
					foreach (var c in t.gameObject.components.ToArray())
						if (c is MonoBehaviour mb && mb.awoken) CallByName(mb, "OnDestroy");
				var tr = go.transform;
				if (tr.m_Parent is object) tr.m_Parent.children.Remove(tr);
				go.sceneData?.roots.Remove(go);
				MarkDestroyed(go);
			}
			else if (obj is Transform tr) DestroyNow(tr.gameObject);
			else if (obj is Component c)
			{
				if (c is Behaviour b)
				{
					Deactivated(b, true);
					if (b is MonoBehaviour && b.awoken) CallByName(b, "OnDestroy");
					behaviours.Remove(b);
				}
				c.gameObject?.components.Remove(c);
				c.isDestroyed = true;
			}
			else obj.isDestroyed = true;
		}

		static void MarkDestroyed(GameObject go)
		{
			foreach (var t in Walk(go.transform).ToList())
			{
				t.gameObject.isDestroyed = true;
				foreach (var c in t.gameObject.components)
				{
					c.isDestroyed = true;
					if (c is Behaviour b) behaviours.Remove(b);
				}
			}
		}

		internal static void KeepOnLoad(Object target)
		{
			var go = (target as GameObject ?? (target as Component)?.gameObject);
			if (!Object.Alive(go)) return;
			// A child object is kept by moving its root into the DontDestroyOnLoad scene, where
			// Unity keeps only root objects.
			go = go.transform.root.gameObject;
			if (go.sceneData == null || go.sceneData == KeptScene) return;
			go.sceneData.roots.Remove(go);
			go.sceneData = KeptScene;
			KeptScene.roots.Add(go);
		}

		// ---------------- coroutines ----------------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, root = routine };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var c in coroutines.Where(c => c.owner == (object)owner && which(c)).ToList()) Finish(c);
		}

		static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }

		static void Step(Coroutine co)
		{
			co.lastStep = Time.frameCount;
			co.wait = null; co.resumeAt = 0;
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex) { Report(ex); Finish(co); return; }
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { Finish(co); return; }
					continue;
				}
				var cur = top.Current;
				switch (cur)
				{
					case IEnumerator nested: co.stack.Push(nested); continue;
					case Coroutine other: if (other.done) continue; co.wait = other; return;
					case WaitForSeconds w: co.resumeAt = Time.time + w.m_Seconds; co.wait = w; return;
					default: co.wait = cur; return;
				}
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			switch (co.wait)
			{
				case WaitForEndOfFrame _: return endOfFrame;
				case Coroutine other: return other.done;
				case WaitForSeconds _: return Time.time >= co.resumeAt;
				case AsyncOperation op: return op.isDone;
				// Null, WaitForFixedUpdate and any other yielded value resume on the next frame
				// after Update and the invokes, since there is no fixed step; Unity resumes
				// WaitForFixedUpdate after the physics step.
				default: return !endOfFrame && co.lastStep < Time.frameCount;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!Object.Alive(co.owner) || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
				bool ready;
				try { ready = Ready(co, endOfFrame); }
				catch (Exception ex) { Report(ex); Finish(co); continue; }
				if (ready) Step(co);
			}
		}

		// ---------------- invoke ----------------
		internal static void AddInvoke(MonoBehaviour target, string method, float time, float rate) =>
			invokes.Add(new InvokeCall { target = target, method = method, due = Time.time + time, rate = rate });
		internal static void CancelInvoke(MonoBehaviour target, string method) =>
			invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
		internal static bool IsInvoking(MonoBehaviour target, string method) =>
			invokes.Any(i => i.target == (object)target && (method == null || i.method == method));

		static void RunInvokes()
		{
			foreach (var call in invokes.ToArray())
			{
				if (!invokes.Contains(call)) continue;
				if (!Object.Alive(call.target)) { invokes.Remove(call); continue; }
				if (Time.time < call.due || !call.target.gameObject.activeInHierarchy && call.rate < 0) continue;
				if (call.rate > 0) call.due += call.rate; else invokes.Remove(call);
				CallByName(call.target, call.method);
			}
		}

		// ---------------- the frame ----------------
		/// <summary>Runs one frame: Start, Update, invokes, coroutines, LateUpdate, then the end of the frame
		/// (WaitForEndOfFrame, Destroy, scene loads).</summary>
		public static void Frame()
		{
			if (inFrame) throw new InvalidOperationException("Frame() called from inside a frame");
			inFrame = true;
			try
			{
				Time.Advance(frameTime);
				foreach (var b in Live()) if (!b.started) { b.started = true; if (b is MonoBehaviour) CallByName(b, "Start"); }
				foreach (var b in Live()) if (b.started) CallByName(b, "Update");
				RunInvokes();
				RunCoroutines(false);
				foreach (var b in Live()) if (b.started) CallByName(b, "LateUpdate");
				EndOfFrame();
			}
			finally { inFrame = false; }
		}

		/// <summary>Runs <paramref name="n"/> frames.</summary>
		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

		/// <summary>Runs frames until <paramref name="done"/> holds or <paramref name="max"/> frames have passed; tells which.</summary>
		public static bool RunUntil(Func<bool> done, int max = 10000)
		{
			for (int i = 0; i < max; i++) { if (done()) return true; Frame(); }
			return done();
		}

		static List<Behaviour> Live() => behaviours.Where(b => b is MonoBehaviour && !b.isDestroyed && b.awoken && b.m_Enabled && b.gameObject.activeInHierarchy).ToList();

		static void EndOfFrame()
		{
			RunCoroutines(true);
			foreach (var d in destroyQueue.ToArray())
				if (d.time <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
			SceneManager.RunPending();
		}

		/// <summary>As the player quits: OnApplicationQuit, then every object is destroyed (OnDisable, OnDestroy), as in Unity.</summary>
		/// <summary>Destroys every object of the loaded scenes, the kept ones too, with OnDisable and OnDestroy.</summary>
		static void DestroyAll()
		{
			foreach (var root in scenes.SelectMany(s => s.roots).Concat(keptScene?.roots ?? new List<GameObject>()).ToList()) DestroyNow(root);
		}

		internal static void Quit()
		{
			foreach (var b in behaviours.ToArray()) if (b is MonoBehaviour && !b.isDestroyed) CallByName(b, "OnApplicationQuit");
			DestroyAll();
		}

		// ---------------- scene loading (called by SceneManager) ----------------
		internal static void UnloadScene(SceneData s)
		{
			foreach (var root in s.roots.ToArray()) DestroyNow(root);
			scenes.Remove(s);
			s.isLoaded = false;
			if (activeScene == s) activeScene = scenes.FirstOrDefault();
		}

		internal static SceneData LoadScene(string name, int buildIndex, Action build, bool additive)
		{
			if (!additive) foreach (var s in scenes.ToArray()) { UnloadScene(s); SceneManager.RaiseUnloaded(s); }
			var scene = new SceneData(name, buildIndex);
			scenes.Add(scene);
			if (!additive || activeScene == null) activeScene = scene;
			var outer = loadingScene;
			loadingScene = scene;
			try { Deferred(() => { try { build?.Invoke(); } catch (Exception ex) { Report(ex); } }); }
			finally { loadingScene = outer; }
			scene.isLoaded = true;
			return scene;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float resumeAt;
		internal int lastStep;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		public float waitTime;
		float until = -1;
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting { get { if (until < 0) until = Time.unscaledTime + waitTime; if (Time.unscaledTime < until) return true; until = -1; return false; } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		bool m_Done;
		public bool isDone => m_Done;
		/// <summary>
		/// Only 0 or 1 here; Unity's progress can take values in between while an operation runs.
		/// </summary>
		public float progress => m_Done ? 1f : 0f;
		public bool allowSceneActivation = true;
		public int priority;
		public event Action<AsyncOperation> completed;
		/// <summary>Marks the operation finished and raises <see cref="completed"/>.</summary>
		protected internal void SetDone()
		{
			if (m_Done) return;
			m_Done = true;
			completed?.Invoke(this);
		}
	}
}
