using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvador;
using Garvador.Menu;
using Iratus.GameMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Garvador.SaveData;

namespace Game.Tests
{
	/// <summary>The room between floors ("main" scene): its start after a battle, the roster and squads, talents.</summary>
	public class RoomTests : EngineTest
	{
		public RoomTests() => RoomScene.Boot();

		/// <summary>A Normal run's save in the profile, with the given minions by roster slot, no parts, 3 talent points, 50 of 100 mana.</summary>
		static GameData Save(params (int slot, string sid)[] units)
		{
			var gd = GameData.Instance();
			gd.savePath = Path.Combine(profile, "Room") + "/";
			Directory.CreateDirectory(gd.savePath);
			gd.InitNewPlayerSave(GameDifficulty.Normal, GameType.NONE, false);
			gd.data.allItems.Clear();
			foreach (var (slot, sid) in units) gd.data.allUnits[slot] = UIUnit.CreateUnit(sid, false, true);
			GLOBAL.Instance.currentItarusMana = 50;
			GLOBAL.Instance.maximumItarusMana = 100;
			return gd;
		}

		static SaveData Saved() => JsonUtility.FromJson<SaveData>(File.ReadAllText(GameData.Instance().savePath + "PlayerSave.svf"));

		static void Drag(GameMenuUIController room, Component from, Component to)
		{
			var e = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
			e.hovered.Add(from.gameObject);
			room.OnBeginDrag(e);
			e.hovered[0] = to.gameObject;
			room.OnEndDrag(e);
		}

		[Fact]
		public void AfterAWonBattleTheRoomGivesManaHealsTheMinionsThatStayedAndClearsTheBattleRoom()
		{
			var gd = Save((0, "skeleton"), (4, "zombie"), (5, "darkKnight"));
			UIUnit fighter = gd.data.allUnits[0], stayed = gd.data.allUnits[4], hurt = gd.data.allUnits[5];
			fighter.Health = stayed.Health = 10;
			hurt.Health = hurt.MaxHealth - 1;
			GLOBAL.Instance.UnitsForBattle = new List<UIUnit> { fighter };
			gd.data.battleResultToMap = GameData.BATTLE_RESULT_VICTORY;
			RoomScene.WriteMap(1, "battle");

			var room = RoomScene.Open();

			Assert.Equal("70/100", room.mana.text);
			Assert.Equal(10f, fighter.Health, 3);
			Assert.Equal(10 + 0.2f * stayed.MaxHealth, stayed.Health, 3);
			Assert.Equal(hurt.MaxHealth, hurt.Health, 3);
			Assert.Equal("", RoomScene.SavedMap().elements[1].trigger);
			Assert.Equal((0, 70), (gd.data.battleResultToMap, Saved().manaItarus));
			Assert.False(room.wl_image.gameObject.activeSelf);
		}

		[Theory]
		[InlineData(false, true)]
		[InlineData(true, false)]
		public void LosingTheLastSquadEndsTheRunUnlessThePartsMakeAMinion(bool parts, bool defeat)
		{
			var gd = Save((0, "skeleton"));
			if (parts) gd.data.allItems.AddRange(new[] { "bones", "weapon", "rags", "skull" }.Select(sid => ItemGenerator.Generate(sid, 1)));
			gd.data.battleResultToMap = GameData.BATTLE_RESULT_DEFEAT;
			gd.data.idPrevRoom = 0;
			GlobalData.Instance().data.finishedLevels.Clear();
			RoomScene.WriteMap(1, "battle");

			var room = RoomScene.Open();

			Assert.False(room.alliesController.HasUnits());
			Assert.Equal(1, RoomScene.SavedMap().playerX);
			Assert.Equal(defeat, room.wl_image.gameObject.activeSelf);
			Assert.Equal(defeat ? "Your army is destroyed. Iratus returns to his slumber." : "", room.wl_text.text);
			Assert.Equal(defeat ? 1 : 0, GlobalData.Instance().data.finishedLevels.Count);
		}

		[Theory]
		[InlineData(0, 3, false)]
		[InlineData(0, 4, true)]
		[InlineData(2, 0, true)]
		public void TheRoomShowsVictoryAfterFourBattlesOnAFloorOrPastTheLastFloor(int floor, int fought, bool won)
		{
			var gd = Save((0, "skeleton"));
			gd.data.mapIndex = floor;
			GlobalData.Instance().data.maxFinishedDifficulty = GameDifficulty.NONE;
			RoomScene.WriteMap(fought, "");

			var room = RoomScene.Open();

			Assert.Equal(won, room.wl_image.gameObject.activeSelf);
			Assert.Equal(won ? GameDifficulty.Normal : GameDifficulty.NONE, GlobalData.Instance().data.maxFinishedDifficulty);
		}

