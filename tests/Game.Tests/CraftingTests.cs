using System.Collections.Generic;
using System.Linq;
using Garvador;
using Iratus;
using Iratus.GameMenu;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Group = Iratus.GameMenu.CraftWindowController.Group;

namespace Game.Tests
{
	/// <summary>The room's crafting jobs on the Player's "main" scene: the craft windows opened by the room's buttons, parts
	/// moved from the inventory by right-click, drag or the Create button's auto-fill, and what Create makes.</summary>
	public class CraftingTests : EngineTest
	{
		static GameMenuUIController menu;
		static CraftWindowController Craft => menu.craftWindow;
		static Inventory Inventory => menu.inventory;

		public CraftingTests() => Main.Boot();

		static void Do(string command) => Main.Do(command);

		/// <summary>A Normal save with the starting squad and parts (changed by <paramref name="edit"/>), 10 of 100 mana and the
		/// given talents open; then the room.</summary>
		static void Open(System.Action<SaveData> edit = null, params string[] talents)
		{
			var gd = Main.Save();
			edit?.Invoke(gd.data);
			gd.data.talantsPoint = 100;
			foreach (var talent in talents) gd.TalantOpen(talent);
			GLOBAL.Instance.currentItarusMana = 10;
			menu = Main.Open();
		}

		/// <summary>Opens a table: the portal for Creation, the alchemy table then its tab for the others.</summary>
		static void Table(Group group)
		{
			if (group == Group.Creation) { Do("click Creation"); return; }
			if (GameObject.Find("AlchemyTables") == null) Do("click Alchemy");
			Do("click AlchemyTables/" + group);
		}

		static InventoryElemSetter[] Cells => Inventory.GetComponentsInChildren<InventoryElemSetter>();
		static string Cell(string sid, int rare = 1) => "Cell(Clone)#" + (System.Array.FindIndex(Cells, c => c.item != null && c.item.sid == sid && c.item.rare == rare) + 1);
		/// <summary>The parts the inventory grid shows, in order, and whether each is drawn bright (not greyed).</summary>
		static (string, int, bool)[] Shown => Cells.Where(c => c.item != null).Select(c => (c.item.sid, c.item.rare, c.elemImage.color == Color.white)).ToArray();
		static string[] InCells => Craft.recipeItems.Select(c => c.item?.sid).ToArray();
		static string CreateLabel => Main.Text("Create/Text");
		static int Count(string sid, int rare) => Inventory.currentItems.Count(i => i.sid == sid && i.rare == rare);
		static IEnumerable<Item> Items(string sid, int rare, int count) => Enumerable.Range(0, count).Select(_ => new Item { sid = sid, rare = rare });

		[Fact]
		public void CreationTurnsThePlacedPartsIntoANewMinionInTheSave()
		{
			Open(d => d.allItems.Add(new Item { sid = "heart", rare = 2 }));
			Table(Group.Creation);
			Assert.Equal(("Creation", "Fill"), (Main.Text("Title"), CreateLabel));
			foreach (var (sid, rare) in new[] { ("rags", 1), ("heart", 2), ("bones", 1), ("blood", 1) }) Do("rclick " + Cell(sid, rare));
			Assert.Equal(new[] { "heart", "blood", "bones", "rags" }, InCells);
			Assert.Equal("Craft", CreateLabel);

			Do("click Create");
			Do("frames 60");
			Do("click OpenMap");
			var minion = Main.Saved().allUnits[4];
			Assert.Equal("brideOfIratus", minion.sid);
			Assert.Equal(new[] { ("heart", 2), ("blood", 1), ("bones", 1), ("rags", 1) }, minion.items.Select(i => (i.sid, i.rare)));
			Assert.Equal(2, minion.GetLevel());
			Assert.Equal(13, Main.Saved().allItems.Count);
			Assert.Equal("avatar_bride_of_iratus", Main.Sprite("Ally5"));
		}

		[Fact]
		public void CreationWithAFullRosterKeepsThePartsInTheRecipe()
		{
			Open(d => { for (int i = 4; i < 16; i++) d.allUnits[i] = UIUnit.CreateUnit("zombie", false, true); });
			Table(Group.Creation);
			foreach (var sid in new[] { "heart", "blood", "bones", "rags" }) Do("rclick " + Cell(sid));
			Do("click Create");
			Do("frames 60");
			Assert.Equal(new[] { "heart", "blood", "bones", "rags" }, InCells);
			Assert.Equal(1, menu.alliesController.GetSave().Count(u => u?.sid == "brideOfIratus"));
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
			Open(d => d.allItems = items.ToList(), "transmutation", "distillation", "extraction");
			Table(group);
			Do("click Create");
			Do("frames 30");
			Assert.Equal((needed, "Craft"), (InCells.Count(c => c != null), CreateLabel));

			Do("click Create");
			Do("click OpenMap");
			var saved = Main.Saved().allItems;
			Assert.Equal(1, saved.Count(i => i.sid == made && i.rare == madeRare && !items.Any(it => it.sid == i.sid && it.rare == i.rare)));
			Assert.Equal(items.Length - needed + 1, saved.Count);
			Assert.All(Craft.recipeItems, c => Assert.Null(c.item));
		}

