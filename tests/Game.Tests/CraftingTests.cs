using System.Collections.Generic;
using System.Linq;
using Garvador;
using Iratus.GameMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.CraftingScene;
using Group = Iratus.GameMenu.CraftWindowController.Group;

namespace Game.Tests
{
	/// <summary>The room's crafting jobs: the craft windows opened through CraftWindowController, parts moved
	/// from the inventory by click, drag or the Create button's auto-fill, and what Create makes.</summary>
	public class CraftingTests : EngineTest
	{
		[Fact]
		public void CreationTurnsThePlacedPartsIntoANewMinionInTheSave()
		{
			var s = Build(d => d.allItems.Add(new Item { sid = "heart", rare = 2 }));
			s.Open(Group.Creation);
			Assert.Equal(("Creation", "Fill"), (s.craft.windowName.text, s.CreateLabel));
			s.RightClick("rags");
			s.RightClick("heart", 2);
			s.RightClick("bones");
			s.RightClick("blood");
			Assert.Equal(new[] { "heart", "blood", "bones", "rags" }, s.InCells);
			Assert.Equal("Craft", s.CreateLabel);

			s.ClickCreate();
			Assert.True(EngineLoop.RunUntil(() => s.allies.GetSave()[4] != null && !s.drag.nowDrag, 300));
			s.menu.Save();
			var minion = GameData.Instance().data.allUnits[4];
			Assert.Equal("brideOfIratus", minion.sid);
			Assert.Equal(new[] { ("heart", 2), ("blood", 1), ("bones", 1), ("rags", 1) }, minion.items.Select(i => (i.sid, i.rare)));
			Assert.Equal(2, minion.GetLevel());
			Assert.Equal(13, GameData.Instance().data.allItems.Count);
			Assert.All(s.craft.recipeItems, c => Assert.Null(c.item));
		}

		[Fact]
		public void CreationWithAFullRosterKeepsThePartsInTheRecipe()
		{
			var s = Build(d => { for (int i = 4; i < 16; i++) d.allUnits[i] = UIUnit.CreateUnit("zombie", false, true); });
			s.Open(Group.Creation);
			foreach (var sid in new[] { "heart", "blood", "bones", "rags" }) s.RightClick(sid);
			s.ClickCreate();
			EngineLoop.Frames(60);
			Assert.Equal(new[] { "heart", "blood", "bones", "rags" }, s.InCells);
			Assert.Equal(1, s.allies.GetSave().Count(u => u.sid == "brideOfIratus"));
		}

		/// <summary>The first blueprint of each alchemy table: the Create button first fills the recipe from
		/// the inventory (the highest rarity with enough copies), then makes the result item.</summary>
		[Theory]
		[InlineData(Group.Transmutation, "bones", 3, "weapon", 3)]
		[InlineData(Group.Distillation, "ash", 4, "ash", 2)]
		[InlineData(Group.Extraction, "weapon", 3, "misericorde", 1)]
		public void AlchemyFillsTheRecipeThenMakesTheItemInTheSave(Group group, string part, int needed, string made, int madeRare)
		{
			var items = Items(part, 1, 4).Concat(Items(part, 3, group == Group.Transmutation ? needed : needed - 1)).Concat(Items("skull", 1, 4)).ToArray();
			var s = Build(d => d.allItems = items.ToList(), "transmutation", "distillation", "extraction");
			s.Open(group);
			s.ClickCreate();
			Assert.True(EngineLoop.RunUntil(() => s.InCells.Count(c => c != null) == needed && !s.drag.nowDrag, 300));
			Assert.Equal("Craft", s.CreateLabel);

			s.ClickCreate();
			s.menu.Save();
			var saved = GameData.Instance().data.allItems;
			Assert.Equal(1, saved.Count(i => i.sid == made && i.rare == madeRare && !items.Contains(i)));
			Assert.Equal(items.Length - needed + 1, saved.Count);
			Assert.All(s.craft.recipeItems, c => Assert.Null(c.item));
		}

		/// <summary>With no alchemy talent open, the room opens Calcination by force behind a notice; its
		/// Create button fills three parts of one rarity and burns them into mana.</summary>
		[Fact]
		public void CalcinationOpensWithoutTalentsAndBurnsPartsIntoMana()
		{
			var s = Build(d => d.allItems = Items("heart", 2, 3).Concat(Items("ash", 1, 4)).ToList());
			s.menu.OpenWindow(s.craft.gameObject);
			s.craft.OpenFirstAvalaibleResourceCraftWindow();
			Assert.Equal((Group.Calcination, "Calcination"), (s.craft.currentGroup, s.craft.windowName.text));
			Assert.Equal("Learn an alchemy talent to use this table.", GameObject.Find("modalDialog(Clone)/Text").GetComponent<Text>().text);

			s.ClickCreate();
			Assert.True(EngineLoop.RunUntil(() => s.InCells.Count(c => c != null) == 3 && !s.drag.nowDrag, 300));
			s.ClickCreate();
			Assert.Equal((40, "40/100"), (GLOBAL.Instance.currentItarusMana, s.menu.mana.text));
			Assert.Equal(0, s.Count("heart", 2));
		}

		[Fact]
		public void OpeningTheFirstAvailableTableFollowsTheOpenTalents()
		{
			var s = Build(null, "distillation");
			s.menu.OpenWindow(s.craft.gameObject);
			s.craft.OpenFirstAvalaibleResourceCraftWindow();
			Assert.Equal((Group.Distillation, "Distillation"), (s.craft.currentGroup, s.craft.windowName.text));
			Assert.Null(GameObject.Find("modalDialog(Clone)"));
		}

