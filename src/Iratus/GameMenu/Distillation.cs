/*
 * Upgrades items of one sid and one rarity into a new item of the next rarity. Init loads the
 * distillation blueprints and shortens every recipe by one entry for each of two open talents, so
 * four ingredients become three or two; neededItems gets the same count. UpdateWindowByBlueprint
 * sets currentActiveRecipe, which SetItem, CanCreate, Create, AutoBuild and SetInventoryFilter
 * read, so it must run before them. Create generates the upgraded item and adds it to the
 * inventory found in Init.
 */
using System.Collections.Generic;
using System.Linq;
using Garvador;
using Garvador.Battle;
using Garvador.System;

namespace Iratus.GameMenu
{
    public class Distillation : ICraftWindow
    {
        public const int BASE_NUM = 4;
        public static readonly string DESCRIPTION = LocKit.Get ("distillationAppDesc", false).text;

        /// <summary>
        /// Equals the trimmed recipe length, BASE_NUM minus the open talent count; it is read only
        /// by the craftability check in SelectActiveBlueprints.
        /// </summary>
        private int neededItems;
        private List<Blueprint> blueprints;
        private Blueprint currentActiveRecipe;
        private Inventory inventory;

        public void Init (BlueprintsWindows additionalWindows, CraftWindowController controller)
        {
            blueprints = JSONLoader.LoadBlueprints (CraftWindowController.Group.Distillation);

            int bonus_level = 0;

            if (GameData.Instance ().IsTalantOpen("alchemyDoctorate"))
            {
                bonus_level++;
            }

            if (GameData.Instance ().IsTalantOpen("darkIllumination"))
            {
                bonus_level++;
            }

            // Resize keeps the leading entries, so with both talents open a four-item recipe keeps
            // its first two.
            if(bonus_level > 0)
            {
                foreach (var bp in blueprints)
                {
                    // Each open talent removes one item from the recipe, bonus_level in total.
                    System.Array.Resize (ref bp.items, bp.items.Length - bonus_level);
                }
            }

            inventory = UnityEngine.Object.FindObjectOfType<Inventory> ();

            additionalWindows.alchemyWindow.SetTarget ("Distillation", bonus_level);
            additionalWindows.unitStatsWindow.gameObject.SetActive (false);
            additionalWindows.alchemyWindow.gameObject.SetActive (true);

            neededItems = BASE_NUM - bonus_level;

            controller.unitDesc.SetActive (false);
            controller.ShowBlueprints ();
        }

        public bool Create (Item[] items)
        {
            if (!CanCreate (items))
            {
                return false;
            }

            // The result takes the recipe's sid and a rarity one above items[0]; for example,
            // rarity-2 ingredients give a rarity-3 item. SetItem refuses items that are already at
            // MAX_RARE.
            Item item = ItemGenerator.Generate (currentActiveRecipe.sid, items[0].rare + 1);
            SoundManager.PlaySet (null, ISoundGiver.me.GetSound ("craft_transmutation"));
            SoundManager.PlaySet (null, ISoundGiver.me.GetSound ("Using the alchemy table"));

            inventory.AddItem (item);

            return true;
        }

        public void FadeIn () { }

        public void SetBlueprints (UnitInScroll[] items)
        {
            int i = 0;

            foreach(var item in items)
            {
                // Craftable blueprints show the item sprite on a rarity-1 background; other slots
                // show only that background.
                if (blueprints.Count > i && blueprints[i].isCraftable)
                {
                    item.SetTarget (
                        SpritesLoader.LoadInventoryElem (blueprints [i].sid),
                        false, SpritesLoader.LoadRareBG("1"), "", "", false);
                }
                else
                {
                    item.SetPlace (SpritesLoader.LoadRareBG("1"));
                }

                i++;
            }
        }

        public bool SetItem (Item item, Item[] items, ItemCell[] recipeItems)
        {
            if (item.rare == Item.MAX_RARE)
            {
                return false;
            }

            // The first placed item fixes the rarity that every later item must share.
            Item availableItem = System.Array.Find (items, it => it != null);

            if (availableItem != null && availableItem.rare != item.rare)
            {
                return false;
            }

            int index = 0;

            foreach (var i in items)
            {
                // An item goes only into an empty slot that lies within the trimmed recipe and
                // whose recipe entry has the same sid.
                if(i == null && index < currentActiveRecipe.items.Length && currentActiveRecipe.items[index] == item.sid)
                {
                    recipeItems [index].SetChoosen (SpritesLoader.LoadRareBG (item.rare.ToString ()), item);
                    return true;
                }

                index++;
            }

            return false;
        }

