/*
 * Runs the transmutation craft mode. It uses the same talent trim, slot filling, validation and
 * auto-fill as Extraction. The difference is Create, which builds the recipe's product by copying
 * rarity and perks from one randomly chosen input. Init must run before UpdateWindowByBlueprint,
 * and UpdateWindowByBlueprint must run before the methods that read currentActiveRecipe.
 */
using Garvador.Battle;
using Garvador;
using Garvador.System;
using System.Collections.Generic;
using System.Linq;

namespace Iratus.GameMenu
{
    public class Transmutation : ICraftWindow
    {
        public const int BASE_NUM = 3;
        /// <summary>
        /// Resolved once, when the type is first initialised.
        /// </summary>
        public static readonly string DESCRIPTION = LocKit.Get("transmutationAppDesc", false).text;
        private List<Blueprint> blueprints;
        private Blueprint currentActiveRecipe;
        private Inventory inventory;
        private int neededItems;

        public void Init(BlueprintsWindows additionalWindows, CraftWindowController controller)
        {
            blueprints = JSONLoader.LoadBlueprints(CraftWindowController.Group.Transmutation);

            // Zero to two talents; each removes one recipe entry and lowers neededItems by one.
            int count = 0;
            if (GameData.Instance().IsTalantOpen("alchemyDoctorate")) count++;
            if (GameData.Instance().IsTalantOpen("darkIllumination")) count++;

            if (count > 0)
            {
                foreach (var blueprint in blueprints)
                {
                    // Same trim as in Extraction: each recipe loses one entry per unlocked
                    // talent.
                    System.Array.Resize(ref blueprint.items, blueprint.items.Length - count);
                }
            }
            inventory = UnityEngine.Object.FindObjectOfType<Inventory>();

            additionalWindows.alchemyWindow.SetTarget("Transmutation", count);
            additionalWindows.unitStatsWindow.gameObject.SetActive(false);
            additionalWindows.alchemyWindow.gameObject.SetActive(true);
            neededItems = BASE_NUM - count;

            controller.unitDesc.SetActive(false);
            controller.ShowBlueprints();
        }

        /// <summary>
        /// Picks one placed item at random. The product takes its rarity, which is the same for
        /// every input, and a shallow Clone of its perk array, so the product gets its own array
        /// rather than the input's.
        /// </summary>
        public bool Create(Item[] items)
        {
            if (!CanCreate(items)) return false;

            Item randomItem = items.Where(i => i != null).GetRandom();
            Item item = new Item
            {
                sid = currentActiveRecipe.sid,
                rare = randomItem.rare
            };
            if (randomItem.perks != null)
            {
                item.perks = randomItem.perks.Clone() as UnitPerk[];
            }
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("craft_transmutation"));
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("Using the alchemy table"));
            inventory.AddItem(item);
            return true;
        }

        public void FadeIn() { }

        /// <summary>
        /// Icons only: the name and description are passed as empty strings.
        /// </summary>
        public void SetBlueprints(UnitInScroll[] units)
        {
            int i = 0;
            foreach (UnitInScroll unit in units)
            {
                if (blueprints.Count > i && blueprints[i].isCraftable)
                    unit.SetTarget(SpritesLoader.LoadInventoryElem(blueprints[i].sid), false, SpritesLoader.LoadRareBG("1"), string.Empty, string.Empty, false);
                else
                    unit.SetPlace(SpritesLoader.LoadRareBG("1"));
                i++;
            }
        }

        /// <summary>
        /// Same placement rule as Extraction, but the bound check runs after advancing the index.
        /// Example: recipe [a,b] and slots [a,null,null]: a b goes into slot 1. With slots
        /// [a,b,null], a further item is refused because the loop breaks when the index reaches 2.
        /// </summary>
        public bool SetItem(Item item, Item[] items, ItemCell[] recipeItems)
        {
            Item foundNonEmptyItem = System.Array.Find(items, it => it != null);
            if (foundNonEmptyItem != null && foundNonEmptyItem.rare != item.rare) return false;
            int index = 0;
            foreach (Item item2 in items)
            {
                if (item2 == null && currentActiveRecipe.items[index] == item.sid)
                {
                    recipeItems[index].SetChoosen(SpritesLoader.LoadRareBG(item.rare.ToString()), item);
                    return true;
                }
                index++;
                if (currentActiveRecipe.items.Length <= index) break;
            }
            return false;
        }

        public void UpdateWindowByBlueprint(int blueprintIndex, ItemCell[] cells)
        {
            // Every later call reads this recipe, so this method must run before SetItem,
            // CanCreate, AutoBuild or Create.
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

        public bool IsAvalaible() => GameData.Instance().IsTalantOpen("transmutation");

        /// <summary>
        /// Order does not matter: the set [b,a] satisfies recipe [a,b].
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
        /// A partial set fixes the rarity. An empty set takes the highest rarity with enough items.
        /// null means no single rarity suffices.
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

            // Example: a recipe trimmed to 2 entries, with counts {3:1, 2:2}, chooses rarity 2 and
            // returns both rarity-2 items.
            Dictionary<int, int> dict = new Dictionary<int, int>();
            for (int j = Item.MAX_RARE; j >= 0; j--)
                dict[j] = 0;
            normalItems.ForEach(it => { dict[it.rare]++; });

            bool foundCompleteAmount = false;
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
        /// Filters the inventory to the active recipe's ids, so Init and UpdateWindowByBlueprint
        /// must have run.
        /// </summary>
        public void SetInventoryFilter(Inventory inventory) => inventory.SetRecipeFilter(true, currentActiveRecipe.items.ToList());

        /// <summary>
        /// Uses neededItems from Init, so the availability check matches the trimmed recipe length.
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
