/*
 * Runs the extraction craft mode. It loads the extraction blueprints, trims them by unlocked
 * talents, fills recipe cells as the player places items, and turns a complete set into one
 * generated item. Init must run first. UpdateWindowByBlueprint then sets currentActiveRecipe,
 * which SetItem, CanCreate, AutoBuild, SetInventoryFilter and Create all read. Placed items must
 * share one rarity, and AutoBuild draws candidates only from the recipe's first item id.
 */
using Garvador.Battle;
using Garvador;
using Garvador.System;
using System.Collections.Generic;
using System.Linq;

namespace Iratus.GameMenu
{
    public class Extraction : ICraftWindow
    {
        /// <summary>
        /// Ingredient count before talents. neededItems is this minus one per unlocked talent,
        /// giving 3, 2 or 1.
        /// </summary>
        public const int BASE_NUM = 3;
        /// <summary>
        /// Resolved once, when the type is first initialised, and not refreshed afterwards.
        /// </summary>
        public static readonly string DESCRIPTION = LocKit.Get("extractionAppDesc", false).text;
        private List<Blueprint> blueprints;
        private Blueprint currentActiveRecipe;
        private Inventory inventory;
        private int neededItems;

        public void Init(BlueprintsWindows additionalWindows, CraftWindowController controller)
        {
            blueprints = JSONLoader.LoadBlueprints(CraftWindowController.Group.Extraction);

            // count is the number of unlocked ingredient-reducing talents, from 0 to 2. It drives
            // the recipe trim, the alchemy window target and neededItems.
            int count = 0;
            if (GameData.Instance().IsTalantOpen("alchemyDoctorate")) count++;
            if (GameData.Instance().IsTalantOpen("darkIllumination")) count++;

            if (count > 0)
            {
                foreach (var blueprint in blueprints)
                {
                    // Each unlocked talent drops that many entries from the end of every
                    // recipe, so with both talents a recipe of 3 keeps only its first entry.
                    // The resize runs for either talent, so the recipes always match the count.
                    System.Array.Resize(ref blueprint.items, blueprint.items.Length - count);
                }
            }
            inventory = UnityEngine.Object.FindObjectOfType<Inventory>();

            additionalWindows.alchemyWindow.SetTarget("Extraction", count);
            additionalWindows.unitStatsWindow.gameObject.SetActive(false);
            additionalWindows.alchemyWindow.gameObject.SetActive(true);
            neededItems = BASE_NUM - count;

            controller.unitDesc.SetActive(false);
            controller.ShowBlueprints();
        }