        public void UpdateWindowByBlueprint (int blueprintIndex, ItemCell[] cells)
        {
            currentActiveRecipe = blueprints [blueprintIndex];

            int i = 0;

            foreach (var cell in cells)
            {
                if (currentActiveRecipe.items.Length > i)
                {
                    cell.SetTarget (SpritesLoader.LoadRareBG("1"),
                        SpritesLoader.LoadRecipeInventoryElem (
                            currentActiveRecipe.items[i]),
                        SpritesLoader.LoadInventoryElem (currentActiveRecipe.items [i]));
                }
                else
                {
                    cell.Hide ();
                }
                i++;
            }
        }

        public bool IsAvalaible ()
        {
            return GameData.Instance ().IsTalantOpen ("distillation");
        }

        /// <summary>
        /// Each recipe entry must be matched by a separate placed item of that sid. Rarity is not
        /// checked here; SetItem keeps placed items to one rarity.
        /// </summary>
        public bool CanCreate (Item[] items)
        {
            List<Item> itemsList = items.ToList ();

            foreach (var item in currentActiveRecipe.items)
            {
                int index = itemsList.FindIndex (mi => mi != null && mi.sid == item);

                if (index == -1)
                {
                    return false;
                }

                itemsList.RemoveAt (index);
            }

            return true;
        }

        public List<Item> AutoBuild(Inventory inventory, ItemCell[] recipeItems)
        {
            List<Item> selectedItems = new List<Item> ();

            var filledCount = recipeItems.Count (r => r.item != null);

            var left = currentActiveRecipe.items.Length - filledCount;

            // Candidates are inventory items with the sid of the recipe's first entry.
            var invFiltered = inventory.Where (it => it.sid == currentActiveRecipe.items [0]).ToList();

            // With items already placed, the remainder must match their rarity. For example, a
            // three-item recipe with one item placed asks for two more of that rarity, or returns
            // null.
            if(filledCount > 0)
            {
                int neededRare = recipeItems.First (c => c.item != null).item.rare;

                var inventoryRareFiltered = invFiltered.Where (it => it.rare == neededRare);

                if (inventoryRareFiltered.Count() >= left)
                {
                    return inventoryRareFiltered.Take (left).ToList ();
                }

                return null;
            }

            // Counts candidates per rarity from MAX_RARE down to 0, then keeps only the highest
            // rarity with at least left items. For example, counts {2:1, 1:3} with left 3 choose
            // rarity 1.
            Dictionary<int, int> rareCounts = new Dictionary<int, int> ();

            for (int i = Item.MAX_RARE; i >= 0; i--)
            {
                rareCounts [i] = 0;
            }

            invFiltered.ForEach (it => rareCounts[it.rare]++ );
            bool found = false;
            for (int i = Item.MAX_RARE; i >= 0; i--)
            {
                if (rareCounts[i] >= left)
                {
                    found = true;
                    invFiltered.RemoveAll (it => it.rare != i);
                    break;
                }
            }

            // Takes the first left items of the chosen rarity; the result is null when no rarity
            // has enough.
            if (found)
            {
                for (int i = 0; i < left; i++)
                {
                    selectedItems.Add (invFiltered [i]);
                }
            }
            else
            {
                selectedItems = null;
            }

            return selectedItems;
        }

        public void SetInventoryFilter (Inventory inventory)
        {
            // Reads currentActiveRecipe, so this must run after a blueprint has been selected.
            inventory.SetRecipeFilter (true, currentActiveRecipe.items.ToList ());
        }

        public void SelectActiveBlueprints(UnitInScroll[] windows, List<Item> items)
        {
            int i = 0;

            foreach (var window in windows)
            {
                if (blueprints.Count > i && blueprints[i].isCraftable)
                {
                    // Craftability is judged from the blueprint's first item sid, the given items
                    // and neededItems, which matches the trimmed recipe length.
                    window.SetCraftable (CheckForAvalaibleRecipe.ContainsItemsOneRarity (blueprints[i].items[0], items, neededItems));
                }

                i++;
            }
        }
    }
}
