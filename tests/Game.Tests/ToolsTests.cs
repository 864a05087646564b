using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EventEditor;
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Garvador.SaveData;
using static Player.Scenes;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// <summary>
	/// The developer tools: the cheat code and the F-keys it opens, the event, map, difficulty and squad
	/// editors and their saves, and the autosave browser. The editors write into StreamingAssets, so the tests
	/// that save work on a throwaway copy of the data.
	/// </summary>
	public class ToolsTests : EngineTest
	{
		static readonly KeyCode[] cheatKeys = { KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F7, KeyCode.F12 };
		static readonly KeyCode[] code = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow,
			KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A };
		string data;
		GLOBAL cheats;

		/// <summary>Points the game at a copy of the data, so no editor writes the repository's.</summary>
		void CopyData()
		{
			data = Path.Combine(Path.GetTempPath(), "game-tools-" + Environment.ProcessId);
			if (Directory.Exists(data)) Directory.Delete(data, true);
			var from = Path.Combine(RepoRoot, "StreamingAssets");
			foreach (var file in Directory.GetFiles(from, "*.json", SearchOption.AllDirectories))
			{
				var to = Path.Combine(data, Path.GetRelativePath(from, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to);
			}
			Application.streamingAssetsPath = data;
			Application.temporaryCachePath = data;
			Configs.ReloadConfigs();
			new Garvador.System.Res();
		}

		public override void Dispose()
		{
			try { base.Dispose(); }
			finally
			{
				CACheatCode.cheatActived = false;
				GameData.autoSaveOff = false;
				foreach (var key in cheatKeys) InputHandler.Instance.UnregisterEvent(key, null, true);
				if (cheats is object)
				{
					// GLOBAL's Start subscribed these for good: a later test's battle scene would bring the F-keys back.
					SceneManager.sceneLoaded -= (UnityAction<Scene, LoadSceneMode>)Delegate.CreateDelegate(typeof(UnityAction<Scene, LoadSceneMode>), cheats, "TestOnLoadScene");
					SceneManager.sceneUnloaded -= (UnityAction<Scene>)Delegate.CreateDelegate(typeof(UnityAction<Scene>), cheats, "TestOnUnloadScene");
				}
				Application.streamingAssetsPath = Path.Combine(RepoRoot, "StreamingAssets");
				Application.temporaryCachePath = null;
				Configs.ReloadConfigs();
				if (data != null) Directory.Delete(data, true);
			}
		}

		// ---------------- scene and prefab builders ----------------
		/// <summary>A prefab asset: built outside any scene, instantiated by the code.</summary>
		static T Prefab<T>(string path, Func<GameObject> build) where T : Component
		{
			Resources.RegisterPrefab(path, build);
			return Resources.Load<T>(path);
		}

		/// <summary>Gives every unset UI field of a scene component a child object named after the field, as the scene file does.</summary>
		static void Fill(Component owner)
		{
			foreach (var f in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (f.GetValue(owner) is Object o && o != null) continue;
				var t = f.FieldType;
				if (t == typeof(GameObject)) f.SetValue(owner, Node(f.Name, owner.transform));
				else if (t == typeof(Transform)) f.SetValue(owner, Node(f.Name, owner.transform).transform);
				else if (t.Namespace == "UnityEngine.UI" && typeof(Component).IsAssignableFrom(t))
				{
					var c = Node(f.Name, owner.transform).AddComponent(t);
					if (c is Button) Add<Text>("Text", c.transform);
					f.SetValue(owner, c);
				}
			}
		}

		static Button ButtonNamed(Transform list, string label) => list.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == label);
		static void Pick(Dropdown dropdown, string option) => dropdown.value = dropdown.options.FindIndex(o => o.text == option);

		// ---------------- cheat code and F-keys ----------------
		/// <summary>The boot scene as the Player builds it (GLOBAL among its objects), and the cheat code's listener beside it.</summary>
		static void Boot()
		{
			Player.Scenes.Register();
			SceneManager.LoadScene(Player.Scenes.First);
			EngineLoop.Frames(2);
			Node("CheatCode").AddComponent<CACheatCode>();
			EngineLoop.Frame();
		}

		[Fact]
		public void TheCheatCodeTurnsCheatsOnAndFKeysThenRequestTheAutosaveBrowserAndTheMapEditor()
		{
			Boot();
			foreach (var key in code) Tap(key);
			Assert.True(CACheatCode.cheatActived);
			cheats = GLOBAL.Instance;

			Tap(KeyCode.F10);
			Assert.Equal("autoSaveTester", SceneManager.requested.Last());
			Tap(KeyCode.F4);
			Assert.Equal("mapEditor", SceneManager.requested.Last());
		}

		[Fact]
		public void AWrongKeyStartsTheCodeOverAndFKeysStayDeadWithoutIt()
		{
			Boot();
			foreach (var key in code.Take(9).Append(KeyCode.UpArrow).Append(KeyCode.A)) Tap(key);
			Tap(KeyCode.F4);
			Tap(KeyCode.F10);
			Assert.False(CACheatCode.cheatActived);
			Assert.Equal(new[] { Player.Scenes.First }, SceneManager.requested);
		}

		// ---------------- event editor: the action grammar ----------------
		static Transform Labelled<T>(string name) where T : Component => Prefab<Transform>("tools/" + name, () =>
		{
			var go = Node(name);
			Add<Text>("Label", go.transform);
			Add<T>("Value", go.transform);
			return go;
		});

		/// <summary>An action or option row prefab: its type dropdown first, the button on the row itself.</summary>
		static W Row<W>(string path) where W : EventActionEditorWindow => Prefab<W>(path, () =>
		{
			var go = Node(path);
			go.AddComponent<Image>();
			var row = go.AddComponent<W>();
			row.button = go.AddComponent<Button>();
			row.actionSid = Add<Dropdown>("Type", go.transform);
			row.inputFieldPrefab = Labelled<InputField>("field");
			row.dropdownPrefab = Labelled<Dropdown>("dropdown");
			if (row is EventOptionEditorWindow option) option.conditionPrefab = Labelled<Dropdown>("condition");
			return go;
		});

		static EventActionEditorWindow ShowAction(Type type, string value)
		{
			Configs.Instance().LoadDifDependedConfigs(GameDifficulty.Normal);
			var row = Object.Instantiate(Row<EventActionEditorWindow>("tools/action"), Node("Actions").transform);
			row.Init((IEventAction)Activator.CreateInstance(type), "", value, (i, s) => { }, (i, t) => { });
			return row;
		}

		[Theory]
		[InlineData(typeof(BattleResultEvent), "battleResult", "1/0", "1/")]
		[InlineData(typeof(BuffEnemiesEvent), "buffEnemies", "global_minusHP.2", "global_minusHP.")]
		[InlineData(typeof(BuffIratusEvent), "buffIratus", "magicCostMore.1", "magicCostMore.")]
		[InlineData(typeof(BuffPartyEvent), "buffParty", "global_plusInit.3", "global_plusInit.")]
		[InlineData(typeof(BuffUnitOnPosEvent), "buffUnitOnPos", "global_minusHP.2.random", "global_minusHP.2.")]
		[InlineData(typeof(ChooseOneEvent), "chooseOne", "0.30/1.70", "0.30")]
		[InlineData(typeof(CloseEvent), "close", "", null)]
		[InlineData(typeof(DropIratusItemEvent), "dropIratusItem", "lancet", "")]
		[InlineData(typeof(DropMinion), "dropMinion", "zombie", "")]
		[InlineData(typeof(DropRndEvent), "dropRndParts", "2", "")]
		[InlineData(typeof(DropSpecPartsEvent), "dropSpecParts", "bones.2.1.3", "bones..1.3")]
		[InlineData(typeof(GainExpEvent), "gainExp", "1", "")]
		[InlineData(typeof(GainManaEvent), "gainMana", "20", "")]
		[InlineData(typeof(GainSoulsEvent), "gainSouls", "5", "")]
		[InlineData(typeof(GainTalEvent), "gainTal", "distillation", "noSuchTalent")]
		[InlineData(typeof(HaveIratusItemCondition), "haveIratusItem", "lancet", null)]
		[InlineData(typeof(HaveItemCondition), "haveItem", "bones", null)]
		[InlineData(typeof(HaveManaCondition), "haveMana", "10", "")]
		[InlineData(typeof(HaveUnitCondition), "haveMinion", "skeleton", null)]
		[InlineData(typeof(HaveUnitInAllSquadsCondition), "haveMinionsInAllSquads", "skeleton", "")]
		[InlineData(typeof(HitEvent), "hitMinion", "skeleton.30", "")]
		[InlineData(typeof(HitMinionParty), "hitMinionParty", "10", "")]
		[InlineData(typeof(HitMinionPos), "hitMinionPos", "2.30", "2.")]
		[InlineData(typeof(LooseIratusItem), "looseIratusItem", "hook.1", "hook.")]
		[InlineData(typeof(LooseItem), "looseItem", "bones.2", ".2")]
		[InlineData(typeof(NoCondition), "", "", null)]
		[InlineData(typeof(OnceCondition), "once", "", null)]
		[InlineData(typeof(OpenSubEvent), "openSub", "0", "")]
		[InlineData(typeof(StartBattleEvent), "startBattle", "l1_boss.Cave_", "noSuchBattle.Cave_")]
		public void EachActionWritesBackTheValueItReadAndValidateRefusesABadOne(Type type, string key, string value, string bad)
		{
			var row = ShowAction(type, value);
			Assert.Equal((key, value), (row.GetTrigger().Key, row.GetTrigger().Value));
			Assert.True(row.Validate());
			Assert.False(row.isDirty);
			Assert.Equal(bad == null, ShowAction(type, bad ?? "").Validate());
		}

		[Theory]
		[InlineData(typeof(HitEvent), "skeleton.30", 0, "zombie", "zombie.30")]
		[InlineData(typeof(HitMinionPos), "2.30", 0, "-1", "-1.30")]
		[InlineData(typeof(BuffPartyEvent), "global_plusInit.3", 0, "-10% HP", "global_minusHP.3")]
		[InlineData(typeof(BuffUnitOnPosEvent), "global_minusHP.2.random", 1, "3", "global_minusHP.2.3")]
		[InlineData(typeof(DropSpecPartsEvent), "bones.2.1.3", 2, "violet", "bones.2.1.4")]
		[InlineData(typeof(DropMinion), "zombie", 0, "darkKnight", "darkKnight")]
		[InlineData(typeof(StartBattleEvent), "l1_boss.Cave_", 0, "l1_elite", "l1_elite.Cave_")]
		public void APickInAnActionsDropdownStoresTheOptionShown(Type type, string value, int dropdown, string option, string expected)
		{
			var row = ShowAction(type, value);
			Pick(row.GetComponentsInChildren<Dropdown>().Skip(1 + dropdown).First(), option);
			Assert.Equal(expected, row.GetTrigger().Value);
		}

		// ---------------- event editor: the scene and its save ----------------
		static MapEventEditor EventEditorScene()
		{
			Node("EventSystem").AddComponent<EventSystem>();
			var root = Node("EventsEditor", null, false);
			var editor = root.AddComponent<MapEventEditor>();
			editor.actionPrefab = Row<EventActionEditorWindow>("tools/action");
			editor.optionPrefab = Row<EventOptionEditorWindow>("tools/option");
			editor.actionsDropdown = editor.actionPrefab.actionSid;
			editor.optionsDropdown = editor.optionPrefab.actionSid;
			editor.conditionsDropdown = editor.optionPrefab.conditionPrefab.GetComponentInChildren<Dropdown>(true);
			editor.button = Prefab<Button>("tools/eventButton", () =>
			{
				var button = Node("eventButton").AddComponent<Button>();
				Add<Text>("Text", button.transform);
				return button.gameObject;
			});
			Fill(editor);
			editor.statusDropdown.AddOptions(Enum.GetNames(typeof(MapEventConfig.MapEventStatus)).ToList());
			root.SetActive(true);
			EngineLoop.Frame();
			return editor;
		}

		[Fact]
		public void TheEventEditorSavesAnEventsActionsAndOptionsAndReadsThemBack()
		{
			CopyData();
			var editor = EventEditorScene();
			Click(ButtonNamed(editor.eventList, "ev_shrine"));
			Click(editor.newAction);
			editor.actionsList.GetChild(0).GetComponentInChildren<InputField>().TypeText("3");
			var accept = editor.optionsList.GetChild(0);
			Pick(accept.GetComponentsInChildren<Dropdown>()[1], "haveMana");
			accept.GetComponentsInChildren<InputField>().Last().TypeText("10");
			var leave = editor.optionsList.GetChild(1);
			Pick(leave.GetComponentsInChildren<Dropdown>()[0], "openSub");
			leave.GetComponentsInChildren<InputField>().Last().TypeText("0");
			Click(editor.saveButton);
			EngineLoop.Frame();

			var saved = Configs.MapEvent("ev_shrine");
			Assert.Equal(new[] { ("dropRndParts", "3") }, saved.action.Zip(saved.actionParam));
			Assert.Equal(new[] { ("openSub", "0", "haveMana", "10", "ev_shrine_accept"), ("openSub", "0", "", "", "ev_leave") },
				saved.options.Select(o => (o.action, o.actionParam, o.condition, o.conditionParam, o.text)));
			Assert.Equal((MapEventConfig.MapEventStatus.Good, "ev_shrine_pray"), (saved.status, saved.subEvents.Single()));
		}

		[Fact]
		public void AnInvalidActionStopsTheSaveAndLeavingUnsavedEditsAsksFirst()
		{
			CopyData();
			var editor = EventEditorScene();
			editor.assertionWindow.SetActive(false);
			string file = Path.Combine(data, "DB", "mapEvents.json"), events = File.ReadAllText(file);
			Click(ButtonNamed(editor.eventList, "ev_shrine"));
			Click(editor.newAction);
			Click(editor.saveButton);
			Assert.Equal(events, File.ReadAllText(file));

			editor.actionsList.GetChild(0).GetComponentInChildren<InputField>().TypeText("2");
			Click(ButtonNamed(editor.eventList, "ev_cache"));
			Assert.True(editor.assertionWindow.activeSelf);
			Click(editor.cancelButton);
			Assert.Equal(("ev_cache", events), (editor.name.text, File.ReadAllText(file)));
		}

		// ---------------- map editor ----------------
		static (CAMapEditor, CAUiMapEditorSelectFile) MapEditorScene()
		{
			foreach (var skin in new[] { "Prison", "Cave" })
				Resources.RegisterPrefab("map2d/elements/" + skin + "/room", () =>
				{
					var room = Node("room");
					room.AddComponent<SpriteRenderer>().sprite = new Sprite();
					room.AddComponent<CAMapElement>().glow = Add<SpriteRenderer>("glow", room.transform);
					return room;
				});
			Resources.RegisterPrefab("map2d/editorElement", () => new GameObject("editorElement", typeof(RectTransform), typeof(Image), typeof(LayoutElement), typeof(CAEditorElement)));
			Resources.RegisterPrefab("dev/mapEditor/btnFile", () =>
			{
				var file = Node("btnFile").AddComponent<CAUiMapEditorSelectFileButton>();
				file.text = Add<Text>("Text", file.transform);
				return file.gameObject;
			});
			Node("EventSystem").AddComponent<EventSystem>();
			var root = Node("MapEditor", null, false);
			var editor = root.AddComponent<CAMapEditor>();
			editor.mainCamera = Node("Camera").AddComponent<Camera>();
			editor.nodeViewer = Add<CANodeViewer>("Grid", root.transform);
			editor.nodeViewer.meshFilter = editor.nodeViewer.gameObject.AddComponent<MeshFilter>();
			editor.editorFon = Add<CAEditorFon>("Fon", root.transform);
			editor.editorFon.meshFilter = editor.editorFon.gameObject.AddComponent<MeshFilter>();
			Fill(editor);
			var select = Add<CAUiMapEditorSelectFile>("SelectFile", root.transform);
			Fill(select);
			Add<Button>("Ok", select.transform).onClick.AddListener(select.OnOk);
			root.SetActive(true);
			EngineLoop.Frame();
			return (editor, select);
		}

		/// <summary>A click on a file button of the dialog (the newest one: the list is rebuilt at each opening).</summary>
		static void PickFile(CAUiMapEditorSelectFile select, string file) =>
			select.goButtonsContent.GetComponentsInChildren<CAUiMapEditorSelectFileButton>().Last(b => b.text.text == file).OnBtn();

		[Fact]
		public void TheMapEditorLoadsAMapAddsARoomAndSavesItUnderANewName()
		{
			CopyData();
			var (editor, select) = MapEditorScene();
			editor.Load();
			PickFile(select, "map01.json");
			Input.mousePosition = editor.mainCamera.WorldToScreenPoint(new Vector3(3, 0));
			Tap(KeyCode.Mouse0);
			editor.Save();
			select.ifFileName.TypeText("copy");
			Click(select.transform.Find("Ok").GetComponent<Button>());

			var original = JsonUtility.FromJson<MapData>(File.ReadAllText(Path.Combine(data, "DB", "maps", "map01.json")));
			var copy = JsonUtility.FromJson<MapData>(File.ReadAllText(Path.Combine(data, "DB", "maps", "copy.json")));
			Assert.Equal(original.elements.Select(e => (e.id, e.sid, e.x, e.y, e.trigger)).Append((6, "room", 66, 5, "")),
				copy.elements.Select(e => (e.id, e.sid, e.x, e.y, e.trigger)));
			Assert.Equal((original.sizeX, original.sizeY, original.roomsType), (copy.sizeX, copy.sizeY, copy.roomsType));
		}

		[Fact]
		public void CtrlSAsksForANameForAnUnnamedMapAndSavesANamedOneInPlace()
		{
			CopyData();
			var (editor, select) = MapEditorScene();
			string file = Path.Combine(data, "DB", "maps", "map01.json"), map = File.ReadAllText(file);
			Input.PressKey(KeyCode.LeftControl);
			Tap(KeyCode.S);
			Assert.True(select.gameObject.activeSelf);
			select.Close();

			editor.Load();
			PickFile(select, "map01.json");
			Assert.Equal(map, File.ReadAllText(file));
			Tap(KeyCode.S);
			Assert.False(select.gameObject.activeSelf);
			Assert.Equal(JsonUtility.ToJson(JsonUtility.FromJson<MapData>(map)), File.ReadAllText(file));
		}

		// ---------------- difficulty editor ----------------
		static DifficultyEditor DifficultyEditorScene()
		{
			Player.Scenes.Register();
			new Garvador.System.Res();
			var root = Node("DifficultyEditor", null, false);
			for (int i = 0; i < 4; i++) Node("Panel" + i, root.transform);
			Node("Floors", root.transform.GetChild(2));
			Node("Rarities", root.transform.GetChild(2));
			var editor = root.AddComponent<DifficultyEditor>();
			Fill(editor);
			editor.sliders = root.GetComponentsInChildren<Slider>(true);
			editor.texts = editor.sliders.Select(slider => Add<Text>("Value", slider.transform)).ToArray();
			foreach (var slider in editor.sliders) slider.maxValue = 100;
			editor.diff.onValueChanged.AddListener(on => { if (on) editor.SetDifficulty((int)GameDifficulty.Normal); });
			editor.floors.onValueChanged.AddListener(on => { if (on) editor.SetFloorNumber(0); });
			root.SetActive(true);
			EngineLoop.Frame();
			return editor;
		}

		static DropConfig SavedDrop(GameDifficulty difficulty)
		{
			Configs.Instance().LoadDifDependedConfigs(difficulty, true);
			return Configs.Instance().dropConfig;
		}

		[Fact]
		public void TheDifficultyEditorSavesTheMovedSlidersToThatDifficultysDropTable()
		{
			CopyData();
			var editor = DifficultyEditorScene();
			Assert.Equal(10, editor.dropChance.value);
			editor.dropChance.value = 20;
			editor.dropChanceVampire.value = 40;
			editor.hpRessurection.value = 75;
			editor.SaveConfig();

			var drop = SavedDrop(GameDifficulty.Normal);
			Assert.Equal((20, 40, 0.75f), (drop.chanceByLevel[0].chanceDrop, drop.vampireChance, drop.hpRessurection));
			Assert.Equal(0, SavedDrop(GameDifficulty.Easy).vampireChance);
		}

		[Fact]
		public void RarityChancesKeepTheirTotalThroughCommonAndARiseCommonCannotPayIsRefused()
		{
			CopyData();
			var editor = DifficultyEditorScene();
			editor.rare.value = 11;
			editor.legendary.value = 90;
			Assert.Equal((2f, 70f), (editor.legendary.value, editor.common.value));
			editor.SaveConfig();
			Assert.Equal(new[] { 70, 17, 11, 2 }, SavedDrop(GameDifficulty.Normal).chanceByLevel[0].chanceQuality);
		}

		[Fact]
		public void SwitchingDifficultyWithUnsavedEditsAsksAndYesSavesTheFirstOne()
		{
			CopyData();
			var editor = DifficultyEditorScene();
			editor.dropChanceVampire.value = 40;
			editor.SetDifficulty((int)GameDifficulty.Hard);
			Assert.Equal(40, editor.dropChanceVampire.value);
			Click(editor.transform.Find("modalDialog(Clone)/Yes").GetComponent<Button>());

			Assert.Equal((0f, 8f), (editor.dropChanceVampire.value, editor.dropChance.value));
			Assert.Equal(40, SavedDrop(GameDifficulty.Normal).vampireChance);
		}

		// ---------------- squad editor ----------------
		static SquadEditor SquadEditorScene()
		{
			var root = Node("SquadEditor", null, false);
			var editor = root.AddComponent<SquadEditor>();
			editor.squadList = Node("Squads", root.transform).transform;
			editor.buttonPrefab = Add<Button>("Squad", editor.squadList);
			Add<Text>("Text", editor.buttonPrefab.transform);
			editor.placePrefab = Prefab<Transform>("tools/place", () => Node("place"));
			editor.lablePrefab = Prefab<Text>("tools/label", () => new GameObject("label", typeof(RectTransform), typeof(Text)));
			editor.dropdowns = Enumerable.Range(0, 4).Select(i => Add<Dropdown>("Unit" + i, root.transform)).ToArray();
			Fill(editor);
			editor.assetionWindow.SetActive(false);
			root.SetActive(true);
			EngineLoop.Frame();
			return editor;
		}

		static void PickUnit(Dropdown dropdown, string sid) => dropdown.value = dropdown.options.FindIndex(o => o.text.Split(' ')[0] == sid);
		static string SquadFile => Path.Combine(Application.streamingAssetsPath, "DB", "difficulties", "Tutorial", "mapBattles.json");

		[Fact]
		public void TheSquadEditorSavesANewSquadToTheDifficultysBattlesAndListsIt()
		{
			CopyData();
			var editor = SquadEditorScene();
			editor.squadSid.TypeText("l1_test");
			editor.squadLevel.TypeText("1");
			editor.difficulty.TypeText("2");
			PickUnit(editor.dropdowns[0], "miner");
			PickUnit(editor.dropdowns[2], "foreman");
			editor.isNormalType.isOn = editor.isNormalIcon.isOn = false;
			editor.isEliteType.isOn = editor.isEliteIcon.isOn = true;
			Click(editor.saveButton);
			Assert.NotNull(ButtonNamed(editor.squadList, "l1_test"));

			Configs.Instance().LoadDifDependedConfigs(GameDifficulty.Tutorial, true);
			var squad = Configs.Battle("l1_test");
			Assert.Equal(new[] { "miner", "foreman" }, squad.enemies);
			Assert.Equal((BattleConfig.BattleType.Elite, BattleConfig.BattleType.Elite, 1, 2), (squad.type, squad.icon, squad.level, squad.difficulty));
			Assert.Equal(4, Configs.ListBattles().Count);
		}

		[Fact]
		public void ASquadWithoutUnitsIsNotSavedAndSwitchingWithUnsavedEditsAsksFirst()
		{
			CopyData();
			var editor = SquadEditorScene();
			var battles = File.ReadAllText(SquadFile);
			Click(ButtonNamed(editor.squadList, "tutorial_battle_1"));
			Assert.Equal(new[] { "miner", "conscript", "", "" }, editor.dropdowns.Select(d => d.options[d.value].text.Split(' ')[0]));
			foreach (var dropdown in editor.dropdowns) dropdown.value = 0;
			Click(editor.saveButton);
			Assert.Equal(battles, File.ReadAllText(SquadFile));

			Click(ButtonNamed(editor.squadList, "tutorial_battle_3"));
			Assert.True(editor.assetionWindow.activeSelf);
			Click(editor.cancelButton);
			Assert.Equal(("tutorial_battle_3", "conscript", battles), (editor.squadSid.text, editor.dropdowns[0].options[editor.dropdowns[0].value].text.Split(' ')[0], File.ReadAllText(SquadFile)));
		}

		// ---------------- autosave browser ----------------
		static CAAutoSaveMenu AutoSaveScene()
		{
			var root = Node("AutoSaves", null, false);
			var menu = root.AddComponent<CAAutoSaveMenu>();
			menu.btnPrototype = Prefab<Transform>("tools/autosave", () =>
			{
				var button = Node("autosave").AddComponent<CAAutoSaveBtn>();
				button.text = Add<Text>("Text", button.transform);
				return button.gameObject;
			}).gameObject;
			Fill(menu);
			root.SetActive(true);
			EngineLoop.Frame();
			return menu;
		}

		[Fact]
		public void TheAutosaveBrowserListsTheProfilesSavesNewestFirstAndLoadsThePickedOne()
		{
			Node("GLOBAL").AddComponent<GLOBAL>();
			var profiles = ProfilesData.Instance();
			var folder = profiles.SaveProfile("Anna");
			profiles.Load();
			profiles.SetActiveProfile("Anna");
			GLOBAL.Instance.NewPlayer(folder, GameDifficulty.Normal, GameType.NONE);
			var autosaves = Path.Combine(folder, "Autosave");
			Directory.SetLastWriteTime(Directory.GetDirectories(autosaves).Single(), DateTime.Now.AddMinutes(-1));
			GameData.Instance().data.talantsPoint = 9;
			GameData.Instance().Save("TalantOpen");

			var buttons = AutoSaveScene().content.GetComponentsInChildren<CAAutoSaveBtn>();
			Assert.Equal(new[] { "TalantOpen", "NewSave" }, buttons.Select(b => b.text.text.Split('-').Last()));
			buttons[1].OnBtn();
			EngineLoop.Frame();
			Assert.Equal((3, "main"), (GameData.Instance().data.talantsPoint, SceneManager.requested.Last()));

			GameData.Instance().Save("EndBattle");
			Assert.Equal(2, Directory.GetDirectories(autosaves).Length);
			Assert.False(Directory.Exists(Path.Combine(buttons[1].file, "Autosave")));
		}
	}
}
