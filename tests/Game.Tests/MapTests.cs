using System.IO;
using System.Linq;
using Garvador;
using Garvador.Map;
using Garvador.System;
using Iratus.GameMenu;
using Iratus.MainMenu;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Garvador.SaveData;

namespace Game.Tests
{
	/// <summary>The map screen's jobs: moving by a click, the rooms' triggers (battle, event, special room), events and
	/// their actions, the return from a battle; and the pathfinding under them.</summary>
	public class MapTests : EngineTest
	{
		static CAMapGame Map => CAMapGame.me;
		static SaveData Save => GameData.Instance().data;
		/// <summary>The roster as the portraits show it.</summary>
		static UIUnit[] Shown => GameMenuUIController.me.alliesController.GetSave();
		static string MapSave => GameData.Instance().savePath + "save_level0map.mapsave";
		static MapData Saved => JsonUtility.FromJson<MapData>(File.ReadAllText(MapSave));

		static void Do(string command) => Main.Do(command);

		/// <summary>A new Normal game with the starting squad, started from the menu as the Player boots it; it loads "main".</summary>
		static void NewGame()
		{
			Main.Boot();
			ProfilesData.Instance().data.activeProfile = "Map";
			SettingsData.Save(new SettingsData { generateParty = true });	// the settings' "start with a squad"
			MainMenuController.StartGame(GameDifficulty.Normal, GameType.NONE);
			EngineLoop.Frame();
		}

		/// <summary>The room's Start builds the floor, its map button opens it.</summary>
		static void Enter()
		{
			EngineLoop.Frame();
			Do("click OpenMap");
		}

		/// <summary>A floor of rooms ("trigger:value") at the given places (1x1 rooms share a door with each side neighbour), the party in the first.</summary>
		static MapData Floor(params (int x, int y, string trigger)[] rooms) => new MapData
		{
			mapSid = "test", sizeX = 16, sizeY = 8, playerX = rooms[0].x, playerY = rooms[0].y,
			elements = rooms.Select((r, i) => (r, i, t: (r.trigger + ":").Split(':'))).Select(e => new MapEData { sid = "room", id = e.i, x = e.r.x, y = e.r.y, trigger = e.t[0], triggerValue = e.t[1] }).ToArray()
		};

		/// <summary>A new game whose first floor is the given one (as its map save), opened.</summary>
		static void EnterFloor(params (int x, int y, string trigger)[] rooms)
		{
			NewGame();
			File.WriteAllText(MapSave, JsonUtility.ToJson(Floor(rooms)));
			Enter();
			Choose(0);	// closes the floor's intro
		}

		static CAUiMapEventButton[] Options => CAUiMapEvent.me.content.GetComponentsInChildren<CAUiMapEventButton>();
		static void Choose(int i) => Do("click mapEventButton(Clone)#" + (i + 1));

		/// <summary>Clicks the room through the map camera and waits until the party has stopped there (and a battle's fade has ended).</summary>
		static void ClickOn(int room)
		{
			Do("click room(Clone)#" + (room + 1));
			Do("frames 60");
		}

		[Fact]
		public void ClickOnTheNextRoomOfANewFloorMovesThereAndStartsItsBattle()
		{
			NewGame();
			Enter();
			Assert.Equal(LocKit.Get("level0map_start_text").text, CAUiMapEvent.me.caption.text);
			Choose(0);
			var room = Map.activeElements.Single();
			Assert.Equal("battle", room.nodeData.trigger);

			ClickOn(room.nodeData.id);

			Assert.Equal("battle", SceneManager.requested.Last());
			Assert.Equal((room.nodeData.triggerValue, room.nodeData.id, 0, GameData.BATTLE_RESULT_WAIT), (Save.currentEventSid, Save.idBattleRoom, Save.idPrevRoom, Save.battleResultToMap));
			Assert.Equal(Configs.Battle(room.nodeData.triggerValue).enemies, GLOBAL.Instance.EnemyUnitsForBattle.Select(u => u.sid));
			Assert.Equal((room.nodeData.x, room.nodeData.y), (Saved.playerX, Saved.playerY));
			Assert.NotNull(GameObject.Find(Save.arena + "(Clone)"));	// the arena of the floor's skin and list
		}

