/*
 * Exercises the developer tools behind the boot scene's key code: typing it turns on cheats,
 * F-keys then load the tool scenes, and the tests drive each tool's UI and check the JSON it
 * writes into StreamingAssets. Each test builds a per-process copy of StreamingAssets and points
 * Application and Configs at it. Dispose restores the cheat flags, key bindings, scene-event
 * handlers and paths, then deletes the copy. A tool is reached in one of two ways: BootWithCheats
 * types the code so the F-keys work, while Open loads the tool's scene straight after the boot
 * scene.
 */
using System;
using System.IO;
using System.Linq;
using EventEditor;
using Garvador;
using Garvador.AnimTester;
using Garvador.BattleTester;
using Garvador.Map;
using Iratus.GameMenu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Garvador.SaveData;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// <summary>
	/// The developer tools in the Player's scenes: the cheat code and the F-keys it opens, the event, map, difficulty and
	/// squad editors and their saves, the battle and animation testers and the autosave browser. The editors write into
	/// StreamingAssets, so every test works on a throwaway copy of the data.
	/// </summary>
	public class ToolsTests : EngineTest
	{
		/// <summary>
		/// The keys whose input handlers Dispose unregisters after each test.
		/// </summary>
		static readonly KeyCode[] cheatKeys = { KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F7, KeyCode.F12 };
		/// <summary>
		/// The ten-key sequence typed by BootWithCheats. The wrong-key test types its first nine
		/// and then strays.
		/// </summary>
		static readonly KeyCode[] code = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow,
			KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A };
		/// <summary>
		/// Named by process id like EngineTest's profile folder. A leftover copy is deleted before
		/// the new one is made.
		/// </summary>
		readonly string data = Path.Combine(Path.GetTempPath(), "game-tools-" + Environment.ProcessId);
		/// <summary>
		/// Set only after the code is typed. Dispose uses it to unsubscribe that GLOBAL's scene
		/// handlers.
		/// </summary>
		GLOBAL cheats;

		/// <summary>Points the game at a copy of the data, so no editor writes the repository's, and registers the Player's scenes.</summary>
		public ToolsTests()
		{
			if (Directory.Exists(data)) Directory.Delete(data, true);
			var from = Path.Combine(RepoRoot, "StreamingAssets");
			foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				// Keeps each file's path relative to StreamingAssets, so the copy has the same
				// folder layout.
				var to = Path.Combine(data, Path.GetRelativePath(from, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to);
			}
			Application.streamingAssetsPath = data;
			// The cache path points into the copy too, so nothing is written outside it.
			Application.temporaryCachePath = data;
			// Reloads the configs so they are read from the copy rather than the repository.
			Configs.ReloadConfigs();
			new Garvador.System.Res();
			Player.Scenes.Register();
		}

		public override void Dispose()
		{
			// The finally block makes sure the restore still runs when the base Dispose throws for
			// errors raised in the engine loop.
			try { base.Dispose(); }
			finally
			{
				CACheatCode.cheatActived = false;
				GameData.autoSaveOff = false;
				// Removes whatever was registered for each cheat key, so the next test boots with
				// none bound.
				foreach (var key in cheatKeys) InputHandler.Instance.UnregisterEvent(key, null, true);
				if (cheats is object)
				{
					// GLOBAL's Start subscribed these for good: a later test's battle scene would bring the F-keys back.
					SceneManager.sceneLoaded -= (UnityAction<Scene, LoadSceneMode>)Delegate.CreateDelegate(typeof(UnityAction<Scene, LoadSceneMode>), cheats, "TestOnLoadScene");
					SceneManager.sceneUnloaded -= (UnityAction<Scene>)Delegate.CreateDelegate(typeof(UnityAction<Scene>), cheats, "TestOnUnloadScene");
				}
				// Restores the repository's data paths and configs before deleting the copy they
				// pointed at.
				Application.streamingAssetsPath = Path.Combine(RepoRoot, "StreamingAssets");
				Application.temporaryCachePath = null;
				Configs.ReloadConfigs();
				Directory.Delete(data, true);
			}
		}

		/// <summary>The boot scene (GLOBAL with the cheat code's listener), then the code typed.</summary>
		void BootWithCheats()
		{
			SceneManager.LoadScene(Player.Scenes.First);
			// Two frames let GLOBAL start and attach the listener for the code.
			EngineLoop.Frames(2);
			// Tap takes two frames for each key, a press and then a release.
			foreach (var key in code) Tap(key);
			cheats = GLOBAL.Instance;
		}

		/// <summary>The boot scene, then a tool's scene as its F-key loads it; gives the tool's component.</summary>
		static T Open<T>(string scene) where T : Component
		{
			SceneManager.LoadScene(Player.Scenes.First);
			EngineLoop.Frames(2);
			SceneManager.LoadScene(scene);
			EngineLoop.Frames(2);
			// Returns the first component of that type found once the tool's scene has run two
			// frames.
			return Object.FindObjectOfType<T>();
		}

		/// <summary>
		/// Matches a button by its label. First throws when none matches, which fails the test.
		/// </summary>
		static Button ButtonNamed(Transform list, string label) => list.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == label);
		static Button Named(string name) => GameObject.Find(name).GetComponent<Button>();
		static void Click(Toggle toggle) => toggle.OnPointerClick(new PointerEventData(EventSystem.current));
		/// <summary>
		/// Picks by visible text, and a text that is missing gives index -1.
		/// </summary>
		static void Pick(Dropdown dropdown, string option) => dropdown.value = dropdown.options.FindIndex(o => o.text == option);

		// ---------------- cheat code, F-keys and the autosave browser ----------------
		[Fact]
		public void TheCodeTurnsCheatsOnAndF10ListsTheProfilesAutosavesNewestFirstAndLoadsThePickedOne()
		{
			SceneManager.LoadScene(Player.Scenes.First);
			EngineLoop.Frames(2);
			var profiles = ProfilesData.Instance();
			var folder = profiles.SaveProfile("Anna");
			profiles.Load();
			profiles.SetActiveProfile("Anna");
			// Starting a new player writes one autosave, which is labelled NewSave.
			GLOBAL.Instance.NewPlayer(folder, GameDifficulty.Normal, GameType.NONE);
			var autosaves = Path.Combine(folder, "Autosave");
			// The existing autosave folder is backdated by a minute, so the next save is strictly
			// newer and sorts first.
			Directory.SetLastWriteTime(Directory.GetDirectories(autosaves).Single(), DateTime.Now.AddMinutes(-1));
			GameData.Instance().data.talantsPoint = 9;
			// Saves a second autosave labelled TalantOpen, with 9 talent points.
			GameData.Instance().Save("TalantOpen");
			BootWithCheats();
			Assert.True(CACheatCode.cheatActived);

			Tap(KeyCode.F10);
			var buttons = Object.FindObjectOfType<CAAutoSaveMenu>().content.GetComponentsInChildren<CAAutoSaveBtn>();
			// Each label is the text after its last dash, and the newest comes first.
			Assert.Equal(new[] { "TalantOpen", "NewSave" }, buttons.Select(b => b.text.text.Split('-').Last()));
			// Loading the older NewSave brings back its 3 points and requests the room scene.
			Click(buttons[1].GetComponent<Button>());
			EngineLoop.Frame();
			Assert.Equal((3, "main"), (GameData.Instance().data.talantsPoint, SceneManager.requested.Last()));

			GameData.Instance().Save("EndBattle");
			// After one more save the folder still holds two autosave directories.
			Assert.Equal(2, Directory.GetDirectories(autosaves).Length);
			Assert.False(Directory.Exists(Path.Combine(buttons[1].file, "Autosave")));
		}

		[Fact]
		public void AWrongKeyStartsTheCodeOverAndFKeysStayDeadWithoutIt()
		{
			SceneManager.LoadScene(Player.Scenes.First);
			EngineLoop.Frames(2);
			// A wrong tenth key, UpArrow, resets the sequence, so the A after it completes
			// nothing.
			foreach (var key in code.Take(9).Append(KeyCode.UpArrow).Append(KeyCode.A)) Tap(key);
			Tap(KeyCode.F4);
			Tap(KeyCode.F10);
			Assert.False(CACheatCode.cheatActived);
			// Only the boot scene was ever requested, so neither F-key loaded a tool.
			Assert.Equal(new[] { Player.Scenes.First }, SceneManager.requested);
		}

		[Theory]
		[InlineData(KeyCode.F2, "animTester", typeof(CAUiAnimTester))]
		[InlineData(KeyCode.F3, "squadEditor", typeof(SquadEditor))]
		[InlineData(KeyCode.F4, "mapEditor", typeof(CAMapEditor))]
		[InlineData(KeyCode.F5, "battleTester", typeof(CAUIBattleTester))]
		[InlineData(KeyCode.F7, "difficultyEditor", typeof(DifficultyEditor))]
		[InlineData(KeyCode.F12, "eventsEditor", typeof(MapEventEditor))]
		public void AfterTheCodeEachFKeyOpensItsTool(KeyCode key, string scene, Type tool)
		{
			BootWithCheats();
			Tap(key);
			Assert.Equal(scene, SceneManager.requested.Last());
			// The tool's component is present in the scene its key loaded.
			Assert.NotNull(Object.FindObjectOfType(tool));
		}

		[Fact]
		public void WithCheatsOnF1ShowsTheRoomsEncyclopediaAndTheDebugPanelAddsAPart()
		{
			BootWithCheats();
			Main.Save();
			Main.Open();
			Tap(KeyCode.F1);
			// F1 opens the encyclopedia, whose first entry is Creation.
			Assert.Equal("Creation", Main.Text("encElement(Clone)/Text"));
			Main.Do("click Debug");
			Assert.Equal("armor", Main.Text("DebugPanel/PartButtons/Part0/Text"));
			// Counts the armor first, so the assertion below measures the one part added.
			int armor = GameMenuUIController.me.inventory.currentItems.Count(i => i.sid == "armor");
			Main.Do("click Part0");
			Assert.Equal(armor + 1, GameMenuUIController.me.inventory.currentItems.Count(i => i.sid == "armor"));
			Main.Do("click GetVampire");
			// The vampire appears in one of the 16 roster cells.
			Assert.Contains("avatar_vampire", Enumerable.Range(1, 16).Select(i => Main.Sprite("Ally" + i)));
		}

		[Theory]
		[InlineData("Event", "event")]
		[InlineData("Fountain", "fountain")]
		public void TheDebugPanelPutsARoomOfTheChosenKindNextToTheParty(string kind, string trigger)
		{
			BootWithCheats();
			Main.Save();
			Main.Open();
			Main.Do("click OpenMap");
			Main.Do("click mapEventButton(Clone)#1");	// the floor's intro
			Main.Do("click CloseMap");
			Main.Do("click Debug");
			Main.Do("set RoomKind " + kind);
			Main.Do("click PutEvent");
			// The room that was placed is the last active element on the map.
			Assert.Equal(trigger, CAMapGame.me.activeElements.Last().nodeData.trigger);
		}

		// ---------------- event editor: the action grammar ----------------
		static EventActionEditorWindow ShowAction(Type type, string value)
		{
			// Loads the Normal configs, which the row reads for its options and checks.
			Configs.Instance().LoadDifDependedConfigs(GameDifficulty.Normal);
			var row = Object.Instantiate(Resources.Load<EventActionEditorWindow>("dev/eventEditor/action"), Player.Scenes.Node("Actions").transform);
			// Both callbacks do nothing. Init gets a fresh action of the type, an empty key and
			// the value.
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
		[InlineData(typeof(DropIratusItemEvent), "dropIratusItem", "lancet", null)]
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
			// A value read in is written back unchanged and is valid, and the row is not marked
			// dirty.
			Assert.True(row.Validate());
			Assert.False(row.isDirty);
			// Where bad is null the action takes no bad value, so an empty value is expected to
			// validate. For example, dropSpecParts with its second field left empty, as
			// "bones..1.3", must fail.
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
			// The row's first dropdown is skipped, so index 0 is the action's own first dropdown.
			// For example, index 1 of buffUnitOnPos sets the position to 3 and gives
			// global_minusHP.2.3.
			Pick(row.GetComponentsInChildren<Dropdown>().Skip(1 + dropdown).First(), option);
			Assert.Equal(expected, row.GetTrigger().Value);
		}

		// ---------------- event editor: the scene and its save ----------------
		[Fact]
		public void TheEventEditorSavesAnEventsActionsAndOptionsAndReadsThemBack()
		{
			var editor = Open<MapEventEditor>("eventsEditor");
			Click(ButtonNamed(editor.eventList, "ev_shrine"));
			Click(editor.newAction);
			// A new action saves as dropRndParts, and its field takes 3.
			editor.actionsList.GetChild(0).GetComponentInChildren<InputField>().TypeText("3");
			var accept = editor.optionsList.GetChild(0);
			// The first option's second dropdown sets the condition to haveMana.
			Pick(accept.GetComponentsInChildren<Dropdown>()[1], "haveMana");
			accept.GetComponentsInChildren<InputField>().Last().TypeText("10");
			var leave = editor.optionsList.GetChild(1);
			// The second option's first dropdown sets its action to openSub.
			Pick(leave.GetComponentsInChildren<Dropdown>()[0], "openSub");
			leave.GetComponentsInChildren<InputField>().Last().TypeText("0");
			Click(editor.saveButton);
			// One frame lets the save reach the file before Configs reads it back.
			EngineLoop.Frame();

			var saved = Configs.MapEvent("ev_shrine");
			Assert.Equal(new[] { ("dropRndParts", "3") }, saved.action.Zip(saved.actionParam));
			Assert.Equal(new[] { ("openSub", "0", "haveMana", "10", "ev_shrine_accept"), ("openSub", "0", "", "", "ev_leave") },
				saved.options.Select(o => (o.action, o.actionParam, o.condition, o.conditionParam, o.text)));
			// The status and sub-events that were not edited are saved unchanged.
			Assert.Equal((MapEventConfig.MapEventStatus.Good, "ev_shrine_pray"), (saved.status, saved.subEvents.Single()));
		}

		[Fact]
		public void ARenamedEventIsSavedUnderItsNewSidOnly()
		{
			var editor = Open<MapEventEditor>("eventsEditor");
			Click(ButtonNamed(editor.eventList, "ev_shrine"));
			editor.name.TypeText("ev_temple");
			Click(editor.saveButton);

			var sids = Configs.ListEvents().Select(e => e.sid).ToList();
			// The old sid is gone, the new one exists, and other events are untouched.
			Assert.Equal((false, true, true), (sids.Contains("ev_shrine"), sids.Contains("ev_temple"), sids.Contains("ev_cache")));
		}

		[Fact]
		public void AnInvalidActionStopsTheSaveAndLeavingUnsavedEditsAsksFirst()
		{
			var editor = Open<MapEventEditor>("eventsEditor");
			// A snapshot of the events file, used to prove that refused saves write nothing.
			string file = Path.Combine(data, "DB", "mapEvents.json"), events = File.ReadAllText(file);
			Click(ButtonNamed(editor.eventList, "ev_shrine"));
			Click(editor.newAction);
			Click(editor.saveButton);
			// An empty new action is invalid, so the file is unchanged.
			Assert.Equal(events, File.ReadAllText(file));
			editor.actionsList.GetChild(0).GetComponentInChildren<InputField>().TypeText("");
			Click(ButtonNamed(editor.eventList, "ev_cache"));
			// Confirming the switch tries a save, which fails, so the editor stays on ev_shrine
			// with the dialog closed.
			Click(editor.okButton);	// the save is refused, so the edits stay open
			Assert.Equal(("ev_shrine", false), (editor.name.text, editor.assertionWindow.activeSelf));

			editor.actionsList.GetChild(0).GetComponentInChildren<InputField>().TypeText("2");
			Click(ButtonNamed(editor.eventList, "ev_cache"));
			// Valid unsaved edits make switching ask first.
			Assert.True(editor.assertionWindow.activeSelf);
			Click(editor.cancelButton);
			// Cancel switches without saving, so the file still matches the snapshot.
			Assert.Equal(("ev_cache", events), (editor.name.text, File.ReadAllText(file)));
		}

		// ---------------- map editor ----------------
		static (string sid, int x, int y, string trigger)[] Rooms(string map) =>
			JsonUtility.FromJson<MapData>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "DB", "maps", map))).elements.Select(e => (e.sid, e.x, e.y, e.trigger)).ToArray();

		[Fact]
		public void TheMapEditorPlacesMovesAndRemovesRoomsWhereTheMapCameraClicksAndSavesUnderANewName()
		{
			var editor = Open<CAMapEditor>("mapEditor");
			var select = CAUiMapEditorSelectFile.me;
			Click(Named("Load"));
			Click(ButtonNamed(select.goButtonsContent.transform, "map01.json"));
			Player.Program.Run("click Grid 3 1");	// a new room at (66, 6)
			Player.Program.Run("key Mouse2");
			Player.Program.Run("click room(Clone)#2");	// picks up (61, 5)
			Player.Program.Run("click Grid 5 2");	// and drops it at (68, 7)
			Player.Program.Run("key Space");
			Player.Program.Run("click room(Clone)#3");	// removes (63, 5)
			Click(Named("Save"));
			select.ifFileName.TypeText("copy");
			Click(Named("Ok"));

			var rooms = Rooms("map01.json");
			// The expected list is the original with rooms[1] and rooms[3] left out, then the new
			// room at (66, 6), then the moved room at (68, 7). A moved room goes to the end of the
			// list, after the new one.
			Assert.Equal(rooms.Take(1).Append(rooms[2]).Concat(rooms.Skip(4)).Append(("room", 66, 6, "")).Append(("room", 68, 7, "")), Rooms("copy.json"));
			Assert.Equal("copy", editor.mapNameText.text);
		}

		[Fact]
		public void CtrlSAsksForANameForAnUnnamedMapAndSavesANamedOneInPlace()
		{
			var editor = Open<CAMapEditor>("mapEditor");
			var select = CAUiMapEditorSelectFile.me;
			string file = Path.Combine(data, "DB", "maps", "map01.json"), map = File.ReadAllText(file);
			// Control is never released, so both taps of S below are Ctrl+S.
			Input.PressKey(KeyCode.LeftControl);
			Tap(KeyCode.S);
			// An unnamed map opens the file dialog instead of saving.
			Assert.True(select.gameObject.activeSelf);
			Click(Named("Close"));

			editor.Load();
			Click(ButtonNamed(select.goButtonsContent.transform, "map01.json"));
			// Loading a map leaves its file as it was.
			Assert.Equal(map, File.ReadAllText(file));
			Tap(KeyCode.S);
			Assert.False(select.gameObject.activeSelf);
			// Saving in place rewrites the map in JsonUtility's format even with no edits.
			Assert.Equal(JsonUtility.ToJson(JsonUtility.FromJson<MapData>(map)), File.ReadAllText(file));
		}

		// ---------------- difficulty editor ----------------
		static DropConfig SavedDrop(GameDifficulty difficulty)
		{
			// The tests use this to read back what the editor saved for a difficulty.
			Configs.Instance().LoadDifDependedConfigs(difficulty, true);
			return Configs.Instance().dropConfig;
		}

		[Fact]
		public void TheDifficultyEditorSavesTheMovedSlidersToThatDifficultysDropTableAndEscapeAsksForTheMenu()
		{
			var editor = Open<DifficultyEditor>("difficultyEditor");
			// The Normal drop chance starts at 10.
			Assert.Equal(10, editor.dropChance.value);
			editor.dropChance.value = 20;
			editor.dropChanceVampire.value = 40;
			editor.hpRessurection.value = 75;
			Click(Named("Save"));

			var drop = SavedDrop(GameDifficulty.Normal);
			// The slider value 75 is stored as 0.75 of health.
			Assert.Equal((20, 40, 0.75f), (drop.chanceByLevel[0].chanceDrop, drop.vampireChance, drop.hpRessurection));
			// The Easy table is unaffected by the save.
			Assert.Equal(0, SavedDrop(GameDifficulty.Easy).vampireChance);
			Tap(KeyCode.Escape);
			Assert.Equal("EscMenu", SceneManager.requested.Last());
		}

		[Fact]
		public void RarityChancesKeepTheirTotalThroughCommonAndARiseCommonCannotPayIsRefused()
		{
			var editor = Open<DifficultyEditor>("difficultyEditor");
			// Raising rare to 11 is paid for out of common.
			editor.rare.value = 11;
			editor.legendary.value = 90;
			// A legendary of 90 would cost more than common holds, so the move is refused, and
			// legendary stays at 2 and common at 70.
			Assert.Equal((2f, 70f), (editor.legendary.value, editor.common.value));
			editor.SaveConfig();
			// The saved chances are common, then two middle rarities, then legendary, and they add
			// up to 100.
			Assert.Equal(new[] { 70, 17, 11, 2 }, SavedDrop(GameDifficulty.Normal).chanceByLevel[0].chanceQuality);
		}

		[Fact]
		public void SwitchingDifficultyWithUnsavedEditsAsksAndYesSavesTheFirstOne()
		{
			var editor = Open<DifficultyEditor>("difficultyEditor");
			editor.dropChanceVampire.value = 40;
			Click(GameObject.Find("Hard").GetComponent<Toggle>());
			// While the dialog waits, the edited value stays on screen.
			Assert.Equal(40, editor.dropChanceVampire.value);
			Click(editor.transform.Find("modalDialog(Clone)/Yes").GetComponent<Button>());

			// Yes saves Normal and then loads Hard, which has 0 and 8.
			Assert.Equal((0f, 8f), (editor.dropChanceVampire.value, editor.dropChance.value));
			Assert.Equal(40, SavedDrop(GameDifficulty.Normal).vampireChance);
		}

		// ---------------- squad editor ----------------
		static void PickUnit(Dropdown dropdown, string sid) => dropdown.value = dropdown.options.FindIndex(o => o.text.Split(' ')[0] == sid);
		static string SquadFile => Path.Combine(Application.streamingAssetsPath, "DB", "difficulties", "Tutorial", "mapBattles.json");

		[Fact]
		public void TheSquadEditorSavesANewSquadToTheDifficultysBattlesListsItAndStartsABattleWithIt()
		{
			var editor = Open<SquadEditor>("squadEditor");
			editor.squadSid.TypeText("l1_test");
			editor.squadLevel.TypeText("1");
			// Sets the squad's difficulty field to 2.
			editor.difficulty.TypeText("2");
			PickUnit(editor.dropdowns[0], "miner");
			PickUnit(editor.dropdowns[2], "foreman");
			Click(editor.isNormalType);
			Click(editor.isEliteType);
			Click(editor.isNormalIcon);
			// Each pair ends with Elite clicked last, for both the type and the icon.
			Click(editor.isEliteIcon);
			Click(editor.saveButton);
			Click(ButtonNamed(editor.squadList, "l1_test"));

			Configs.Instance().LoadDifDependedConfigs(GameDifficulty.Tutorial, true);
			var squad = Configs.Battle("l1_test");
			// The empty dropdown between the two units is left out of the enemies.
			Assert.Equal(new[] { "miner", "foreman" }, squad.enemies);
			Assert.Equal((BattleConfig.BattleType.Elite, BattleConfig.BattleType.Elite, 1, 2), (squad.type, squad.icon, squad.level, squad.difficulty));
			// The new squad joins the Tutorial battles, which makes four.
			Assert.Equal(4, Configs.ListBattles().Count);
			Click(editor.toBattleButton);
			EngineLoop.Frame();
			Assert.Equal(("battle", false), (SceneManager.requested.Last(), GameData.Instance().data.fromGLOBAL));
			Assert.Equal(squad.enemies, GameData.Instance().data.partyUnitsEnemy);
			EngineLoop.Frames(5);
			// The battle places hold four player units first, followed by the squad's two enemies.
			Assert.Equal(new[] { "banshee", "vampire", "skeleton", "zombie", "miner", "foreman" },
				Garvador.Battle.TorroRen.me.unitsPlaces.Select(p => p.GetLifeUnit()?.GetConfigBalance().sid).Where(sid => sid != null));
		}

		[Fact]
		public void ASquadWithoutUnitsIsNotSavedAndSwitchingWithUnsavedEditsAsksFirst()
		{
			var editor = Open<SquadEditor>("squadEditor");
			var battles = File.ReadAllText(SquadFile);
			Click(ButtonNamed(editor.squadList, "tutorial_battle_1"));
			// tutorial_battle_1 loads with two units and two empty dropdowns.
			Assert.Equal(new[] { "miner", "conscript", "", "" }, editor.dropdowns.Select(d => d.options[d.value].text.Split(' ')[0]));
			foreach (var dropdown in editor.dropdowns) dropdown.value = 0;
			Click(editor.saveButton);
			// A squad emptied of units is refused, so the file is unchanged.
			Assert.Equal(battles, File.ReadAllText(SquadFile));

			Click(ButtonNamed(editor.squadList, "tutorial_battle_3"));
			// Emptying the dropdowns made edits, so switching asks first.
			Assert.True(editor.assetionWindow.activeSelf);
			Click(editor.cancelButton);
			// Cancel loads the new squad without saving.
			Assert.Equal(("tutorial_battle_3", "conscript", battles), (editor.squadSid.text, editor.dropdowns[0].options[editor.dropdowns[0].value].text.Split(' ')[0], File.ReadAllText(SquadFile)));

			string normalFile = SquadFile.Replace("Tutorial", "Normal"), normal = File.ReadAllText(normalFile);
			PickUnit(editor.dropdowns[3], "foreman");
			Click(Named("Difficulties/Normal"));
			// Ok saves the edit to the squad's own Tutorial file, not to the Normal one being
			// switched to.
			Click(editor.okButton);
			Assert.Equal((false, normal), (editor.assetionWindow.activeSelf, File.ReadAllText(normalFile)));
			Configs.Instance().LoadDifDependedConfigs(GameDifficulty.Tutorial, true);
			Assert.Equal("foreman", Configs.Battle("tutorial_battle_3").enemies.Last());
		}

		// ---------------- battle and animation testers ----------------
		[Fact]
		public void TheBattleTesterStartsABattleOfThePickedPartiesInThePickedArena()
		{
			GameData.Instance().data = new SaveData { partyUnitsPlayer = new[] { "zombie" }, partyUnitsEnemy = new[] { "miner", "noSuchUnit" } };
			var tester = Open<CAUIBattleTester>("battleTester");
			// The seeded parties are listed without the unknown unit.
			Assert.Equal(new[] { "zombie", "miner" }, tester.GetComponentsInChildren<CAUIUnitInParty>().Select(u => u.textName.text));
			Transform Unit(string sid) => tester.goListUnits.GetComponentsInChildren<CAUIUnitInList>().First(u => u.textName.text == sid).transform;
			Click(Unit("skeleton").Find("ToPlayer").GetComponent<Button>());
			Click(Unit("skeleton").Find("ToPlayer").GetComponent<Button>());
			Click(Unit("foreman").Find("ToEnemy").GetComponent<Button>());
			// After two skeletons were added, deleting the second row leaves zombie and skeleton.
			Click(tester.goListPlayerUnits.transform.GetChild(1).Find("Delete").GetComponent<Button>());
			Click(ButtonNamed(tester.goListArenas.transform, "Mine"));
			tester.toggleCheatMoreCrit.isOn = true;
			tester.textCheatDmgMultipler.TypeText("2");
			Click(Named("Play"));
			EngineLoop.Frame();

			var d = GameData.Instance().data;
			Assert.Equal(("battle", false, "Mine", true, 2f), (SceneManager.requested.Last(), d.fromGLOBAL, d.arena, d.cheatMoreCrit, d.cheatDmgMultipler));
			Assert.Equal(new[] { "zombie", "skeleton" }, d.partyUnitsPlayer);
			Assert.Equal(new[] { "miner", "foreman" }, d.partyUnitsEnemy);
			EngineLoop.Frames(2);
			// The chosen arena is instantiated in the battle scene.
			Assert.NotNull(GameObject.Find("Mine(Clone)"));
		}

		[Fact]
		public void TheAnimTesterStartsABattleOfFourOfThePickedUnitOnEachSideInAnimationMode()
		{
			var tester = Open<CAUiAnimTester>("animTester");
			Click(ButtonNamed(tester.uTransformContent, "darkKnight"));
			EngineLoop.Frame();

			var d = GameData.Instance().data;
			Assert.Equal(("battle", true, true), (SceneManager.requested.Last(), GLOBAL.Instance.animationTestMode, d.cheatNoMiss));
			// Four of the picked unit on each side gives eight in all.
			Assert.Equal(Enumerable.Repeat("darkKnight", 8), d.partyUnitsPlayer.Concat(d.partyUnitsEnemy));
		}
	}
}
