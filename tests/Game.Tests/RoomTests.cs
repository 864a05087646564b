/*
 * Drives the room scene between floors through the Player's command runner and checks the result
 * in its UI, in the in-memory save and in the files written to a profile folder named "Room". Main
 * boots the first scene and seeds a Normal save, and can write a hand-built floor-0 map. It then
 * loads "main" and runs frames so the room's deferred work happens. The tests then send commands
 * such as click, drag, type and key through Do, and read back texts, sprites and the saved JSON.
 * Save must come before WriteMap, because both use the save path that Save sets, and Open must
 * come after both.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
	/// <summary>The Player's "main" scene (the room between floors) on a save seeded in the profile, driven by the Player's commands.</summary>
	static class Main
	{
		/// <summary>Boots as the Player does: the first scene and the objects it keeps (GLOBAL, asset loader, music).</summary>
		public static void Boot()
		{
			new Res();	// a fresh cache: Res keeps the prefabs that earlier tests loaded
			typeof(SoundManager).GetField("me", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);	// it reads the sound bundle once, through the boot's loader
			Player.Scenes.Register();
			SceneManager.LoadScene(Player.Scenes.First);
			// Five frames let the boot scene's objects start, so GLOBAL exists before Save writes
			// the mana to it.
			EngineLoop.Frames(5);
		}

		/// <summary>A Normal run's save in the profile folder "Room": the starting squad and parts, or the given minions by roster
		/// slot and no parts; 3 talent points, 50 of 100 mana.</summary>
		public static GameData Save(params (int slot, string sid)[] units)
		{
			var gd = GameData.Instance();
			// The trailing slash matters: the helpers below build file paths by plain
			// concatenation, as in savePath + "PlayerSave.svf".
			gd.savePath = Path.Combine(Application.persistentDataPath, "Room") + "/";
			Directory.CreateDirectory(gd.savePath);
			// The last argument is true only when no units are given, which asks for the starting
			// squad and parts. With units, the parts are cleared on the next line instead.
			gd.InitNewPlayerSave(GameDifficulty.Normal, GameType.NONE, units.Length == 0);
			if (units.Length > 0) gd.data.allItems.Clear();
			// Each pair overwrites one roster slot, so a slot named twice keeps the later unit.
			foreach (var (slot, sid) in units) gd.data.allUnits[slot] = UIUnit.CreateUnit(sid, false, true);
			(GLOBAL.Instance.currentItarusMana, GLOBAL.Instance.maximumItarusMana) = (50, 100);
			return gd;
		}

		/// <summary>Loads the room and runs a second (its deferred checks and heals).</summary>
		public static GameMenuUIController Open()
		{
			SceneManager.LoadScene("main");
			// Thirty frames cover the room's deferred checks and heals. Assertions made sooner
			// would see the state from before them.
			EngineLoop.Frames(30);
			// Read after the frames, so it is the controller of this load rather than of an
			// earlier one.
			return GameMenuUIController.me;
		}

		public static void Do(string command) => Player.Program.Run(command);
		public static string Text(string path) => GameObject.Find(path).GetComponent<Text>().text;
		/// <summary>
		/// The null-conditional gives null instead of throwing when the Image has no sprite.
		/// </summary>
		public static string Sprite(string path) => GameObject.Find(path).GetComponent<Image>().sprite?.name;
		/// <summary>
		/// Reads the player save from disk, not from memory, so assertions on it prove that the
		/// room wrote the file.
		/// </summary>
		public static SaveData Saved() => JsonUtility.FromJson<SaveData>(File.ReadAllText(GameData.Instance().savePath + "PlayerSave.svf"));
		static string MapSave => GameData.Instance().savePath + "save_level0map.mapsave";
		public static MapData SavedMap() => JsonUtility.FromJson<MapData>(File.ReadAllText(MapSave));
		/// <summary>
		/// Replaces the whole map file with JsonUtility's serialization of the given map.
		/// </summary>
		public static void WriteMap(MapData map) => File.WriteAllText(MapSave, JsonUtility.ToJson(map));

		/// <summary>The saved map of floor 0: a start room, then the rooms of <paramref name="fought"/> battles in a row (the party
		/// stands in the last one, whose trigger is <paramref name="here"/>), then the exit.</summary>
		public static void WriteMap(int fought, string here)
		{
			var rooms = new List<MapEData>();
			// With fought = 1 and here = "battle" this makes three rooms at x 1, 2 and 3: "start",
			// then "battle" holding one miner, then "end". An empty here leaves the party's room
			// without a trigger or enemies.
			for (int i = 0; i < fought + 2; i++)
				rooms.Add(new MapEData { sid = "room", id = i, x = i + 1, y = 1, trigger = i == 0 ? "start" : i == fought + 1 ? "end" : i == fought ? here : "",
					units = i == fought && here == "battle" ? new List<EnemyUnit> { new EnemyUnit("miner") } : new List<EnemyUnit>() });
			// playerX = fought + 1 is the x of room fought, the room the party stands in. sizeX =
			// fought + 4 leaves column 0 and column fought + 3 empty on either side of the rooms.
			var data = new MapData { mapSid = "map01", sizeX = fought + 4, sizeY = 3, playerX = fought + 1, playerY = 1, elements = rooms.ToArray() };
			// Every room up to and including the party's counts as visited, the first as "start"
			// and the rest as "battle", whatever here is.
			data.activatedRooms = rooms.Take(fought + 1).Select(e => new MapData.MapPathData { id = e.id, trigger = e.id == 0 ? "start" : "battle" }).ToList();
			WriteMap(data);
		}
	}

	/// <summary>The room between floors: its start after a battle, the roster and squads, the unit and Iratus windows, talents,
	/// the pause menu, the tutorial's steering and the way in from the main menu.</summary>
	public class RoomTests : EngineTest
	{
		/// <summary>
		/// Runs after EngineTest's constructor, so each test boots on an emptied engine and profile
		/// folder.
		/// </summary>
		public RoomTests() => Main.Boot();

		static GameData Save(params (int slot, string sid)[] units) => Main.Save(units);
		static void Do(string command) => Main.Do(command);

		[Fact]
		public void AfterAWonBattleTheRoomGivesManaHealsTheMinionsThatStayedAndClearsTheBattleRoom()
		{
			// Slot 0 fights, slot 4 stays behind at 10 HP, and slot 5 stays behind one point below
			// its maximum.
			var gd = Save((0, "skeleton"), (4, "zombie"), (5, "darkKnight"));
			UIUnit fighter = gd.data.allUnits[0], stayed = gd.data.allUnits[4], hurt = gd.data.allUnits[5];
			fighter.Health = stayed.Health = 10;
			hurt.Health = hurt.MaxHealth - 1;
			// Only the fighter is in the battle party, so the heal is expected only on the other
			// two.
			GLOBAL.Instance.UnitsForBattle = new List<UIUnit> { fighter };
			gd.data.battleResultToMap = GameData.BATTLE_RESULT_VICTORY;
			Main.WriteMap(1, "battle");

			var room = Main.Open();

			// The seeded 50 mana plus 20 for the victory gives 70.
			Assert.Equal("70/100", Main.Text("Mana"));
			Assert.Equal(10f, fighter.Health, 3);
			// A minion that stayed behind heals 20% of its maximum, the one a point short is
			// capped at its maximum, and the fighter gains nothing.
			Assert.Equal(10 + 0.2f * stayed.MaxHealth, stayed.Health, 3);
			Assert.Equal(hurt.MaxHealth, hurt.Health, 3);
			// The fought room, element 1, has lost its battle trigger in the saved map.
			Assert.Equal("", Main.SavedMap().elements[1].trigger);
			// The battle result is consumed and reset to 0, and the new mana reaches the save
			// file.
			Assert.Equal((0, 70), (gd.data.battleResultToMap, Main.Saved().manaItarus));
			Assert.False(room.wl_image.gameObject.activeSelf);
		}

		[Theory]
		[InlineData(false, true)]
		[InlineData(true, false)]
		public void LosingTheLastSquadEndsTheRunUnlessThePartsMakeAMinion(bool parts, bool defeat)
		{
			var gd = Save((0, "skeleton"));
			// With these four parts the room is expected to avoid the defeat, which is the parts =
			// true case.
			if (parts) gd.data.allItems.AddRange(new[] { "bones", "weapon", "rags", "skull" }.Select(sid => ItemGenerator.Generate(sid, 1)));
			gd.data.battleResultToMap = GameData.BATTLE_RESULT_DEFEAT;
			gd.data.idPrevRoom = 0;
			typeof(GlobalData).GetField("me", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);	// no menu made it before, as after a tester's battle
			Main.WriteMap(1, "battle");

			var room = Main.Open();

			Assert.False(room.alliesController.HasUnits());
			// The party is set back to x = 1, the start room, which is the room idPrevRoom names.
			Assert.Equal(1, Main.SavedMap().playerX);
			Assert.Equal(defeat, room.wl_image.gameObject.activeSelf);
			Assert.Equal(defeat ? "Your army is destroyed. Iratus returns to his slumber." : "", room.wl_text.text);
			// A defeat records one finished level in the global data.
			Assert.Equal(defeat ? 1 : 0, GlobalData.Instance().data.finishedLevels.Count);
		}

		[Theory]
		[InlineData(0, 3, false)]
		[InlineData(0, 4, true)]
		[InlineData(2, 0, true)]
		public void TheRoomShowsVictoryAfterFourBattlesOnAFloorOrPastTheLastFloor(int floor, int fought, bool won)
		{
			// Floor 0 shows victory only at 4 battles fought, not at 3. Floor 2 counts as past the
			// last floor, so it shows victory with none fought.
			var gd = Save((0, "skeleton"));
			gd.data.mapIndex = floor;
			GlobalData.Instance().data.maxFinishedDifficulty = GameDifficulty.NONE;
			// An empty trigger leaves the party's room without a battle, and no battle result is
			// pending.
			Main.WriteMap(fought, "");

			var room = Main.Open();

			Assert.Equal(won, room.wl_image.gameObject.activeSelf);
			// The victory raises the highest finished difficulty from NONE to Normal.
			Assert.Equal(won ? GameDifficulty.Normal : GameDifficulty.NONE, GlobalData.Instance().data.maxFinishedDifficulty);
			foreach (var close in new[] { "key Escape", "click CloseTalants" })	// a window closes, with no floor built past the last one too
			{
				Main.Do("click Talents");
				Main.Do(close);
				Assert.False(room.talants.gameObject.activeSelf);
			}
		}

		[Fact]
		public void GlobalBuffsAreShownInTheRoomAndTheManaBuffAddsTenAfterABattle()
		{
			var gd = Save((0, "skeleton"));
			// manaAfterBattleMore has two battles left, and the enemies' curse has one.
			gd.data.iratusBuffs.Add(new BuffSave { sid = "manaAfterBattleMore", battlesLast = 2 });
			gd.data.enemiesParty_De_Buffs.Add(new BuffSave { sid = "global_minusAttack", battlesLast = 1 });
			gd.data.battleResultToMap = GameData.BATTLE_RESULT_VICTORY;
			Main.WriteMap(1, "battle");

			var room = Main.Open();

			// 50 seeded plus 20 for the win plus 10 from the buff gives 80.
			Assert.Equal("80/100", Main.Text("Mana"));
			var icons = room.globalBuffsParent.GetComponentsInChildren<CAUiPopupShowing>();
			// The curse on enemies is listed before the effect on Iratus. The Iratus icon's
			// description still ends with 2 battles left.
			Assert.Equal(new[] { "Curse on enemies", "Effect on Iratus" }, icons.Select(i => i.header));
			Assert.EndsWith("Battles left: 2", icons[1].desc);
		}

		[Theory]
		[InlineData(95, GameData.BATTLE_RESULT_VICTORY, false, 100)]
		[InlineData(10, GameData.BATTLE_RESULT_DEFEAT, true, 100)]
		[InlineData(10, GameData.BATTLE_RESULT_VICTORY, true, 30)]
		[InlineData(10, 0, false, 10)]
		public void ManaAfterABattleStaysWithinTheMaximumAndTheClothesRefillItWhenTheSquadDied(int mana, int result, bool clothes, int expected)
		{
			var gd = Save((0, "skeleton"), (4, "zombie"));
			if (clothes) gd.EquipIratusItem(new IratusItem { sid = "undertakers_clothes", type = IratusItem.Type.Armor });
			// With zero health the only fighter counts as a squad that died, and the zombie in
			// slot 4 keeps the run alive.
			if (result == GameData.BATTLE_RESULT_DEFEAT) gd.data.allUnits[0].Health = 0;
			gd.data.battleResultToMap = result;
			gd.data.idPrevRoom = 0;
			GLOBAL.Instance.currentItarusMana = mana;
			Main.WriteMap(1, result == 0 ? "" : "battle");

			Main.Open();

			Assert.Equal(expected + "/100", Main.Text("Mana"));
		}

		[Fact]
		public void TheRosterShowsTheSavedMinionsAndAMoveToAnotherSquadIsSavedOnLeaving()
		{
			Save((0, "skeleton"), (1, "zombie"));
			Main.Open();
			// Roster cells show avatar sprites by slot, and an empty slot shows avatar_empty.
			Assert.Equal(("avatar_skeleton", "avatar_zombie", "avatar_empty"), (Main.Sprite("Ally1"), Main.Sprite("Ally2"), Main.Sprite("Ally3")));
			Assert.Equal("1", Main.Text("Ally1/LevelHolder/Level"));

			// Moves the zombie from slot 1 to slot 5, and Squad2 then selects that squad for
			// battle.
			Do("drag Ally2 Ally6");
			Do("click Squad2");
			Assert.Equal(new[] { "zombie" }, GLOBAL.Instance.UnitsForBattle.Select(u => u.sid));
			// Leaving for the loading scene writes the save, and two frames let that happen.
			SceneManager.LoadScene("LoadingMenu");
			EngineLoop.Frames(2);

			var saved = Main.Saved();
			// Slot 1 is now empty, with a null sid. The saved squad index is 1, the second squad.
			Assert.Equal((null, "zombie", 1), (saved.allUnits[1].sid, saved.allUnits[5].sid, saved.squad));
		}

		[Fact]
		public void DroppingOnAMinionSwapsThemAndOnlySquadsWithMinionsCanBeChosen()
		{
			Save((0, "skeleton"), (4, "zombie"));
			var allies = Main.Open().alliesController;

			Do("drag Ally1 Ally5");
			// A drop onto an occupied cell swaps the two minions instead of overwriting one.
			Assert.Equal(("avatar_zombie", "avatar_skeleton"), (Main.Sprite("Ally1"), Main.Sprite("Ally5")));
			Do("click Squad3");
			// The third squad has no minions, so the click is refused and SquadNum stays 0.
			Assert.Equal(0, allies.SquadNum);
			Do("drag Ally1 Ally10");
			// Moving the last minion out of squad 0 makes the selection fall to squad 1, where the
			// skeleton now is.
			Assert.Equal(1, allies.SquadNum);
			Assert.Equal(new[] { "skeleton" }, GLOBAL.Instance.UnitsForBattle.Select(u => u.sid));
		}

		[Fact]
		public void AClickOnAMinionShowsItsStatsAndPartsAndANewNameIsSaved()
		{
			var gd = Save((0, "skeleton"), (1, "zombie"));
			Main.Open();

			Do("click Ally2");

			Assert.Equal(("Zombie", "Minion"), (GameObject.Find("UnitWindow/Name").GetComponent<InputField>().text, Main.Text("unitType")));
			Assert.Equal(gd.data.allUnits[1].MaxHealth + "/" + gd.data.allUnits[1].MaxHealth, Main.Text("unitHP"));
			// Each of the minion's parts shows in the recipe as a craft_item_ sprite, in the same
			// order.
			Assert.Equal(gd.data.allUnits[1].items.Select(i => "craft_item_" + i.sid), GameObject.Find("Recipe").GetComponentsInChildren<ItemCell>().Select(c => c.normalItemField.sprite.name));
			Do("type UnitWindow/Name Rotter");
			// Leaving for the map writes the save, and the rename is in it.
			Do("click OpenMap");
			Assert.Equal("Rotter", Main.Saved().allUnits[1].Name);
		}

		[Fact]
		public void AnIratusItemRightClickedInTheIratusWindowIsEquippedAndSaved()
		{
			var gd = Save((0, "skeleton"));
			gd.data.allItems.Add(new IratusItem { sid = "hatchet", type = IratusItem.Type.Weapon });
			Main.Open();

			Do("click Armory");
			Assert.Equal("Iratus", Main.Text("Title"));
			// Right-clicks the inventory cell cloned as #1. Thirty frames let the equip finish.
			Do("rclick Cell(Clone)#1");
			Do("frames 30");

			Assert.Equal("hatchet", gd.data.equipedItems.Single().sid);
			Assert.Equal("iratus_item_hatchet", Main.Sprite("WeaponSlot"));
			Do("click OpenMap");
			// Equipping moves the item out of allItems, so no IratusItem remains in the saved
			// inventory.
			Assert.Equal(("hatchet", 0), (Main.Saved().equipedItems.Single().sid, Main.Saved().allItems.Count(i => i is IratusItem)));
		}

		[Fact]
		public void OpeningATalentInTheTalentWindowSpendsItsCostUnlocksTheNextTierAndIsSaved()
		{
			var gd = Save((0, "skeleton"));
			Main.Open();
			Do("click Talents");
			// An interactable button is how the window shows that a talent can be opened now.
			bool Open(string sid) => GameObject.Find("talant " + sid + "/Button").GetComponent<Button>().IsInteractable();
			Assert.Equal("3", Main.Text("Talants/Points"));
			// extraction needs transmutation first, so its button starts disabled.
			Assert.False(Open("extraction"));

			Do("click talant transmutation/Button");

			// Opening transmutation costs one of the 3 points.
			Assert.Equal("2", Main.Text("Talants/Points"));
			Assert.True(Open("extraction"));
			Assert.Equal(("transmutation", 2), (Main.Saved().openTalants.Single(), Main.Saved().talantsPoint));
			// Reloading from disk proves that the open talent survives a load.
			gd.Load();
			Assert.True(gd.IsTalantOpen("transmutation"));
		}

		[Fact]
		public void ATalantNeedsMorePointsThanItsTierCostsTierPlusOneAndOpensOnce()
		{
			var gd = Save();
			gd.data.talantsPoint = 2;
			// 2 points are too few for alchemyDoctorate, and 3 are enough and are all spent.
			Assert.False(gd.TalantOpen("alchemyDoctorate"));
			gd.data.talantsPoint = 3;
			Assert.True(gd.TalantOpen("alchemyDoctorate"));
			Assert.Equal(0, gd.data.talantsPoint);
			gd.data.talantsPoint = 5;
			// A talent already open is refused, and the 5 points stay untouched.
			Assert.False(gd.TalantOpen("alchemyDoctorate"));
			Assert.Equal(5, gd.data.talantsPoint);
		}

		[Fact]
		public void ATalantCanBeOpenedAfterItsRequestsAndItsTreeTierFollowsTheHighestOpenTalant()
		{
			var gd = Save();
			gd.data.talantsPoint = 10;
			// extraction waits on transmutation, distillation can be opened at once, and an
			// unknown sid cannot be opened at all.
			Assert.Equal((false, true, false), (gd.IsTalantCanBeOpen("extraction"), gd.IsTalantCanBeOpen("distillation"), gd.IsTalantCanBeOpen("nothing")));
			Assert.Equal(0, gd.GetTalantOpenTier("alchemy"));

			gd.TalantOpen("transmutation");
			Assert.True(gd.IsTalantCanBeOpen("extraction"));
			// A tree's tier is the tier of its highest open talent, so alchemy goes to 1 while
			// magic stays at 0.
			Assert.Equal((1, 0), (gd.GetTalantOpenTier("alchemy"), gd.GetTalantOpenTier("magic")));
			gd.TalantOpen("extraction");
			Assert.Equal(2, gd.GetTalantOpenTier("alchemy"));
		}

		[Fact]
		public void EscapeClosesTheOpenWindowAndOtherwiseAsksForThePauseMenu()
		{
			Save((0, "skeleton"));
			Main.Open();
			Do("click Talents");
			Do("key Escape");
			// The window is gone, and no scene was requested beyond the room itself.
			Assert.Null(GameObject.Find("Talants"));
			Assert.Equal("main", SceneManager.requested.Last());

			Do("key Escape");
			Assert.Equal("EscMenu", SceneManager.requested.Last());
			// The pause menu arrives as a second loaded scene beside the room instead of replacing
			// it.
			Assert.Equal(2, SceneManager.sceneCount);
		}

		[Fact]
		public void ContinueInTheMainMenuOpensTheRoomOnTheSavedState()
		{
			var gd = Save((5, "zombie"));
			gd.data.megaResourceIratus = 7;
			// Writes the save to disk, and the main menu's Continue then reads it back.
			gd.Save("test");
			Do("click Play");

			Do("click Continue");

			Assert.Equal("main", SceneManager.GetActiveScene().name);
			// The zombie from slot 5 shows in Ally6, with the souls count shown.
			Assert.Equal(("avatar_empty", "avatar_zombie", "7"), (Main.Sprite("Ally1"), Main.Sprite("Ally6"), Main.Text("Souls")));
		}

		/// <summary>After the first tutorial battle the room lets only the portal be used until the bride is made; then the map.</summary>
		[Fact]
		public void TheTutorialRoomAsksForABrideAndOpensTheMapWhenSheIsMade()
		{
			ProfilesData.Instance().data.activeProfile = "Tut";
			MainMenuController.StartGame(GameDifficulty.Tutorial, GameType.NONE);
			var gd = GameData.Instance();
			// Four parts are added to the tutorial's starting inventory, and the bride is then
			// crafted from the parts.
			gd.data.allItems.AddRange(new[] { "heart", "blood", "bones", "rags" }.Select(sid => new Item { sid = sid, rare = 1 }));
			gd.data.battleResultToMap = GameData.BATTLE_RESULT_VICTORY;
			TutorialData.Instance().data = new SaveTutorialData { progress = ETutorialProgress.FirstRoom };
			// One frame lets the started game settle before the room loads.
			EngineLoop.Frame();

			Main.Open();
			Assert.Equal(LocKit.Get("msg_makeUnit_caption").text, Main.Text("tutorialMessage(Clone)/Caption"));
			// The map stays locked while the tutorial asks for a unit.
			Assert.False(GameObject.Find("OpenMap").GetComponent<Button>().IsInteractable());
			Assert.True(GameObject.Find("Creation/Highlight").activeSelf);

			Do("click tutorialMessage(Clone)/Close");
			Do("click Creation");
			Do("click Create");	// fills the recipe, one part at a time
			Do("frames 30");
			// A second Create, after the recipe is filled, makes the unit, and 60 frames let that
			// finish.
			Do("click Create");
			Do("frames 60");
			Do("click CloseCraft");

			// The bride lands in slot 4, in the first squad.
			Assert.Equal("avatar_bride_of_iratus", Main.Sprite("Ally4"));
			Assert.Equal(LocKit.Get("msg_map_caption").text, Main.Text("tutorialMessage(Clone)/Caption"));
			Do("click tutorialMessage(Clone)/Close");
			Assert.True(GameObject.Find("OpenMap").GetComponent<Button>().IsInteractable());

			Main.Open();	// as Continue does: the map message, already shown, still opens the map
			Assert.True(GameObject.Find("OpenMap").GetComponent<Button>().IsInteractable());
		}

		/// <summary>In one sitting a won battle sets the next room's stage in memory: after the map's first battle the trinket,
		/// talents and magic; after its second the relics, and the tutorial counts as finished.</summary>
		[Fact]
		public void TheTutorialRoomsAfterTheMapBattlesRunTheirOwnStagesAndTheLastFinishesTheTutorial()
		{
			ProfilesData.Instance().data.activeProfile = "Tut";
			MainMenuController.StartGame(GameDifficulty.Tutorial, GameType.NONE);
			GameData.Instance().data.allUnits[3] = UIUnit.CreateUnit("brideOfIratus", false, true);
			GameData.Instance().data.battleResultToMap = GameData.BATTLE_RESULT_VICTORY;
			GlobalData.Instance().data.maxFinishedDifficulty = GameDifficulty.NONE;
			// TwoRoom is the stage after the map's first battle.
			TutorialData.Instance().data.progress = ETutorialProgress.TwoRoom;
			EngineLoop.Frame();

			Main.Open();
			Assert.Equal(LocKit.Get("msg_trinket_caption").text, Main.Text("tutorialMessage(Clone)/Caption"));
			Do("click tutorialMessage(Clone)/Close");
			// Closing the craft window brings up the next message, about talents.
			Do("click CloseCraft");
			Assert.Equal(LocKit.Get("msg_talants_caption").text, Main.Text("tutorialMessage(Clone)/Caption"));
			Do("click tutorialMessage(Clone)/Close");
			Do("click Talents");
			Assert.Equal(LocKit.Get("msg_magic_caption").text, Main.Text("tutorialMessage(Clone)/Caption"));
			Do("click tutorialMessage(Clone)/Close");
			Assert.True(GameObject.Find("OpenMap").GetComponent<Button>().IsInteractable());

			// FourRoom is the stage after the map's second battle, and the room opens with the
			// relics message.
			TutorialData.Instance().data.progress = ETutorialProgress.FourRoom;
			Main.Open();
			Assert.Equal(LocKit.Get("msg_iratusItem_caption").text, Main.Text("tutorialMessage(Clone)/Caption"));
			// Reaching the last stage records Tutorial as a finished difficulty.
			Assert.Equal(GameDifficulty.Tutorial, GlobalData.Instance().data.maxFinishedDifficulty);
		}
	}
}