		[Theory]
		[InlineData(GameData.BATTLE_RESULT_VICTORY, false, "", 5, 4)]
		[InlineData(GameData.BATTLE_RESULT_DEFEAT, false, "", 5, 4)]	// the enemies died too
		[InlineData(GameData.BATTLE_RESULT_DEFEAT, true, "battle", 4, 0)]
		public void TheBattleResultIsAppliedToItsRoomWhenTheGameMenuBuildsTheFloorAgain(int result, bool enemiesLeft, string trigger, int partyX, int squad)
		{
			EnterFloor((4, 3, "start"), (5, 3, "battle:l1_battle1"), (6, 3, "event:ev_shrine"));
			ClickOn(1);
			var floor = Saved;
			if (enemiesLeft) floor.elements[1].units = GLOBAL.Instance.EnemyUnitsForBattle;	// as the battle writes its survivors
			File.WriteAllText(MapSave, JsonUtility.ToJson(floor));
			Save.battleResultToMap = result;	// as the battle's end does

			SceneManager.LoadScene("main");
			EngineLoop.Frames(2);	// the scene loads, the game menu's Start builds the floor

			Assert.Equal((trigger, partyX, 0), (Saved.elements[1].trigger, Saved.playerX, Save.battleResultToMap));
			Assert.Equal(squad, Save.allUnits.Take(4).Count(u => !string.IsNullOrEmpty(u?.sid)));
		}

		[Fact]
		public void AnEventRoomOpensItsEventWhoseSubEventGivesManaAndIsClearedOnClose()
		{
			EnterFloor((4, 3, "start"), (5, 3, "event:ev_shrine"));
			GLOBAL.Instance.currentItarusMana = 50;
			ClickOn(1);
			Assert.Equal((LocKit.Get("ev_shrine").text, 2), (CAUiMapEvent.me.caption.text, Options.Length));

			Choose(0);	// accept: the prayer's mana is given at once and shown on the end screen

			Assert.Equal(70, GLOBAL.Instance.currentItarusMana);
			Assert.Equal(string.Format(LocKit.Get("event_mana_add").text, 20), CAUiMapEvent.me.endScreenText.text);
			Do("click CloseEvent");
			Assert.False(CAUiMapEvent.me.gameObject.activeSelf || Map.bPause);
			Assert.Equal("", Saved.elements[1].trigger);
		}

		static string State(string action) => action switch
		{
			"gainMana" => GLOBAL.Instance.currentItarusMana.ToString(),
			"gainSouls" => Save.megaResourceIratus.ToString(),
			"gainExp" => Save.talantsPoint.ToString(),
			"buffIratus" => string.Join(",", Save.iratusBuffs.Select(b => b.sid + b.battlesLast)),
			"buffParty" or "buffUnitOnPos" => string.Join(",", GLOBAL.Instance.UnitsForBattle.Select(u => string.Join("+", u.buffs.Select(b => b.sid + b.battlesLast)))),
			"dropMinion" => string.Join(",", Shown.Take(5).Select(u => u?.sid)),
			"dropRndParts" or "looseItem" => GameMenuUIController.me.inventory.currentItems.Count.ToString(),
			_ => string.Join(",", Shown.Take(5).Select(u => string.IsNullOrEmpty(u?.sid) ? "-" : u.sid + ":" + (int)u.Health)),
		};

		[Theory]
		[InlineData("gainMana", "-30", "70")]
		[InlineData("gainSouls", "7", "10")]
		[InlineData("gainExp", "2", "5")]
		[InlineData("buffIratus", "buff_inspire.3", "buff_inspire3")]
		[InlineData("buffParty", "buff_guard.2", "buff_guard2,buff_guard2,buff_guard2,buff_guard2")]
		[InlineData("buffUnitOnPos", "buff_guard.2.0", ",,,buff_guard2")]
		[InlineData("hitMinionPos", "0.50", "brideOfIratus:35,skeleton:40,zombie:60,darkKnight:25,-")]	// place 0 is the last slot
		[InlineData("hitMinion", "skeleton.100", "brideOfIratus:35,-,zombie:60,darkKnight:50,-")]
		[InlineData("hitMinionParty", "100", "-,-,-,-,-")]
		[InlineData("dropMinion", "skeleton", "brideOfIratus,skeleton,zombie,darkKnight,skeleton")]
		[InlineData("dropRndParts", "2", "18")]
		[InlineData("looseItem", "bones.1", "15")]
		public void AnEventActionChangesTheGameWhenItsEventCloses(string action, string param, string expected)
		{
			EnterFloor((4, 3, "start"));

			Map.OpenEvent(new MapEventConfig { sid = "test", text = "ev_shrine", action = { action }, actionParam = { param }, options = { new MapEventOption { text = "ev_close", action = "close" } } });
			Choose(0);	// its close option: the squad shown is built again from the save data

			Assert.Equal(expected, State(action));
		}

