using System;
using System.IO;
using System.Linq;
using Garvador;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
	/// <summary>
	/// Does the engine player's part for the built game, and no more: points the paths at the game's
	/// data and a profile folder, builds the scenes it knows (see <see cref="Scenes"/>), loads the first
	/// one and runs frames. Between frames it reads typed commands; `show` stands in for the screen.
	/// </summary>
	public static class Program
	{
		/// <summary>Frames run after each action command: enough for clicks, coroutines and scene loads to settle.</summary>
		const int FramesPerCommand = 15;

		public static int Main(string[] args)
		{
			string profile = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-player", "profiles");
			Directory.CreateDirectory(profile);
			string root = FindRoot();
			Application.dataPath = root;
			Application.streamingAssetsPath = Path.Combine(root, "StreamingAssets");
			Application.persistentDataPath = Path.GetFullPath(profile);
			Application.temporaryCachePath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-player")).FullName;
			Console.WriteLine($"profiles: {Application.persistentDataPath}");

			SceneManager.sceneLoaded += (scene, mode) =>
			{
				if (!Scenes.Builds(scene.name)) Console.WriteLine($"  what led there: {SaveState()}");
				else Console.WriteLine($"scene '{scene.name}' loaded ({mode})");
			};
			Scenes.Register();
			SceneManager.LoadScene(Scenes.First);
			EngineLoop.Frames(FramesPerCommand);

			string line;
			while (!Application.isQuitting && (line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				Run(line);
			}
			if (!Application.isQuitting) Application.Quit();
			Console.WriteLine("quit");
			return 0;
		}

		static string FindRoot()
		{
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (Directory.Exists(Path.Combine(dir.FullName, "StreamingAssets", "DB"))) return dir.FullName;
			throw new DirectoryNotFoundException("StreamingAssets/DB not found above the current folder");
		}

		public static void Run(string line)
		{
			var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			string cmd = parts[0].ToLowerInvariant();
			string arg = parts.Length > 1 ? parts[1] : null;
			string rest = parts.Length > 2 ? parts[2] : "";
			switch (cmd)
			{
				case "show": Show(); return;
				case "quit": case "exit": Application.Quit(); return;
				case "frames": EngineLoop.Frames(int.TryParse(arg, out int n) ? n : 1); return;
				case "key":
					var keys = (arg ?? "").Split('+').Select(k => Enum.TryParse(k, true, out KeyCode code) ? code : KeyCode.None).ToArray();
					if (keys.Length == 0 || keys.Contains(KeyCode.None)) { Console.WriteLine($"no key '{arg}'"); return; }
					foreach (var k in keys) Input.PressKey(k);
					EngineLoop.Frame();
					foreach (var k in keys) Input.ReleaseKey(k);
					break;
				case "click": case "rclick": case "type": case "set": case "drag":
					if (cmd == "click" || cmd == "rclick") (arg, rest) = ClickTarget(line.Substring(parts[0].Length).Trim());
					var go = Find(arg);
					if (go == null) { Console.WriteLine($"no object '{arg}'"); return; }
					if (cmd == "drag")
					{
						var to = Find(rest.Trim());
						if (to == null) { Console.WriteLine($"no object '{rest.Trim()}'"); return; }
						if (!Drag(go, to)) return;
					}
					else if (!Act(cmd, go, rest)) return;
					break;
				default:
					Console.WriteLine("commands: show | click <object> [x y] | rclick <object> [x y] | drag <object> <object> | type <object> <text> | set <object> <number or option> | key <KeyCode>[+<KeyCode>] | frames <n> | quit");
					return;
			}
			EngineLoop.Frames(FramesPerCommand);
		}

		/// <summary>What a click names: the whole rest of the line (names may hold spaces), or a world object and a point "x y"
		/// from its collider's centre.</summary>
		static (string name, string point) ClickTarget(string text)
		{
			var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (Find(text) != null || words.Length < 3 || !Number(words[^1], out _) || !Number(words[^2], out _)) return (text, "");
			return (string.Join(" ", words[..^2]), words[^2] + " " + words[^1]);
		}

		static bool Number(string text, out float value) => float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

		/// <summary>An active object by name or path end; "name#2" is the second of several with that name.</summary>
		static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			int hash = name.LastIndexOf('#');
			if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out int index)) return GameObject.Find(name);
			var path = name.Substring(0, hash).Trim('/').Split('/');
			return EngineLoop.SceneObjects().Where(g => g.activeInHierarchy && EndsWith(g.transform, path)).Skip(index - 1).FirstOrDefault();
		}

		static bool EndsWith(Transform t, string[] path)
		{
			for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
				if (t == null || t.name != path[i]) return false;
			return true;
		}

		static bool Act(string cmd, GameObject go, string text)
		{
			if (cmd == "type")
			{
				var field = go.GetComponent<InputField>();
				if (field == null) { Console.WriteLine($"'{go.name}' is not an input field"); return false; }
				field.TypeText(text);
				return true;
			}
			if (cmd == "set")
			{
				if (go.GetComponent<Dropdown>() is Dropdown dropdown)
				{
					// An option by its text (the part before the first space will do) or by its index.
					int index = dropdown.options.FindIndex(o => o.text == text || o.text.StartsWith(text + " "));
					if (index < 0 && !int.TryParse(text, out index)) { Console.WriteLine($"'{go.name}' has no option '{text}'"); return false; }
					dropdown.value = index;
					return true;
				}
				if (!Number(text, out float v)) { Console.WriteLine($"'{text}' is not a number"); return false; }
				if (go.GetComponent<Scrollbar>() is Scrollbar bar) bar.value = v;
				else if (go.GetComponent<Slider>() is Slider slider) slider.value = v;
				else { Console.WriteLine($"'{go.name}' has no value to set"); return false; }
				return true;
			}
			var button = cmd == "rclick" ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left;
			if (Handler<IPointerDownHandler>(go) == null && Handler<IPointerUpHandler>(go) == null && Handler<IPointerClickHandler>(go) == null)
				return ClickInWorld(go, button, text);
			// The canvas's raycaster finds the object only while it is on (the battle HUD turns its own off between turns).
			var raycaster = Above(go).Select(g => g.GetComponent<GraphicRaycaster>()).FirstOrDefault(r => r != null);
			if (raycaster != null && !raycaster.isActiveAndEnabled) { Console.WriteLine($"'{go.name}' can't be clicked now"); return false; }
			// As the engine's input module does: down, up and click, each to the nearest handler above the object.
			var e = Pointer(go, button);
			e.clickCount = 1;
			Send<IPointerDownHandler>(go, h => h.OnPointerDown(e));
			Send<IPointerUpHandler>(go, h => h.OnPointerUp(e));
			Send<IPointerClickHandler>(go, h => h.OnPointerClick(e));
			return true;
		}

		/// <summary>A press on a world object: the mouse over its collider (or "x y" from the collider's centre, in the object's
		/// units) through the camera that sees its layer, then the button.</summary>
		static bool ClickInWorld(GameObject go, PointerEventData.InputButton button, string at)
		{
			var collider = go.GetComponentsInChildren<Collider2D>().FirstOrDefault(c => c.enabled);
			if (collider == null) { Console.WriteLine($"'{go.name}' has nothing to click"); return false; }
			var camera = Camera.allCameras.Where(c => (c.cullingMask & (1 << collider.gameObject.layer)) != 0).OrderByDescending(c => c.depth).FirstOrDefault();
			if (camera == null) { Console.WriteLine($"no camera sees '{go.name}'"); return false; }
			var xy = at.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => Number(v, out float f) ? f : 0f).ToArray();
			var offset = xy.Length == 2 ? new Vector2(xy[0], xy[1]) : Vector2.zero;
			Input.mousePosition = camera.WorldToScreenPoint(collider.transform.TransformPoint(collider.offset + offset));
			var key = KeyCode.Mouse0 + (int)button;
			Input.PressKey(key);
			EngineLoop.Frame();
			Input.ReleaseKey(key);
			return true;
		}

		/// <summary>A drag with the left button, as the engine's input module sends it: down on the first object, begin and drag
		/// to the drag handler above it, up over the second object, then the end of the drag.</summary>
		static bool Drag(GameObject from, GameObject to)
		{
			var handler = Handler<IBeginDragHandler>(from);
			if (handler == null) { Console.WriteLine($"'{from.name}' can't be dragged"); return false; }
			var e = Pointer(from, PointerEventData.InputButton.Left);
			Input.PressKey(KeyCode.Mouse0);
			Send<IPointerDownHandler>(from, h => h.OnPointerDown(e));
			e.dragging = true;
			Send<IBeginDragHandler>(from, h => h.OnBeginDrag(e));
			Send<IDragHandler>(from, h => h.OnDrag(e));
			e.hovered = Above(to).ToList();
			Input.ReleaseKey(KeyCode.Mouse0);
			Send<IPointerUpHandler>(from, h => h.OnPointerUp(e));
			Send<IEndDragHandler>(from, h => h.OnEndDrag(e));
			return true;
		}

		static PointerEventData Pointer(GameObject go, PointerEventData.InputButton button) =>
			new PointerEventData(EventSystem.current) { button = button, hovered = Above(go).ToList() };

		static System.Collections.Generic.IEnumerable<GameObject> Above(GameObject go)
		{
			for (var t = go.transform; t != null; t = t.parent) yield return t.gameObject;
		}

		static T Handler<T>(GameObject go) where T : class =>
			Above(go).Select(g => g.GetComponents<Component>().OfType<T>().FirstOrDefault(h => !(h is Behaviour b) || b.isActiveAndEnabled)).FirstOrDefault(h => h != null);

		/// <summary>As the engine's event system does, an exception in a handler is logged and the frame goes on.</summary>
		static void Send<T>(GameObject go, Action<T> call) where T : class
		{
			var h = Handler<T>(go);
			if (h == null) return;
			try { call(h); }
			catch (Exception ex) { Debug.LogException(ex); }
		}

		/// <summary>The screen: each loaded scene's active objects with their texts, fields, toggles and buttons.</summary>
		static void Show()
		{
			for (int i = 0; i < SceneManager.sceneCount; i++) ShowScene(SceneManager.GetSceneAt(i));
			var kept = EngineLoop.SceneObjects().Where(g => g.transform.parent == null && g.scene.name == "DontDestroyOnLoad" && g.activeInHierarchy).ToList();
			if (kept.Count > 0) { Console.WriteLine("[kept across scenes]"); foreach (var g in kept) ShowObject(g, 1); }
		}

		static void ShowScene(Scene scene)
		{
			Console.WriteLine($"[scene {scene.name}]");
			foreach (var go in scene.GetRootGameObjects().Where(g => g.activeInHierarchy)) ShowObject(go, 1);
		}

		static void ShowObject(GameObject go, int depth)
		{
			var state = Describe(go);
			Console.WriteLine(new string(' ', depth * 2) + go.name + (state.Length > 0 ? "  " + state : ""));
			foreach (Transform child in go.transform)
				if (child.gameObject.activeInHierarchy) ShowObject(child.gameObject, depth + 1);
		}

		static string Describe(GameObject go)
		{
			var bits = new System.Collections.Generic.List<string>();
			if (go.GetComponent<Button>() is Button b) bits.Add(b.IsInteractable() ? "[button]" : "[button, disabled]");
			if (go.GetComponent<Toggle>() is Toggle t) bits.Add(t.isOn ? "[x]" : "[ ]");
			if (go.GetComponent<InputField>() is InputField f) bits.Add($"[input \"{f.text}\"]");
			if (go.GetComponent<Scrollbar>() is Scrollbar s) bits.Add($"[value {s.value:0.##}]");
			if (go.GetComponent<Slider>() is Slider sl) bits.Add($"[value {sl.value:0.##}]");
			if (go.GetComponent<Text>() is Text text && go.GetComponentInParent<InputField>() == null) bits.Add($"\"{text.text}\"");
			if (go.GetComponent<TextMesh>() is TextMesh mesh && mesh.text.Length > 0) bits.Add($"\"{mesh.text}\"");
			if (go.GetComponent<Image>() is Image image && image.enabled && image.sprite != null && image.sprite.name.Length > 0) bits.Add($"<{image.sprite.name}>");
			if (go.GetComponent<SpriteRenderer>() is SpriteRenderer sprite && sprite.enabled && sprite.sprite != null && sprite.sprite.name.Length > 0) bits.Add($"<{sprite.sprite.name}>");
			return string.Join(" ", bits);
		}

		/// <summary>What led to a scene that is not built here: the active profile's save.</summary>
		static string SaveState()
		{
			var g = GameData.Instance();
			var d = g.data;
			if (d == null) return "no save loaded";
			var units = d.allUnits == null ? "" : string.Join(", ", d.allUnits.Where(u => u != null && !string.IsNullOrEmpty(u.sid)).Select(u => u.sid));
			// A test battle (battle tester, anim tester, squad editor) is set up in the save's parties and arena.
			var test = d.fromGLOBAL ? "" : $", test battle [{string.Join(", ", d.partyUnitsPlayer)}] against [{string.Join(", ", d.partyUnitsEnemy)}] in {d.arena}";
			return $"save '{g.savePath}': difficulty {d.gameDifficulty}, mode {d.gameType}, units [{units}], items {d.allItems?.Count(i => i != null && !string.IsNullOrEmpty(i.sid)) ?? 0}{test}";
		}
	}
}