		/// <summary>With no alchemy talent open, the alchemy table opens Calcination by force behind a notice; its
		/// Create button fills three parts of one rarity and burns them into mana.</summary>
		[Fact]
		public void CalcinationOpensWithoutTalentsAndBurnsPartsIntoMana()
		{
			Open(d => d.allItems = Items("heart", 2, 3).Concat(Items("ash", 1, 4)).ToList());
			Do("click Alchemy");
			Assert.Equal((Group.Calcination, "Calcination"), (Craft.currentGroup, Main.Text("Title")));
			Assert.Equal("Learn an alchemy talent to use this table.", Main.Text("modalDialog(Clone)/Text"));
			Assert.False(GameObject.Find("AlchemyTables/Transmutation").GetComponent<Button>().IsInteractable());

			Do("click Create");
			Do("frames 30");
			Do("click Create");
			Assert.Equal((40, "40/100"), (GLOBAL.Instance.currentItarusMana, Main.Text("Mana")));
			Assert.Equal(0, Count("heart", 2));
		}

		[Theory]
		[InlineData("distillation", Group.Distillation)]
		[InlineData("calcination", Group.Calcination)]	// a talent of the shipped tree, without which Calcination stays behind its notice
		public void OpeningTheAlchemyTableShowsTheFirstTableWhoseTalentIsOpen(string talent, Group table)
		{
			Open(null, talent);
			Do("click Alchemy");
			Assert.Equal((table, table.ToString()), (Craft.currentGroup, Main.Text("Title")));
			Assert.Null(GameObject.Find("modalDialog(Clone)"));
		}

		[Fact]
		public void DraggingAPartOntoItsRecipeCellPlacesItAndElsewhereSendsItBack()
		{
			Open();
			Table(Group.Creation);
			Do("drag " + Cell("heart") + " Ingredient(Clone)#3");
			Assert.Equal(new string[4], InCells);
			Assert.Equal(2, Count("heart", 1));

			Do("drag " + Cell("heart") + " Ingredient(Clone)#1");
			Assert.Equal(new[] { "heart", null, null, null }, InCells);
			Assert.Equal(1, Count("heart", 1));

			Do("drag Ingredient(Clone)#1 Cell(Clone)#" + Cells.Length);
			Assert.Equal(new string[4], InCells);
			Assert.Equal(2, Count("heart", 1));

			Do("drag " + Cell("heart") + " Ingredient(Clone)#1");
			Do("click Ingredient(Clone)#1");
			Assert.Equal(new string[4], InCells);
			Assert.Equal(2, Count("heart", 1));
		}

		/// <summary>The recipe filter greys the parts the chosen blueprint (Bride, then Zombie) does not take; a rarity
		/// toggle hides the other rarities, a kind toggle the other kinds.</summary>
		[Fact]
		public void InventoryGreysPartsOutsideTheRecipeAndShowsOnlyTheChosenRarityOrKind()
		{
			Open(d => d.allItems = new List<Item> { new Item { sid = "heart", rare = 2 }, new Item { sid = "ash", rare = 2 }, new Item { sid = "heart" }, new Item { sid = "ash" } });
			Table(Group.Creation);
			Do("click Rarity/2");
			Assert.Equal(new[] { ("ash", 2, false), ("heart", 2, true) }, Shown);
			Do("click Rarity/2");
			Assert.Equal(new[] { ("ash", 2, false), ("heart", 2, true), ("ash", 1, false), ("heart", 1, true) }, Shown);
			Do("click Kinds/ash");
			Assert.Equal(new[] { ("ash", 2, false), ("ash", 1, false) }, Shown);
			Do("click Kinds/ash");

			Do("click Blueprint(Clone)#3");
			Assert.Equal(new[] { ("ash", 2, true), ("heart", 2, true), ("ash", 1, true), ("heart", 1, true) }, Shown);
		}

		/// <summary>What each window lets into its cells when the inventory hands it a part (a click or the
		/// auto-fill), with alchemyDoctorate shortening the alchemy recipes by one.</summary>
		[Fact]
		public void RecipeCellsTakeOnlyTheirPartsAtOneRarity()
		{
			Open(null, "transmutation", "distillation", "alchemyDoctorate");
			bool Put(string sid, int rare = 1) => Craft.TrySetItem(new Item { sid = sid, rare = rare });

			Table(Group.Creation);
			Assert.Equal((false, true, false), (Put("ash"), Put("heart"), Put("heart")));

			Table(Group.Transmutation);
			Assert.Equal((true, false, true, false), (Put("bones"), Put("bones", 2), Put("bones"), Put("bones")));
			Assert.Equal("Craft", CreateLabel);

			Table(Group.Distillation);
			Assert.Equal((false, true, true, true, false), (Put("ash", 4), Put("ash"), Put("ash"), Put("ash"), Put("ash")));

			Craft.OpenCraftWindow((int)Group.Calcination, true);
			Assert.Equal((true, false, true, false), (Put("bones", 2), Put("ash"), Put("skull", 2), Put("skull", 2)));
			Assert.Equal(new[] { "bones", "skull", null, null }, InCells);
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