		[Fact]
		public void AnEventThatKillsTheActiveSquadMakesTheNextSquadWithUnitsActive()
		{
			EnterFloor((4, 3, "start"));

			Map.OpenEvent(new MapEventConfig { sid = "test", text = "ev_shrine", action = { "dropMinion", "hitMinionParty" }, actionParam = { "skeleton", "100" }, options = { new MapEventOption { text = "ev_close", action = "close" } } });
			Choose(0);	// the new skeleton takes the second squad's first slot, then the first squad dies

			Assert.Equal((1, "skeleton"), (Save.squad, string.Join(",", GLOBAL.Instance.UnitsForBattle.Select(u => u.sid))));
		}

		[Fact]
		public void AChooseOneActionShowsOnlyTheSubEventItChose()
		{
			EnterFloor((4, 3, "start"));

			Map.OpenEvent(new MapEventConfig { sid = "test", text = "ev_cache", action = { "chooseOne" }, actionParam = { "0.100" }, subEvents = { "ev_shrine" }, options = { new MapEventOption { text = "ev_close", action = "close" } } });
			EngineLoop.Frame();	// the buttons it replaced are gone

			Assert.Equal((LocKit.Get("ev_shrine").text, 2), (CAUiMapEvent.me.caption.text, Options.Length));
		}

		[Theory]
		[InlineData(GameData.BATTLE_RESULT_VICTORY, 0, "ev_shrine_pray")]
		[InlineData(GameData.BATTLE_RESULT_DEFEAT, 0, "ev_cache_loot")]
		[InlineData(GameData.BATTLE_RESULT_VICTORY, 5, "ev_shrine")]	// a battle of another room: the event goes on
		public void AnEventsBattleResultActionOpensTheSubEventOfItsRoomsResult(int result, int battleRoom, string shown)
		{
			EnterFloor((4, 3, "start"));
			(Save.battleResultToMap, Save.idBattleRoom) = (result, battleRoom);

			Map.OpenEvent(new MapEventConfig { sid = "test", text = "ev_shrine", action = { "battleResult" }, actionParam = { "0/1" }, subEvents = { "ev_shrine_pray", "ev_cache_loot" },
				options = { new MapEventOption { text = "ev_close", action = "close" } } });

			Assert.Equal((LocKit.Get(shown).text, 0), (CAUiMapEvent.me.caption.text, Save.battleResultToMap));
		}

		[Fact]
		public void ABossRoomAsksFirstAndItsOptionStartsTheBossBattle()
		{
			EnterFloor((4, 3, "start"), (5, 3, "battle:l1_boss"));
			ClickOn(1);
			Assert.Equal(LocKit.Get("level0map_boss_text").text, CAUiMapEvent.me.caption.text);

			Choose(0);
			Do("frames 30");

			Assert.Equal("battle", SceneManager.requested.Last());
			Assert.Equal(("l1_boss", 1, "Prison_default"), (Save.currentEventSid, Save.idBattleRoom, Save.arena));
		}

		[Fact]
		public void TheExitRoomBuildsTheNextFloorAndShowsItsIntro()
		{
			EnterFloor((4, 3, "start"), (5, 3, "end"));

			ClickOn(1);

			Assert.Equal(1, Save.mapIndex);
			Assert.Equal("Cave", JsonUtility.FromJson<MapData>(File.ReadAllText(GameData.Instance().savePath + "save_level1map.mapsave")).roomsType);
			Assert.Equal(LocKit.Get("level1map_start_text").text, CAUiMapEvent.me.caption.text);
		}

