using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The engine stand-in keeps its objects and time in static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Starts each test on an empty engine, with the repository's data and a fresh profile folder.</summary>
	public abstract class EngineTest : System.IDisposable
	{
		/// <summary>One profile folder for the whole run, emptied before each test: the game's singletons
		/// (ProfilesData, GlobalData) keep the path they first saw.</summary>
		protected static readonly string profile = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Environment.ProcessId);

		protected EngineTest()
		{
			if (Directory.Exists(profile)) Directory.Delete(profile, true);
			Directory.CreateDirectory(profile);
			EngineLoop.Reset();
			Input.Clear();
			Application.ResetQuit();
			Application.dataPath = RepoRoot;
			Application.streamingAssetsPath = Path.Combine(RepoRoot, "StreamingAssets");
			Application.persistentDataPath = profile;
			// JSONLoader keeps the data path it first sees (a run's path never changes): it is bound to the repository's data
			// before any test points the game at a copy.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(JSONLoader).TypeHandle);
		}

		public static string RepoRoot => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ThisFile()), "..", ".."));
		static string ThisFile([System.Runtime.CompilerServices.CallerFilePath] string path = "") => path;

		/// <summary>Presses and releases a key over two frames, as a player's keystroke.</summary>
		protected static void Tap(KeyCode key)
		{
			Input.PressKey(key);
			EngineLoop.Frame();
			Input.ReleaseKey(key);
			EngineLoop.Frame();
		}

		/// <summary>Clicks a button with the pointer.</summary>
		protected static void Click(Button button) => button.OnPointerClick(new PointerEventData(EventSystem.current));

		/// <summary>Fails the test when a game message, coroutine or invoke threw (the engine only logs those).</summary>
		public virtual void Dispose()
		{
			var errors = EngineLoop.errors.ToArray();
			EngineLoop.Reset();
			if (errors.Length > 0) throw new System.AggregateException("the game threw inside the engine loop", errors);
		}
	}
}