		[Fact]
		public void DraggingAPartOntoItsRecipeCellPlacesItAndElsewhereSendsItBack()
		{
			var s = Build();
			s.Open(Group.Creation);
			s.Drag(s.Cell("heart"), s.craft.recipeItems[2]);
			Assert.Equal(new string[4], s.InCells);
			Assert.Equal(2, s.Count("heart", 1));

			s.Drag(s.Cell("heart"), s.craft.recipeItems[0]);
			Assert.Equal(new[] { "heart", null, null, null }, s.InCells);
			Assert.Equal(1, s.Count("heart", 1));

			s.Drag(s.craft.recipeItems[0], s.Cells.Last());
			Assert.Equal(new string[4], s.InCells);
			Assert.Equal(2, s.Count("heart", 1));

			s.Drag(s.Cell("heart"), s.craft.recipeItems[0]);
			s.Click(s.craft.recipeItems[0]);
			Assert.Equal(new string[4], s.InCells);
			Assert.Equal(2, s.Count("heart", 1));
		}

		[Fact]
		public void DraggingAMinionOntoAnotherSwapsThemAndOntoAnEmptyPortraitMovesIt()
		{
			var s = Build();
			var portraits = s.allies.GetComponentsInChildren<AllyPortrait>();
			s.Drag(portraits[0], portraits[1]);
			Assert.Equal(new[] { "skeleton", "brideOfIratus", "zombie", "darkKnight" }, s.allies.GetSave().Take(4).Select(u => u.sid));
			s.Drag(portraits[1], portraits[6]);
			Assert.Equal(("brideOfIratus", null, 3), (s.allies.GetSave()[6].sid, s.allies.GetSave()[1], s.allies.GetPack(0).Count));
		}

		/// <summary>The recipe filter greys the parts the chosen blueprint (Bride, then Zombie) does not take;
		/// a rarity toggle hides the other rarities.</summary>
		[Fact]
		public void InventoryGreysPartsOutsideTheRecipeAndShowsOnlyTheChosenRarity()
		{
			var s = Build(d => d.allItems = new List<Item> { new Item { sid = "heart", rare = 2 }, new Item { sid = "ash", rare = 2 }, new Item { sid = "heart" }, new Item { sid = "ash" } });
			s.Open(Group.Creation);
			var two = GameObject.Find("Rarity/2").GetComponent<Toggle>();
			two.OnPointerClick(new PointerEventData(EventSystem.current));
			Assert.Equal(new[] { ("ash", 2, false), ("heart", 2, true) }, s.Shown);
			two.OnPointerClick(new PointerEventData(EventSystem.current));
			Assert.Equal(new[] { ("ash", 2, false), ("heart", 2, true), ("ash", 1, false), ("heart", 1, true) }, s.Shown);

			s.craft.GetComponentsInChildren<UnitInScroll>()[2].button.OnPointerClick(new PointerEventData(EventSystem.current));
			Assert.Equal(new[] { ("ash", 2, true), ("heart", 2, true), ("ash", 1, true), ("heart", 1, true) }, s.Shown);
		}

		/// <summary>What each window lets into its cells when the inventory hands it a part (a click or the
		/// auto-fill), with alchemyDoctorate shortening the alchemy recipes by one.</summary>
		[Fact]
		public void RecipeCellsTakeOnlyTheirPartsAtOneRarity()
		{
			var s = Build(null, "transmutation", "distillation", "alchemyDoctorate");
			bool Put(string sid, int rare = 1) => s.craft.TrySetItem(new Item { sid = sid, rare = rare });

			s.Open(Group.Creation);
			Assert.Equal((false, true, false), (Put("ash"), Put("heart"), Put("heart")));

			s.Open(Group.Transmutation);
			Assert.Equal((true, false, true, false), (Put("bones"), Put("bones", 2), Put("bones"), Put("bones")));
			Assert.Equal("Craft", s.CreateLabel);

			s.Open(Group.Distillation);
			Assert.Equal((false, true, true, true, false), (Put("ash", 4), Put("ash"), Put("ash"), Put("ash"), Put("ash")));

			s.craft.OpenCraftWindow((int)Group.Calcination, true);
			Assert.Equal((true, false, true, false), (Put("bones", 2), Put("ash"), Put("skull", 2), Put("skull", 2)));
			Assert.Equal(new[] { "bones", "skull", null, null }, s.InCells);
		}

		[Fact]
		public void MinionRecipesNeedADistinctPartPerSlotAndAlchemyOneRarity()
		{
			var knight = JSONLoader.LoadBlueprints(Group.Creation).Find(b => b.sid == "darkKnight");
			List<Item> Parts(params string[] sids) => sids.Select(sid => new Item { sid = sid }).ToList();
			var armor = new Item { sid = "armor" };
			Assert.False(knight.CanCraftMinion(Parts("armor", "weapon", "skull", "bones")));
			Assert.False(knight.CanCraftMinion(new List<Item> { armor, armor, new Item { sid = "weapon" }, new Item { sid = "skull" } }));
			Assert.True(knight.CanCraftMinion(Parts("bones", "armor", "skull", "weapon", "armor")));
			Assert.True(CheckForAvalaibleRecipe.CanCraftAnyMinion(Parts("bones", "ash", "heart", "ash")));
			Assert.False(CheckForAvalaibleRecipe.CanCraftAnyMinion(Parts("bones", "ash", "heart", "rags")));

			Assert.False(CheckForAvalaibleRecipe.ContainsItemsOneRarity("ash", Items("ash", 1, 2).Concat(Items("ash", 2, 1)).ToList(), 3));
			Assert.True(CheckForAvalaibleRecipe.ContainsItemsOneRarity("ash", Items("ash", 2, 3).ToList(), 3));
		}
	}
}