		[Fact]
		public void GlobalBuffsAreShownInTheRoomAndTheManaBuffAddsTenAfterABattle()
		{
			var gd = Save((0, "skeleton"));
			gd.data.iratusBuffs.Add(new BuffSave { sid = "manaAfterBattleMore", battlesLast = 2 });
			gd.data.enemiesParty_De_Buffs.Add(new BuffSave { sid = "global_minusAttack", battlesLast = 1 });
			gd.data.battleResultToMap = GameData.BATTLE_RESULT_VICTORY;
			RoomScene.WriteMap(1, "battle");

			var room = RoomScene.Open();

			Assert.Equal("80/100", room.mana.text);
			var icons = room.globalBuffsParent.GetComponentsInChildren<CAUiPopupShowing>();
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
			if (result == GameData.BATTLE_RESULT_DEFEAT) gd.data.allUnits[0].Health = 0;
			gd.data.battleResultToMap = result;
			gd.data.idPrevRoom = 0;
			GLOBAL.Instance.currentItarusMana = mana;
			RoomScene.WriteMap(1, result == 0 ? "" : "battle");

			var room = RoomScene.Open();

			Assert.Equal(expected + "/100", room.mana.text);
		}

		[Fact]
		public void TheRosterShowsTheSavedMinionsAndAMoveToAnotherSquadIsSavedOnLeaving()
		{
			Save((0, "skeleton"), (1, "zombie"));
			var room = RoomScene.Open();
			var portraits = room.alliesController.GetComponentsInChildren<AllyPortrait>();
			Assert.Equal(new[] { "skeleton", "zombie" }.Concat(Enumerable.Repeat<string>(null, 14)), portraits.Select(p => p.unit?.sid));
			Assert.Equal("1", portraits[0].level.text);

			Drag(room, portraits[1], portraits[5]);
			Click(room.alliesController.squadChoosers[1]);
			Assert.Equal(new[] { "zombie" }, GLOBAL.Instance.UnitsForBattle.Select(u => u.sid));
			SceneManager.LoadScene("LoadingMenu");
			EngineLoop.Frames(2);

			var saved = Saved();
			Assert.Equal((null, "zombie", 1), (saved.allUnits[1].sid, saved.allUnits[5].sid, saved.squad));
		}

		[Fact]
		public void DroppingOnAMinionSwapsThemAndOnlySquadsWithMinionsCanBeChosen()
		{
			Save((0, "skeleton"), (4, "zombie"));
			var room = RoomScene.Open();
			var allies = room.alliesController;
			var portraits = allies.GetComponentsInChildren<AllyPortrait>();

			Drag(room, portraits[0], portraits[4]);
			Assert.Equal(("zombie", "skeleton"), (portraits[0].unit.sid, portraits[4].unit.sid));
			Click(allies.squadChoosers[2]);
			Assert.Equal(0, allies.SquadNum);
			Drag(room, portraits[0], portraits[9]);
			Assert.Equal(1, allies.SquadNum);
			Assert.Equal(new[] { "skeleton" }, GLOBAL.Instance.UnitsForBattle.Select(u => u.sid));
		}

		[Fact]
		public void OpeningATalentInTheTalentWindowSpendsItsCostUnlocksTheNextTierAndIsSaved()
		{
			var gd = Save((0, "skeleton"));
			var room = RoomScene.Open();
			room.OpenWindow(room.talants.gameObject);
			EngineLoop.Frame();
			foreach (var b in Object.FindObjectsOfType<CAUiTalantButton>()) b.GetComponent<Button>().onClick.AddListener(b.OnButton);
			Button Talant(string sid) => GameObject.Find("talant " + sid + "/Button").GetComponent<Button>();
			Assert.Equal("3", room.talants.textExpPoints.text);
			Assert.False(Talant("extraction").IsInteractable());

			Click(Talant("transmutation"));

			Assert.Equal("2", room.talants.textExpPoints.text);
			Assert.True(Talant("extraction").IsInteractable());
			Assert.Equal(new[] { "transmutation" }, Saved().openTalants);
			Assert.Equal(2, Saved().talantsPoint);
			gd.Load();
			Assert.True(gd.IsTalantOpen("transmutation"));
		}

		[Fact]
		public void ATalantNeedsMorePointsThanItsTierCostsTierPlusOneAndOpensOnce()
		{
			var gd = Save();
			gd.data.talantsPoint = 2;
			Assert.False(gd.TalantOpen("alchemyDoctorate"));
			gd.data.talantsPoint = 3;
			Assert.True(gd.TalantOpen("alchemyDoctorate"));
			Assert.Equal(0, gd.data.talantsPoint);
			gd.data.talantsPoint = 5;
			Assert.False(gd.TalantOpen("alchemyDoctorate"));
			Assert.Equal(5, gd.data.talantsPoint);
		}

		[Fact]
		public void ATalantCanBeOpenedAfterItsRequestsAndItsTreeTierFollowsTheHighestOpenTalant()
		{
			var gd = Save();
			gd.data.talantsPoint = 10;
			Assert.Equal((false, true, false), (gd.IsTalantCanBeOpen("extraction"), gd.IsTalantCanBeOpen("distillation"), gd.IsTalantCanBeOpen("nothing")));
			Assert.Equal(0, gd.GetTalantOpenTier("alchemy"));

			gd.TalantOpen("transmutation");
			Assert.True(gd.IsTalantCanBeOpen("extraction"));
			Assert.Equal((1, 0), (gd.GetTalantOpenTier("alchemy"), gd.GetTalantOpenTier("magic")));
			gd.TalantOpen("extraction");
			Assert.Equal(2, gd.GetTalantOpenTier("alchemy"));
		}
	}
}