        /// <summary>
        /// Checks the set with CanCreate, then generates the recipe's product at the rarity of
        /// items[0]. Because SetItem admits only one rarity, any placed item would give the same
        /// value.
        /// </summary>
        public bool Create(Item[] items)
        {
            if (!CanCreate(items)) return false;

            Item item = ItemGenerator.Generate(currentActiveRecipe.sid, items[0].rare);
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("craft_transmutation"));
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("Using the alchemy table"));
            inventory.AddItem(item);
            return true;
        }

        public void FadeIn() { }

        /// <summary>
        /// Pairs display slots with blueprints by index. Slots beyond the list, or slots for
        /// non-craftable blueprints, get only the placeholder background. Here the localised name
        /// and description are passed.
        /// </summary>
        public void SetBlueprints(UnitInScroll[] items)
        {
            int i = 0;
            foreach (UnitInScroll unit in items)
            {
                if (blueprints.Count > i && blueprints[i].isCraftable)
                    unit.SetTarget(SpritesLoader.LoadInventoryElem(blueprints[i].sid), true, SpritesLoader.LoadRareBG("1"), LocKit.Get(blueprints[i].sid, false).text, Item.GetDescription(blueprints[i].sid), false);
                else
                    unit.SetPlace(SpritesLoader.LoadRareBG("1"));
                i++;
            }
        }

        /// <summary>
        /// Puts the item into the first empty slot whose recipe entry has the same id. The item is
        /// rejected if its rarity differs from an item already placed. Example: recipe [a,a] and
        /// slots [x,null], where x has rarity 2. An a of rarity 2 goes into slot 1, while an a of
        /// rarity 1 is refused.
        /// </summary>
        public bool SetItem(Item item, Item[] items, ItemCell[] recipeItems)
        {
            Item foundNonEmptyItem = System.Array.Find(items, it => it != null);
            if (foundNonEmptyItem != null && foundNonEmptyItem.rare != item.rare) return false;
            int index = 0;
            foreach (Item item2 in items)
            {
                // The bound check stops at the trimmed recipe length, so slots past it never take
                // an item.
                if (index < currentActiveRecipe.items.Length && item2 == null && currentActiveRecipe.items[index] == item.sid)
                {
                    recipeItems[index].SetChoosen(SpritesLoader.LoadRareBG(item.rare.ToString()), item);
                    return true;
                }
                index++;
            }
            return false;
        }

        /// <summary>
        /// Sets the active recipe for every later call and shows one cell per recipe entry, hiding
        /// the rest. After a talent trim, fewer cells are visible.
        /// </summary>
        public void UpdateWindowByBlueprint(int blueprintIndex, ItemCell[] cells)
        {
            currentActiveRecipe = blueprints[blueprintIndex];
            int j = 0;
            foreach (ItemCell cell in cells)
            {
                if (currentActiveRecipe.items.Length > j)
                    cell.SetTarget(SpritesLoader.LoadRareBG("1"), SpritesLoader.LoadRecipeInventoryElem(currentActiveRecipe.items[j]), SpritesLoader.LoadInventoryElem(currentActiveRecipe.items[j]));
                else
                    cell.Hide();
                j++;
            }
        }

        public bool IsAvalaible() => GameData.Instance().IsTalantOpen("extraction");

        /// <summary>
        /// Multiset check: each recipe entry must consume a distinct matching item, which is
        /// removed from a working copy. This keeps one item from satisfying two entries. Example:
        /// recipe [a,a] with items [a,null,b] fails on the second a.
        /// </summary>
        public bool CanCreate(Item[] items)
        {
            var lit = items.ToList();
            foreach (string requiredItem in currentActiveRecipe.items)
            {
                int rem = lit.FindIndex(mi => mi != null && mi.sid == requiredItem);
                if (rem == -1) return false;
                lit.RemoveAt(rem);
            }
            return true;
        }

        /// <summary>
        /// Suggests items to complete the recipe, taken from inventory items with the first recipe
        /// id. If some cells are already filled, it keeps their rarity and covers only the
        /// remaining count. Otherwise it picks the highest rarity that alone can cover the whole
        /// recipe. It returns null when no single rarity has enough.
        /// </summary>
        public List<Item> AutoBuild(Inventory inventory, ItemCell[] recipeItems)
        {
            List<Item> listOfItems = new List<Item>();
            int filledCount = recipeItems.Count(r => r.item != null);
            int totalItemsNeeded = currentActiveRecipe.items.Length - filledCount;

            var normalItems = inventory.Where(it => it.sid == currentActiveRecipe.items[0]).ToList();
            if (filledCount > 0)
            {
                int neededRare = recipeItems.First(c => c.item != null).item.rare;
                var sameRareItems = normalItems.Where(it => it.rare == neededRare);
                if (sameRareItems.Count() >= totalItemsNeeded)
                {
                    return sameRareItems.Take(totalItemsNeeded).ToList();
                }
                return null;
            }

            // The dictionary is pre-filled only for rarities from 0 to MAX_RARE, so every
            // candidate's rarity must fall in that range.
            Dictionary<int, int> dict = new Dictionary<int, int>();
            for (int j = Item.MAX_RARE; j >= 0; j--)
                dict[j] = 0;
            normalItems.ForEach(it => { dict[it.rare]++; });

            bool foundCompleteAmount = false;
            // Scanning from the top picks the best rarity. Example: needing 3 with counts {2:1,
            // 1:4, 0:5} selects rarity 1, keeps only those items, and takes the first three.
            for (int i = Item.MAX_RARE; i >= 0; i--)
            {
                if (dict[i] >= totalItemsNeeded)
                {
                    foundCompleteAmount = true;
                    normalItems.RemoveAll(it => it.rare != i);
                    break;
                }
            }
            if (foundCompleteAmount)
            {
                for (int i = 0; i < totalItemsNeeded; i++)
                {
                    listOfItems.Add(normalItems[i]);
                }
            }
            else
                listOfItems = null;

            return listOfItems;
        }
        /// <summary>
        /// Limits the inventory view to the ids of the active recipe.
        /// </summary>
        public void SetInventoryFilter(Inventory inventory) => inventory.SetRecipeFilter(true, currentActiveRecipe.items.ToList());

        /// <summary>
        /// Marks each craftable blueprint by whether items hold neededItems of its first ingredient
        /// in one rarity. neededItems is set in Init, so it matches the trimmed recipes.
        /// </summary>
        public void SelectActiveBlueprints(UnitInScroll[] windows, List<Item> items)
        {
            int i = 0;
            foreach (UnitInScroll window in windows)
            {
                if (blueprints.Count > i && blueprints[i].isCraftable)
                {
                    window.SetCraftable(CheckForAvalaibleRecipe.ContainsItemsOneRarity(blueprints[i].items[0], items, neededItems));
                }
                i++;
            }
        }
    }
}
