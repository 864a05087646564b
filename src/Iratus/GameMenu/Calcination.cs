/*
 * Turns a set of same-rarity items into mana. Init sets needed_items to three, minus one for each
 * of two open talents, and switches the side panel to the alchemy view. UpdateWindowByBlueprint
 * shows exactly that many empty cells and hides the rest. SetItem and AutoBuild fill those cells
 * with items of one rarity, and Create checks them with CanCreate before adding mana. Every later
 * method reads needed_items, so Init must run first.
 */
using System.Collections.Generic;
using System.Linq;
using Garvador;
using Garvador.System;
using UnityEngine;
using UIUnit = Garvador.UnitInScroll;

namespace Iratus.GameMenu
{
    public class Calcination : ICraftWindow
    {
        /// <summary>
        /// Starting slot count before talent reductions; with both talents open only one item is
        /// needed.
        /// </summary>
        public const int BASE_NUM = 3;
        public static readonly string DESCRIPTION = LocKit.Get ("calcinationAppDesc", false).text;

        /// <summary>
        /// Set only in Init to 3, 2 or 1, depending on how many of the two talents are open.
        /// </summary>
        private int needed_items;

        public void Init (BlueprintsWindows additionalWindows, CraftWindowController controller)
        {
            needed_items = BASE_NUM;

            int bonus_level = 0;

            if (GameData.Instance ().IsTalantOpen("alchemyDoctorate"))
            {
                bonus_level++;
            }

            if (GameData.Instance ().IsTalantOpen("darkIllumination"))
            {
                bonus_level++;
            }

            needed_items -= bonus_level;

            // Passes the same 0–2 reduction to the alchemy panel along with the mode name.
            additionalWindows.alchemyWindow.SetTarget ("Calcination", bonus_level);
            additionalWindows.unitStatsWindow.gameObject.SetActive (false);
            additionalWindows.alchemyWindow.gameObject.SetActive (true);

            controller.HideBlueprints ();
            controller.unitDesc.SetActive (false);
        }

        public bool Create (Item[] items)
        {
            if (!CanCreate (items))
            {
                return false;
            }

            SoundManager.PlaySet (null, ISoundGiver.me.GetSound ("craft_transmutation"));
            SoundManager.PlaySet (null, ISoundGiver.me.GetSound ("Using the alchemy table"));
            // Mana grows with the rarity of the first item: rarity 0 gives 10 and rarity 2 gives
            // 2*10+10 = 30. Only items[0] is read, because CanCreate has already required the
            // checked slots to share its rarity.
            GLOBAL.Instance.AddMana (items [0].rare * 10 + 10);
            // Refreshes the mana label right away as current/maximum, using the values after
            // AddMana.
            Object.FindObjectOfType<GameMenuUIController> ().mana.text = string.Format ("{0}/{1}", GLOBAL.Instance.currentItarusMana, GLOBAL.Instance.maximumItarusMana);
            return true;
        }

        public void FadeIn () {}

        public void SetBlueprints (UIUnit[] items) { }

        /// <summary>
        /// Fills the first empty slot only when the item matches the rarity of the items already
        /// placed; returns false when the needed_items slots are full.
        /// </summary>
        public bool SetItem (Item item, Item[] items, ItemCell[] recipeItems)
        {
            int i = 0;

            // The rarity of the first filled slot is the reference, so an empty set accepts an
            // item of any rarity.
            if (items.Any(_ => _ != null))
            {
                if (item.rare != items.First(_ => _ != null).rare)
                {
                    return false;
                }
            }

            foreach (var slot in items)
            {
                // Slots at or beyond needed_items are hidden cells and are never filled, even when
                // null.
                if (slot == null && i < needed_items)
                {
                    // The cell is first reset to the blank slot look, then marked chosen with a
                    // background for the item's rarity.
                    recipeItems [i].SetTarget (SpritesLoader.LoadRareBG ("1"), SpritesLoader.LoadInventoryElem ("slot"), SpritesLoader.LoadInventoryElem (item.sid));
                    recipeItems [i].SetChoosen (SpritesLoader.LoadRareBG (item.rare.ToString ()), item);
                    return true;
                }

                i++;
            }

            return false;
        }

        public void UpdateWindowByBlueprint (int blueprintIndex, ItemCell[] cells)
        {
            int i = 0;

            foreach (var cell in cells)
            {
                if (i < needed_items)
                {
                    cell.SetTarget (SpritesLoader.LoadRareBG ("1"), SpritesLoader.LoadInventoryElem ("slot"), SpritesLoader.LoadInventoryElem ("slot"));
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
            return GameData.Instance ().IsTalantOpen ("calcination");
        }

        /// <summary>
        /// Checks only the first needed_items slots: each must be non-null and share the rarity of
        /// items[0]. With needed_items 2 and rarities [1,1,3], the loop breaks after the second
        /// item and returns true, ignoring the third.
        /// </summary>
        public bool CanCreate (Item[] items)
        {
            int i = 0;
            if (items[0] == null)
            {
                return false;
            }

            var rare = items [0].rare;

            foreach (var item in items)
            {
                if (item == null || item.rare != rare)
                {
                    return false;
                }
                i++;
                if (i == needed_items)
                {
                    break;
                }
            }

            return true;
        }

        public List<Item> AutoBuild (Inventory inventory, ItemCell[] recipeItems)
        {
            // When something is already placed, only the remainder is fetched, matching its rarity
            // and skipping artefacts. For example, needed_items 3 with one rarity-2 item placed
            // asks for two more rarity-2 items, or returns null if fewer exist.
            var anyFilled = recipeItems.FirstOrDefault (s => s.item != null);

            if(anyFilled != null)
            {
                var count = needed_items - recipeItems.Count (c => c.item != null);

                var rare = anyFilled.item.rare;

                var haveOnRareItems = inventory.Where (i => i.rare == rare && !i.isArtefact);

                if(haveOnRareItems.Count() >= count)
                {
                    return haveOnRareItems.Take (count).ToList ();
                }

                return null;
            }

            // With nothing placed, non-artefact items are grouped by rarity and sorted ascending,
            // then scanned from the highest rarity down. The rarest group holding at least
            // needed_items items is chosen; if none does, the result is null.
            var inventoryGroup = inventory.Where (i => !i.isArtefact).GroupBy (i => i.rare).ToList();

            inventoryGroup.Sort ((g1, g2) => g1.First ().rare - g2.First ().rare);

            for(int i = inventoryGroup.Count - 1; i >= 0; i--)
            {
                if(inventoryGroup[i].Count() >= needed_items)
                {
                    return inventoryGroup[i].Take (needed_items).ToList ();
                }
            }

            return null;
        }

        public void SetInventoryFilter (Inventory inventory)
        {
            // Passes false and no item list, unlike the recipe-based windows, which pass true and
            // the current recipe's sids.
            inventory.SetRecipeFilter (false, null);
        }

        public void SelectActiveBlueprints (UIUnit[] windows, List<Item> items) {}
    }
}
