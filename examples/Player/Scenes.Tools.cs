using System;
using System.Collections.Generic;
using System.Linq;
using EventEditor;
using Garvador;
using Garvador.AnimTester;
using Garvador.BattleTester;
using Garvador.Map;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
	/// <summary>
	/// The developer tools that the cheat code's F-keys load (GLOBAL.RegisterEvents, CACheatCode): "mapEditor" (F4),
	/// "eventsEditor" (F12), "difficultyEditor" (F7), "squadEditor" (F3), "battleTester" (F5), "animTester" (F2) and
	/// "autoSaveTester" (F10), and the prefabs their code instantiates. Objects are named after the fields that link
	/// them; prefab buttons carry persistent links, so each instance calls its own component.
	/// </summary>
	public static partial class Scenes
	{
		/// <summary>The tools link no project component as a plain part: Part makes children for their engine-type fields only.</summary>
		static readonly Dictionary<Type, Type[]> noParts = new Dictionary<Type, Type[]>();

		static partial void RegisterTools()
		{
			Scene("mapEditor", BuildMapEditor);
			Scene("eventsEditor", BuildEventsEditor);
			Scene("difficultyEditor", BuildDifficultyEditor);
			Scene("squadEditor", BuildSquadEditor);
			Scene("battleTester", BuildBattleTester);
			Scene("animTester", BuildAnimTester);
			Scene("autoSaveTester", BuildAutoSaves);

			Resources.RegisterPrefab("map2d/editorElement", () => Node("editorElement", null, typeof(Image), typeof(LayoutElement), typeof(CAEditorElement)));
			Resources.RegisterPrefab("dev/mapEditor/btnFile", () => Row<CAUiMapEditorSelectFileButton>("btnFile", "text", b => b.OnBtn));
			Resources.RegisterPrefab("dev/eventEditor/field", () => Labelled<InputField>("Field"));
			Resources.RegisterPrefab("dev/eventEditor/choice", () => Labelled<Dropdown>("Choice"));
			Resources.RegisterPrefab("dev/eventEditor/condition", () => Labelled<Dropdown>("Condition"));
			Resources.RegisterPrefab("dev/eventEditor/action", () => BuildEventRow<EventActionEditorWindow>("Action"));
			Resources.RegisterPrefab("dev/eventEditor/option", () => BuildEventRow<EventOptionEditorWindow>("Option"));
			Resources.RegisterPrefab("dev/eventEditor/eventButton", () => MakeButton("eventButton", null, "").gameObject);
			Resources.RegisterPrefab("dev/squadEditor/place", () => Node("place", null));
			Resources.RegisterPrefab("dev/squadEditor/label", () => Label("label", null).gameObject);
			Resources.RegisterPrefab("dev/battleTester/btnArenaSelect", () => Row<CAUIArenaButton>("btnArenaSelect", "text", b => b.OnBtn));
			Resources.RegisterPrefab("dev/battleTester/elUnitInParty", () => Row<CAUIUnitInParty>("elUnitInParty", "textName", null, ("Delete", u => u.OnBtnDel)));
			Resources.RegisterPrefab("dev/battleTester/elUnitInList", () => Row<CAUIUnitInList>("elUnitInList", "textName", null, ("ToPlayer", u => u.OnBtnToPlayer), ("ToEnemy", u => u.OnBtnToEnemy)));
			Resources.RegisterPrefab("dev/battleTester/animButton", () => Row<CAUiAnimTesterButton>("animButton", "text", b => b.OnButton));
		}

		// ---------------- building blocks of the tool scenes ----------------
		/// <summary>A prefab row: the component, its label (a Text child linked to <paramref name="label"/>), a button on the row
		/// linked to <paramref name="click"/> and, for each named button, a child button linked to its handler.</summary>
		static GameObject Row<T>(string name, string label, Func<T, UnityEngine.Events.UnityAction> click, params (string name, Func<T, UnityEngine.Events.UnityAction> handler)[] buttons) where T : Component
		{
			var go = Node(name, null, typeof(Image));
			var row = go.AddComponent<T>();
			Wire(row, (label, Label("Text", go.transform)));
			if (click != null) go.AddComponent<Button>().onClick.AddPersistentListener(click(row));
			foreach (var (child, handler) in buttons) MakeButton(child, go.transform, child).onClick.AddPersistentListener(handler(row));
			return go;
		}

		/// <summary>A labelled control prefab, as the event editor's rows hold them: the label first, then the control.</summary>
		static GameObject Labelled<T>(string name) where T : Selectable
		{
			var go = Node(name, null);
			Label("Label", go.transform);
			var control = Node("Value", go.transform).AddComponent<T>();
			if (control is Dropdown dropdown) dropdown.captionText = Label("Caption", control.transform);
			return go;
		}

		static Dropdown MakeDropdown(string name, Transform parent, IEnumerable<string> options = null)
		{
			var dropdown = Node(name, parent).AddComponent<Dropdown>();
			dropdown.captionText = Label("Caption", dropdown.transform);
			if (options != null) dropdown.AddOptions(options.ToList());
			return dropdown;
		}

		/// <summary>The scene's event system and a screen-space canvas on the UI layer.</summary>
		static Transform ToolCanvas(string name)
		{
			Node("EventSystem", null).AddComponent<EventSystem>();
			var canvas = Canvas(name);
			canvas.gameObject.layer = UiLayer;
			return canvas;
		}

		/// <summary>Links the named fields of <paramref name="owner"/> to new buttons under <paramref name="parent"/>, labelled with
		/// the field's name; the component adds their listeners itself.</summary>
		static void Buttons(Component owner, Transform parent, params string[] fields)
		{
			foreach (var field in fields) Wire(owner, (field, MakeButton(field, parent, field)));
		}

		/// <summary>The window that asks before unsaved edits are dropped: hidden, with its two buttons linked.</summary>
		static void Question(Component owner, Transform parent, string window)
		{
			var go = Node(window, parent, false);
			Label("Question", go.transform, "Save the changes first?");
			Wire(owner, (window, go));
			Buttons(owner, go.transform, "okButton", "cancelButton");
		}

		// ---------------- mapEditor (F4): rooms on a grid, saved to DB/maps ----------------
		static void BuildMapEditor()
		{
			var ui = ToolCanvas("MapEditorCanvas");
			// The map camera sees the grid, the background and the rooms with their click boxes; the canvas draws over it.
			var camera = Node("MapCamera", null).AddComponent<Camera>();
			camera.tag = "MainCamera";
			camera.cullingMask = ~(1 << UiLayer);
			camera.transform.position = new Vector3(0, 0, -10);
			var root = Node("MapEditor", null, false);
			var editor = root.AddComponent<CAMapEditor>();
			editor.mainCamera = camera;
			// The grid takes the clicks that place rooms (the editor reads the mouse): a box over the largest map, 128 by 128.
			var grid = Node("Grid", root.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider2D));
			grid.GetComponent<BoxCollider2D>().size = new Vector2(128, 128);
			editor.nodeViewer = grid.AddComponent<CANodeViewer>();
			editor.nodeViewer.meshFilter = grid.GetComponent<MeshFilter>();
			editor.nodeViewer.meshRenderer = grid.GetComponent<MeshRenderer>();
			var fon = Node("Fon", root.transform, typeof(MeshFilter), typeof(MeshRenderer));
			editor.editorFon = fon.AddComponent<CAEditorFon>();
			editor.editorFon.meshFilter = fon.GetComponent<MeshFilter>();
			editor.editorFon.meshRenderer = fon.GetComponent<MeshRenderer>();

			var tools = Node("Tools", ui).transform;
			editor.goEditorElementsContent = Node("Elements", tools);
			MakeButton("AddMode", tools, "Add (Q)", editor.SetModeAdd);
			MakeButton("RemoveMode", tools, "Remove (Space)", editor.SetModeRemove);
			MakeButton("MoveMode", tools, "Move (middle button)", editor.SetModeMove);
			MakeButton("PropertiesMode", tools, "Properties (E)", editor.SetModeElementProp);
			MakeButton("ShowGrid", tools, "Grid", editor.GridChange);
			MakeButton("Save", tools, "Save", editor.Save);
			MakeButton("Load", tools, "Load", editor.Load);
			editor.mapNameText = Label("MapName", tools);
			var properties = editor.goPanelElementProp = Node("ElementProperties", ui);
			editor.elName = Label("ElementName", properties.transform);
			editor.ifElTrigger = Node("Trigger", properties.transform).AddComponent<InputField>();
			editor.ifElTrigger.onEndEdit.AddListener(editor.OnElementTriggerChanged);
			editor.ifElTriggerValue = Node("TriggerValue", properties.transform).AddComponent<InputField>();
			editor.ifElTriggerValue.onEndEdit.AddListener(editor.OnElementTriggerValueChanged);
			Part(root, typeof(CAMapEditor), noParts);	// the generation fields, which the editor does not read
			// The file dialog: shown at start so that its Start registers it, then it hides itself.
			var dialog = Node("SelectFile", ui).AddComponent<CAUiMapEditorSelectFile>();
			dialog.goButtonsContent = Node("Files", dialog.transform);
			dialog.ifFileName = Node("FileName", dialog.transform).AddComponent<InputField>();
			MakeButton("Ok", dialog.transform, "Ok", dialog.OnOk);
			Localised(MakeButton("Close", dialog.transform, "Close", dialog.Close));
			root.SetActive(true);
		}

		// ---------------- eventsEditor (F12): map events, their actions and options, saved to DB/mapEvents.json ----------------
		/// <summary>An action or option row: the button on the row, the type dropdown its first child, the field prefabs it fills in.</summary>
		static GameObject BuildEventRow<T>(string name) where T : EventActionEditorWindow
		{
			var go = Node(name, null, typeof(Image));
			var row = go.AddComponent<T>();
			row.button = go.AddComponent<Button>();
			row.actionSid = MakeDropdown("Type", go.transform);
			row.inputFieldPrefab = Resources.Load<Transform>("dev/eventEditor/field");
			row.dropdownPrefab = Resources.Load<Transform>("dev/eventEditor/choice");
			if (row is EventOptionEditorWindow option) option.conditionPrefab = Resources.Load<Transform>("dev/eventEditor/condition");
			return go;
		}

		static void BuildEventsEditor()
		{
			var root = Node("EventsEditor", ToolCanvas("EventsEditorCanvas"), false);
			var editor = root.AddComponent<MapEventEditor>();
			var r = root.transform;
			editor.actionPrefab = Resources.Load<EventActionEditorWindow>("dev/eventEditor/action");
			editor.optionPrefab = Resources.Load<EventOptionEditorWindow>("dev/eventEditor/option");
			// The type lists are the prefabs' own dropdowns: the editor fills them, and every row made from a prefab has their options.
			editor.actionsDropdown = editor.actionPrefab.actionSid;
			editor.optionsDropdown = editor.optionPrefab.actionSid;
			editor.conditionsDropdown = editor.optionPrefab.conditionPrefab.GetComponentInChildren<Dropdown>(true);
			editor.inputFieldPrefab = editor.actionPrefab.inputFieldPrefab;
			editor.dropdownPrefab = editor.actionPrefab.dropdownPrefab;
			editor.button = Resources.Load<Button>("dev/eventEditor/eventButton");
			editor.statusDropdown = MakeDropdown("statusDropdown", r, Enum.GetNames(typeof(MapEventConfig.MapEventStatus)));
			editor.forceChangeIsMainToggle = MakeToggle("forceChangeIsMainToggle", r);
			Buttons(editor, r, "newEvent", "showAllEventsButton", "chooseOrRemoveButton", "newSubevent", "backButton", "newAction", "removeAction", "newOption", "removeOption", "saveButton");
			Question(editor, r, "assertionWindow");
			Part(root, typeof(MapEventEditor), noParts);	// the event's fields and the lists
			root.SetActive(true);
		}

		// ---------------- difficultyEditor (F7): a difficulty's drop table, saved to DB/difficulties/<difficulty>/drop.json ----------------
		static readonly SaveData.GameDifficulty[] toolDifficulties = { SaveData.GameDifficulty.Tutorial, SaveData.GameDifficulty.Easy, SaveData.GameDifficulty.Normal, SaveData.GameDifficulty.Hard };
		static readonly string[] floorSliders = { "dropChance", "itemDropChance", "common", "uncommon", "rare", "legendary", "dropChanceSpec", "minRareSpec", "maxRareSpec" };
		static readonly string[] difficultySliders = { "dropChanceVampire", "banTrash", "banOp", "greenMax", "blueMax", "manaRessurection", "hpRessurection", "magicFindInc", "philacterryRessurection", "bossInc" };
		/// <summary>The dungeon's floors (levels.json), one drop table each.</summary>
		const int Floors = 2;

		static void BuildDifficultyEditor()
		{
			var root = Node("DifficultyEditor", ToolCanvas("DifficultyEditorCanvas"), false);
			var editor = root.AddComponent<DifficultyEditor>();
			var r = root.transform;
			// Start rebuilds the layout of child 2's second child and of child 3: the floor's sliders and the difficulty's.
			var difficulties = Node("Difficulties", r, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
			MakeButton("Save", Node("Buttons", r).transform, "Save", editor.SaveConfig);
			var floor = Node("Floor", r).transform;
			var floors = Node("Floors", floor, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
			var sliders = new List<Slider>();
			var texts = new List<Text>();
			void MakeSliders(Transform parent, string[] names)
			{
				foreach (var name in names)
				{
					var slider = Node(name, parent).AddComponent<Slider>();
					slider.maxValue = 100;
					texts.Add(Label("Value", slider.transform));
					sliders.Add(slider);
					Wire(editor, (name, slider));
				}
			}
			MakeSliders(Node("FloorDrop", floor).transform, floorSliders);
			MakeSliders(Node("DifficultyDrop", r).transform, difficultySliders);
			editor.sliders = sliders.ToArray();
			editor.texts = texts.ToArray();
			foreach (var difficulty in toolDifficulties)
			{
				var toggle = MakeToggle(difficulty.ToString(), difficulties.transform, difficulties);
				toggle.onValueChanged.AddListener(on => { if (on) editor.SetDifficulty((int)difficulty); });
				if (difficulty == SaveData.GameDifficulty.Normal) editor.diff = toggle;
			}
			for (int i = 0; i < Floors; i++)
			{
				int number = i;
				var toggle = MakeToggle("Floor" + (i + 1), floors.transform, floors);
				toggle.onValueChanged.AddListener(on => { if (on) editor.SetFloorNumber(number); });
				if (i == 0) editor.floors = toggle;
			}
			root.SetActive(true);
		}

		// ---------------- squadEditor (F3): enemy squads of a difficulty, saved to DB/difficulties/<difficulty>/mapBattles.json ----------------
		static void BuildSquadEditor()
		{
			var root = Node("SquadEditor", ToolCanvas("SquadEditorCanvas"), false);
			var editor = root.AddComponent<SquadEditor>();
			var r = root.transform;
			var difficulties = Node("Difficulties", r).transform;
			foreach (var difficulty in toolDifficulties)
				Localised(MakeButton(difficulty.ToString(), difficulties, difficulty.ToString(), () => editor.SetDifficulty((int)difficulty)));
			editor.squadList = Node("Squads", r).transform;
			editor.buttonPrefab = MakeButton("Squad", editor.squadList, "");	// the template, kept in the list
			editor.placePrefab = Resources.Load<Transform>("dev/squadEditor/place");
			editor.lablePrefab = Resources.Load<Text>("dev/squadEditor/label");
			editor.dropdowns = Enumerable.Range(0, 4).Select(i => MakeDropdown("Unit" + i, r)).ToArray();
			foreach (var toggle in new[] { "isBossType", "isEliteType", "isEventType", "isNormalType", "isBossIcon", "isEliteIcon", "isNormalIcon" })
				Wire(editor, (toggle, MakeToggle(toggle, r)));
			Buttons(editor, r, "saveButton", "removeButton", "toBattleButton", "newButton", "exitButton");
			Question(editor, r, "assetionWindow");
			Part(root, typeof(SquadEditor), noParts);	// the squad's sid, level and difficulty
			root.SetActive(true);
		}

		// ---------------- battleTester (F5): two parties and an arena for a test battle ----------------
		static void BuildBattleTester()
		{
			var root = Node("BattleTester", ToolCanvas("BattleTesterCanvas"), false);
			var tester = root.AddComponent<CAUIBattleTester>();
			var r = root.transform;
			tester.goListUnits = Node("Units", r);
			tester.goListPlayerUnits = Node("PlayerParty", r);
			tester.goListEnemyUnits = Node("EnemyParty", r);
			tester.goListArenas = Node("Arenas", r);
			tester.textArenaName = Label("Arena", r);
			tester.toggleCheatNoMiss = MakeToggle("NoMiss", r);
			tester.toggleCheatShowDebugInfo = MakeToggle("ShowDebugInfo", r);
			tester.toggleCheatMoreCrit = MakeToggle("MoreCrit", r);
			tester.textCheatDmgMultipler = Node("DamageMultiplier", r).AddComponent<InputField>();
			Localised(MakeButton("Play", r, "Play", tester.OnButtonPlay));
			root.SetActive(true);
		}

		// ---------------- animTester (F2): a unit's animations, in a battle of four of it on each side ----------------
		static void BuildAnimTester()
		{
			var root = Node("AnimTester", ToolCanvas("AnimTesterCanvas"), false);
			root.AddComponent<CAUiAnimTester>().uTransformContent = Node("Units", root.transform).transform;
			root.SetActive(true);
		}

		// ---------------- autoSaveTester (F10): the active profile's autosaves, newest first ----------------
		static void BuildAutoSaves()
		{
			var root = Node("AutoSaves", ToolCanvas("AutoSavesCanvas"), false);
			var menu = root.AddComponent<CAAutoSaveMenu>();
			var r = root.transform;
			menu.content = Node("Saves", r).transform;
			menu.toggleDontSaveNow = MakeToggle("DontSaveNow", r);
			// The button template, hidden: each save's copy shows itself.
			menu.btnPrototype = Row<CAAutoSaveBtn>("AutoSave", "text", b => b.OnBtn);
			menu.btnPrototype.transform.SetParent(r, false);
			menu.btnPrototype.SetActive(false);
			Localised(MakeButton("Exit", r, "Exit", menu.OnBtnExit));
			root.SetActive(true);
		}
	}
}
