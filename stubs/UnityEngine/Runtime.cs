// Stand-in for the Unity engine's runtime services (UnityEngine core: Application, Time, Debug, Input,
// Screen, Random, PlayerPrefs and the script attributes), written from the game's calls.
// Paths are settable by the Player and the tests; Input holds state that they set.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer = 2, OSXPlayer = 1, LinuxPlayer = 13, WindowsEditor = 7, OSXEditor = 0, LinuxEditor = 16 }
	public enum SystemLanguage { English = 10, Russian = 30, German = 15, French = 14, Spanish = 34, Chinese = 6, Unknown = 43 }

	public static class Application
	{
		static string m_DataPath, m_StreamingAssetsPath, m_PersistentDataPath, m_TemporaryCachePath;
		/// <summary>The game's folder; Resources.Load reads <c>dataPath/Resources</c>.</summary>
		public static string dataPath { get => m_DataPath ?? Directory.GetCurrentDirectory(); set => m_DataPath = value; }
		public static string streamingAssetsPath { get => m_StreamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets"); set => m_StreamingAssetsPath = value; }
		/// <summary>
		/// The default sits under the system temp folder, not Unity's per-company, per-product
		/// folder.
		/// </summary>
		public static string persistentDataPath { get => m_PersistentDataPath ?? Path.Combine(Path.GetTempPath(), "unity-persistent"); set => m_PersistentDataPath = value; }
		public static string temporaryCachePath { get => m_TemporaryCachePath ?? Path.GetTempPath(); set => m_TemporaryCachePath = value; }
		public static string version = "1.0";
		public static string productName = "Game";
		public static string companyName = "";
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		/// <summary>
		/// A fixed value whatever the host system is.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		/// <summary>Set once Quit has been called; the Player's loop ends on it.</summary>
		public static bool isQuitting { get; private set; }
		public static event Action quitting;

		/// <summary>
		/// exitCode is ignored here.
		/// </summary>
		public static void Quit(int exitCode = 0)
		{
			if (isQuitting) return;
			isQuitting = true;
			EngineLoop.Quit();
			quitting?.Invoke();
		}
		/// <summary>For tests: lets a later Quit run again.</summary>
		public static void ResetQuit() => isQuitting = false;
		/// <summary>
		/// Only logs the address, while Unity opens it.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// Same as deltaTime, while Unity smooths it over several frames.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// The sum of the frame lengths given to Advance, not wall-clock time as in Unity.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		public static float timeSinceLevelLoad => time;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static int frameCount { get; private set; }

		/// <summary>
		/// Time moves only when this is called, by the given frame length, and no clock is read.
		/// With frame 0.02 and timeScale 0.5, unscaledTime grows by 0.02 and time grows by 0.01.
		/// </summary>
		internal static void Advance(float frame)
		{
			frameCount++;
			unscaledDeltaTime = frame;
			unscaledTime += frame;
			deltaTime = frame * timeScale;
			time += deltaTime;
		}
		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static bool isDebugBuild => false;
		public static void Log(object message) => Console.WriteLine(message);
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void Assert(bool condition, object message = null) { if (!condition) LogError("Assertion failed " + message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
		public static void Break() { }
	}

	/// <summary>Input state: the Player and the tests set it between frames; "down" and "up" last one frame.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>(), upFrame = new Dictionary<KeyCode, int>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition;
		public static string inputString = "";

		/// <summary>Presses a key for the next frame (not a Unity member).</summary>
		public static void PressKey(KeyCode key) { held.Add(key); downFrame[key] = Time.frameCount + 1; }
		/// <summary>Releases a key in the next frame (not a Unity member).</summary>
		public static void ReleaseKey(KeyCode key) { held.Remove(key); upFrame[key] = Time.frameCount + 1; }
		/// <summary>Sets an axis such as "Mouse ScrollWheel" (not a Unity member).</summary>
		public static void SetAxis(string axis, float value) => axes[axis] = value;
		/// <summary>Drops every key, axis and mouse state (not a Unity member).</summary>
		public static void Clear() { held.Clear(); downFrame.Clear(); upFrame.Clear(); axes.Clear(); mousePosition = Vector3.zero; }

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => downFrame.TryGetValue(key, out int f) && f == Time.frameCount;
		public static bool GetKeyUp(KeyCode key) => upFrame.TryGetValue(key, out int f) && f == Time.frameCount;
		/// <summary>
		/// Names are matched to KeyCode member names with case ignored, and an unknown name gives
		/// false. Unity uses its own key names, such as "left shift", and throws on unknown ones.
		/// </summary>
		public static bool GetKey(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKey(k);
		public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k);
		public static bool GetKeyUp(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyUp(k);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		public static bool anyKey => held.Count > 0;
		public static bool anyKeyDown { get { foreach (var f in downFrame.Values) if (f == Time.frameCount) return true; return false; } }
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
		public static float GetAxisRaw(string axisName) => GetAxis(axisName);
		/// <summary>
		/// Reads the axis stored by SetAxis and counts any non-zero value as held, in place of
		/// Unity's button mapping.
		/// </summary>
		public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0;
		/// <summary>
		/// True in every frame the axis is non-zero, while Unity's is true only in the frame the
		/// button goes down.
		/// </summary>
		public static bool GetButtonDown(string buttonName) => GetAxis(buttonName) != 0;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, BackQuote = 96,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
	}

	public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
	}

	public static class Screen
	{
		public static int width = 1920;
		public static int height = 1080;
		public static float dpi = 96;
		public static bool fullScreen = true;
		public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		/// <summary>
		/// Lists only the current resolution, while Unity lists the display's supported modes.
		/// </summary>
		public static Resolution[] resolutions => new[] { currentResolution };
		/// <summary>
		/// Only stores the values, and no window changes.
		/// </summary>
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
	}

	/// <summary>Unity's Random calls, behind System.Random.</summary>
	public static class Random
	{
		static System.Random rng = new System.Random();
		public static void InitState(int seed) => rng = new System.Random(seed);
		public static int seed { set => InitState(value); }
		/// <summary>Min inclusive, max exclusive (max when min >= max).</summary>
		public static int Range(int min, int max) => min >= max ? min : rng.Next(min, max);
		/// <summary>Both ends inclusive.</summary>
		public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
		public static float value => (float)rng.NextDouble();
		public static Vector2 insideUnitCircle { get { var a = value * Mathf.PI * 2; var r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
		public static Vector3 insideUnitSphere => new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized * value;
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Held in memory only and lost when the process ends. Save writes nothing, while Unity
		/// keeps prefs on disk.
		/// </summary>
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt(string key, int def = 0) => values.TryGetValue(key, out var v) && v is int i ? i : def;
		public static float GetFloat(string key, float def = 0) => values.TryGetValue(key, out var v) && v is float f ? f : def;
		public static string GetString(string key, string def = "") => values.TryGetValue(key, out var v) && v is string s ? s : def;
		public static void SetInt(string key, int v) => values[key] = v;
		public static void SetFloat(string key, float v) => values[key] = v;
		public static void SetString(string key, string v) => values[key] = v;
		public static bool HasKey(string key) => values.ContainsKey(key);
		public static void DeleteKey(string key) => values.Remove(key);
		public static void DeleteAll() => values.Clear();
		public static void Save() { }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : PropertyAttribute { public readonly float height; public SpaceAttribute() { } public SpaceAttribute(float height) { this.height = height; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
	[AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	public abstract class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
	/// <summary>
	/// Unity declares this in UnityEngine.Serialization, not UnityEngine.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
