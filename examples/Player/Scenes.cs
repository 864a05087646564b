using System;
using Garvador;
using Iratus.GameMenu;
using Iratus.MainMenu;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
	/// <summary>
	/// The scenes and prefabs the Player builds, with the project's real components on them and the
	/// links a scene file would hold. This file: "Disclaimer" (the first scene: the objects kept across
	/// scenes and the disclaimer panel), "LoadingMenu" (the main menu) and "options" (settings, loaded
	/// additively); the other files of this class build the game's other scenes. A scene with no builder
	/// loads empty.
	/// </summary>
	public static partial class Scenes
	{
		public const string First = "Disclaimer";
		static readonly System.Collections.Generic.HashSet<string> built = new System.Collections.Generic.HashSet<string>();
		public static bool Builds(string scene) => built.Contains(scene);

		public static void Register()
		{
			Scene(First, BuildDisclaimer);
			Scene("LoadingMenu", BuildMainMenu);
			Scene("options", BuildOptions);
			Resources.RegisterPrefab("system/sound", BuildSoundSources);
			Resources.RegisterPrefab("ui/modalDialog", BuildModalDialog);
			RegisterRoom();
			RegisterBattle();
			RegisterTools();
		}

		static partial void RegisterRoom();
		static partial void RegisterBattle();
		static partial void RegisterTools();

		static void Scene(string name, Action build)
		{
			built.Add(name);
			SceneManager.RegisterScene(name, build);
		}

		static AudioMixer Mixer => Resources.Load<AudioMixer>("system/MainMixer");

		// ---------------- building blocks (the tests use them too) ----------------
		static readonly System.Reflection.Assembly project = typeof(GLOBAL).Assembly;

		/// <summary>A new object with a RectTransform, under <paramref name="parent"/> if one is given, holding the given components.</summary>
		public static GameObject Node(string name, Transform parent = null, params Type[] types) => Node(name, parent, true, types);

		public static GameObject Node(string name, Transform parent, bool active, params Type[] types)
		{
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent, false);
			go.SetActive(active);
			foreach (var t in types) go.AddComponent(t);
			return go;
		}

		public static T Add<T>(string name, Transform parent) where T : Component => Node(name, parent).AddComponent<T>();

		/// <summary>Puts the object and everything under it on the layer.</summary>
		static GameObject WithLayer(GameObject go, int layer)
		{
			go.layer = layer;
			foreach (Transform child in go.transform) WithLayer(child.gameObject, layer);
			return go;
		}

		/// <summary>Adds the component, sets the given links, then links each empty serialized field of an engine type or part type
		/// (array elements too, four for a missing array) to a child made for it, as a scene file holds them. <paramref name="parts"/>
		/// holds the project types that are parts and, for any type, what the child made for it also holds.</summary>
		public static Component Part(GameObject go, Type type, System.Collections.Generic.IReadOnlyDictionary<Type, Type[]> parts, params (string field, object value)[] links)
		{
			var c = go.GetComponent(type) ?? go.AddComponent(type);
			Wire(c, links);
			foreach (var f in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				if (!f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField))) continue;
				var t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
				if (!(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && (parts.ContainsKey(t) || t.Assembly != project))) continue;
				if (!f.FieldType.IsArray)
				{
					if (!(f.GetValue(c) as UnityEngine.Object)) f.SetValue(c, MakePart(go, f.Name, t, parts));
					continue;
				}
				var array = (Array)f.GetValue(c) ?? Array.CreateInstance(t, 4);
				for (int i = 0; i < array.Length; i++)
					if (!(array.GetValue(i) as UnityEngine.Object)) array.SetValue(MakePart(go, f.Name + i, t, parts), i);
				f.SetValue(c, array);
			}
			return c;
		}

		static object MakePart(GameObject parent, string name, Type t, System.Collections.Generic.IReadOnlyDictionary<Type, Type[]> parts)
		{
			var child = Node(name, parent.transform, parts.TryGetValue(t, out var with) ? with : Type.EmptyTypes);
			if (t == typeof(GameObject)) return child;
			if (typeof(Transform).IsAssignableFrom(t)) return child.transform;
			return Part(child, t, parts);
		}

		static Text Label(string name, Transform parent, string text = "")
		{
			var t = Node(name, parent).AddComponent<Text>();
			t.text = text;
			return t;
		}

		static Button MakeButton(string name, Transform parent, string label, UnityAction onClick = null)
		{
			var go = Node(name, parent);
			go.AddComponent<Image>();
			var button = go.AddComponent<Button>();
			Label("Text", go.transform, label);
			if (onClick != null) button.onClick.AddListener(onClick);
			return button;
		}

		/// <summary>The label under <paramref name="c"/> holds a token's sid: CALocaleGetter puts in the chosen language's text, as a scene's labels get it.</summary>
		static T Localised<T>(T c) where T : Component
		{
			c.GetComponentInChildren<Text>(true).gameObject.AddComponent<CALocaleGetter>();
			return c;
		}

		static Toggle MakeToggle(string name, Transform parent, ToggleGroup group = null)
		{
			var toggle = Node(name, parent).AddComponent<Toggle>();
			toggle.isOn = false;
			if (group != null) toggle.group = group;
			return toggle;
		}

		static Transform Canvas(string name)
		{
			var go = Node(name, null);
			go.AddComponent<Canvas>();
			go.AddComponent<CanvasScaler>();
			go.AddComponent<GraphicRaycaster>();
			return go.transform;
		}

		// ---------------- Disclaimer: boot objects and the disclaimer panel ----------------
		static void BuildDisclaimer()
		{
			Node("GLOBAL", null, typeof(GLOBAL), typeof(CACheatCode));
			Node("AssetBundleLoader", null).AddComponent<AssetBundleLoader>();
			var music = Node("MusicPlayer", null);
			var source = music.AddComponent<AudioSource>();
			source.outputAudioMixerGroup = Mixer.FindMatchingGroups("Music")[0];
			source.loop = true;
			music.AddComponent<CAMusicPlayer>();
			Node("EventSystem", null).AddComponent<EventSystem>();

			var canvas = Canvas("Canvas");
			var panelObject = Node("Disclaimer", canvas);
			var panel = panelObject.AddComponent<CAUiDisclaimerPanel>();
			Label("Notice", panelObject.transform, "Disclaimer");
			panel.button = MakeButton("Play", panelObject.transform, "", panel.OnBtnPlay);
			panel.text = panel.button.GetComponentInChildren<Text>(true);
			panel.Init();
		}

		/// <summary>The sound sources, one per mixer group that SoundManager routes to.</summary>
		static GameObject BuildSoundSources()
		{
			var go = new GameObject("sound");
			foreach (var group in new[] { "uiVolume", "voiceVolume", "battleSounds", "getDamageSounds" })
				go.AddComponent<AudioSource>().outputAudioMixerGroup = Mixer.FindMatchingGroups(group)[0];
			return go;
		}

		static GameObject BuildModalDialog()
		{
			var go = Node("modalDialog", null);
			var dialog = go.AddComponent<ScUiModalDialog>();
			var text = Label("Text", go.transform);
			var yes = MakeButton("Yes", go.transform, "");
			var no = MakeButton("No", go.transform, "");
			Wire(dialog, ("text", text), ("yes", yes), ("no", no), ("yesText", yes.GetComponentInChildren<Text>(true)), ("noText", no.GetComponentInChildren<Text>(true)));
			return go;
		}

		/// <summary>Sets a component's serialized fields, private ones too, as a scene or prefab file does.</summary>
		public static void Wire(object component, params (string field, object value)[] links)
		{
			foreach (var (field, value) in links)
				component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
					.SetValue(component, value);
		}

		// ---------------- LoadingMenu: the main menu ----------------
		const int Slots = 5;
		static readonly (string name, SaveData.GameDifficulty difficulty)[] difficulties =
		{
			("Tutorial", SaveData.GameDifficulty.Tutorial),
			("Normal", SaveData.GameDifficulty.Normal),
			("Hard", SaveData.GameDifficulty.Hard),
		};

		static void BuildMainMenu()
		{
			Node("EventSystem", null).AddComponent<EventSystem>();
			var canvas = Canvas("Canvas");
			var menuObject = Node("MainMenu", canvas);
			var menu = menuObject.AddComponent<MainMenuController>();
			var m = menuObject.transform;

			menu.continueButton = Localised(MakeButton("Continue", m, "Continue"));
			menu.newGameButton = Localised(MakeButton("NewGame", m, "New Game"));
			menu.chooseProfileButton = MakeButton("ChooseProfile", m, "Choose profile");
			Localised(MakeButton("Settings", m, "Settings", menu.OpenSettings));
			Localised(MakeButton("Exit", m, "Exit", menu.Exit));
			menu.activeProfileText = Label("ActiveProfile", m);

			menu.blocker = Node("Blocker", canvas, false);

			var slots = Node("NewGameDialog", canvas, false);
			menu.newGameDialog = slots;
			menu.profilesOnNewGame = new Text[Slots];
			menu.profileButtons = new Button[Slots];
			menu.deleteButtons = new Button[Slots];
			for (int i = 0; i < Slots; i++)
			{
				int slot = i;
				menu.profileButtons[i] = MakeButton("Slot" + i, slots.transform, "");
				menu.profilesOnNewGame[i] = menu.profileButtons[i].GetComponentInChildren<Text>(true);
				menu.deleteButtons[i] = MakeButton("Delete" + i, slots.transform, "Delete", () => menu.DeleteSave(slot));
			}
			Localised(MakeButton("Close", slots.transform, "Close", () => menu.CloseWindow(slots)));

			var screen = Node("DifficultyScreen", canvas, false);
			menu.difficultyScreen = screen;
			menu.difficultyButtons = new Button[difficulties.Length];
			menu.checkedDifficulty = new GameObject[difficulties.Length];
			for (int i = 0; i < difficulties.Length; i++)
			{
				int value = (int)difficulties[i].difficulty;
				var holder = Node(difficulties[i].name, screen.transform);
				var button = Localised(MakeButton("Choose", holder.transform, difficulties[i].name, () => menu.CheckForNextScreen(value)));
				button.gameObject.AddComponent<MouseOverScript>().toShow = Node("Highlight", holder.transform).AddComponent<Image>();
				button.gameObject.AddComponent<CAUiPopupShowing>();
				menu.difficultyButtons[i] = button;
				menu.checkedDifficulty[i] = Label("Finished", holder.transform, "finished").gameObject;
			}
			var modes = Node("Modes", screen.transform);
			menu.modeToggles = modes.AddComponent<ToggleGroup>();
			menu.modeToggles.allowSwitchOff = true;
			foreach (var mode in new[] { SaveData.GameType.NoManaMode, SaveData.GameType.NoDropMode })
				MakeToggle(mode.ToString(), modes.transform, menu.modeToggles);
			MakeButton("Back", screen.transform, "Back", () => { screen.SetActive(false); menu.blocker.SetActive(false); });

			// Shown when the scene starts, so MainMenuController.Start finds its input field; then hidden.
			var naming = Node("NewNameDialog", canvas);
			naming.AddComponent<HideOnStart>();
			menu.newNameDialog = naming;
			var field = Node("Name", naming.transform).AddComponent<InputField>();
			MakeButton("Ok", naming.transform, "Ok", () => menu.OnChooseName(field));
		}

		// ---------------- options: settings, over the current scene ----------------
		static void BuildOptions()
		{
			var canvas = Canvas("OptionsCanvas");
			var panel = Node("Options", canvas);
			var settings = panel.AddComponent<SettingsManager>();
			var p = panel.transform;
			Scrollbar Volume(string name) => Node(name, p).AddComponent<Scrollbar>();
			settings.masterVolumeSlider = Volume("MasterVolume");
			settings.masterMuteToggle = MakeToggle("MasterMute", p);
			settings.bgMusicVolumeSlider = Volume("MusicVolume");
			settings.bgMusicMuteToggle = MakeToggle("MusicMute", p);
			settings.effectsMusicVolumeSlider = Volume("EffectsVolume");
			settings.effectsMusicMuteToggle = MakeToggle("EffectsMute", p);
			settings.ruButton = MakeButton("Russian", p, "Русский");
			settings.ruButtonText = settings.ruButton.GetComponentInChildren<Text>(true);
			settings.enButton = MakeButton("English", p, "English");
			settings.enButtonText = settings.enButton.GetComponentInChildren<Text>(true);
			settings.initialSquad = MakeToggle("StartingParty", p);
			settings.subtitles = MakeToggle("Subtitles", p);
			settings.subtitles.onValueChanged.AddListener(settings.SetSubtitles);
			settings.testSettings = Node("TestSettings", p, false);
			Localised(MakeButton("Close", p, "Close", settings.CloseOptions));
		}
	}

	/// <summary>Part of the main menu scene: hides its object once the scene's Start calls have run.</summary>
	public class HideOnStart : MonoBehaviour
	{
		void Start() => gameObject.SetActive(false);
	}
}