		/// <summary>The shipped floor mirrored, as the generator may place it, the party in the room before the exit at its far
		/// end: the map camera is over the party, so the exit can be clicked.</summary>
		[Fact]
		public void TheMapCameraFollowsThePartyToTheFarEndOfAShippedFloor()
		{
			var layout = JsonUtility.FromJson<MapData>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "DB", "maps", "map01.json")));
			foreach (var room in layout.elements)
				(room.x, room.flip, room.trigger) = (127 - (room.x + 1), room.flip ^ 2, room.trigger == "end" ? "end" : "");
			var here = layout.elements[layout.elements.Length - 2];
			(layout.playerX, layout.playerY) = (here.x, here.y);
			NewGame();
			File.WriteAllText(MapSave, JsonUtility.ToJson(layout));
			Enter();

			ClickOn(layout.elements.Length - 1);

			Assert.Equal(1, Save.mapIndex);
		}

		[Fact]
		public void AFountainRoomRefillsManaAndIsClearedWhenTheFountainHasClosed()
		{
			EnterFloor((4, 3, "start"), (5, 3, "fountain"));
			GLOBAL.Instance.currentItarusMana = 10;
			ClickOn(1);
			var special = CASpecialEventController.me;
			Assert.True(special.fountain.activeSelf && Map.bPause);

			Do("click Fountain/Mana");
			Do("frames 30");	// the fountain's "Out"

			Assert.Equal(100, GLOBAL.Instance.currentItarusMana);
			Assert.False(special.fountain.activeSelf || Map.bPause);
			Assert.Equal("", Saved.elements[1].trigger);
		}

		/// <summary>The first altar closes its figure when its artefact is taken; the second of the same visit opens that
		/// figure again and gives its own artefact.</summary>
		[Fact]
		public void TwoAltarsInOneVisitOfTheMapEachOpenAndGiveTheirArtefact()
		{
			EnterFloor((4, 3, "start"), (5, 3, "altar"), (6, 3, "altar"));
			int Artefacts() => Object.FindObjectOfType<Iratus.Inventory>().currentItems.Count(i => i.isArtefact);
			int before = Artefacts();
			ClickOn(1);
			Do("click Altar/Artefact1");
			Do("frames 60");

			ClickOn(2);
			Do("click Altar/Artefact1");

			Assert.Equal(before + 2, Artefacts());
		}

		/// <summary>The first altar is skipped, which closes it; the second of the same visit opens again.</summary>
		[Fact]
		public void TheSacrificeAltarsButtonSaysSkipWithNoMinionOnTheAltarAndSacrificeWithOne()
		{
			EnterFloor((4, 3, "start"), (5, 3, "sacrifice_altar"), (6, 3, "sacrifice_altar"));
			ClickOn(1);
			Do("click Sacrifice");
			Do("frames 30");
			ClickOn(2);
			string Label() => GameObject.Find("SacrificeAltar/Sacrifice/label").GetComponent<TextMesh>().text;
			Assert.Equal("Skip", Label());

			Do("drag Ally1 Victim");

			Assert.Equal("Sacrifice", Label());
		}

		/// <summary>A special room changes the squad shown; an event of the same visit works on the saved roster, and its close
		/// shows that roster again.</summary>
		[Theory]
		[InlineData("sacrifice_altar", "drag Ally1 Victim", "click Sacrifice", "frames 150", "click Special/Blocker", "frames 60")]
		[InlineData("grave", "click Grave/Minion1", "frames 150")]	// the new minion flies into its portrait
		public void AnEventAfterASpecialRoomThatChangesTheRosterKeepsThatChange(string room, params string[] commands)
		{
			EnterFloor((4, 3, "start"), (5, 3, room), (6, 3, "event:ev_shrine"));
			string Roster() => string.Join(",", Shown.Select(u => u?.sid));
			string before = Roster();
			ClickOn(1);
			foreach (string command in commands) Do(command);
			string changed = Roster();

			ClickOn(2);
			Choose(0);
			Do("click CloseEvent");

			Assert.NotEqual(before, changed);
			Assert.Equal(changed, Roster());
		}

		[Fact]
		public void PathsAndNeighboursPassEmptyRoomsAndStopAtRoomsWithATrigger()
		{
			Main.Boot();
			var map = new Map();
			map.Load(Floor((2, 1, "start"), (3, 1, "fountain"), (4, 1, ""), (1, 1, ""), (1, 2, ""), (1, 3, "treasure")), new GameObject("floor").transform, false);
			map.BuildDoors();	// a tree: the pathfinder walks every path and is not made for loops
			var (finder, r, log) = (new MapPathfinder(map), map.ListElements, map.mapData.activatedRooms);

			Assert.Equal(new[] { 0, 1, 2 }, finder.PlotPath(r[0], r[2], log));
			Assert.Null(finder.PlotPath(r[0], r[2], log, true));	// the fountain is a dead end
			Assert.Equal(new[] { 0, 3, 4, 5 }, finder.PlotPath(r[0], r[5], log, true));
			Assert.Equal(new[] { 1, 5 }, finder.GetNeighbours(r[0], log).OrderBy(i => i));
		}
	}
}
