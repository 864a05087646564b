/*
 * Inventory checks for crafting: whether a blueprint's required item sids can all be covered by
 * distinct items, and whether enough items of one sid share a rarity. CanCraftAnyMinion runs the
 * first check over every craftable creation blueprint.
 */
using System.Collections.Generic;
using Garvador;
using UnityEngine;

namespace Iratus.GameMenu
{
    public static class CheckForAvalaibleRecipe
    {
        /// <summary>
        /// Greedy matching: each inventory item takes the first free slot whose sid matches, and no
        /// item object fills two slots. The result is true as soon as every slot is filled. For
        /// blueprint {a,a,b} and items a1, b1, a2: a1 takes slot 0, b1 slot 2, a2 slot 1, which
        /// gives true. A blueprint with no items returns false.
        /// </summary>
        public static bool CanCraftMinion(this Blueprint blueprint, List<Item> items)
        {
            var checkedItems = new Item[blueprint.items.Length];
            foreach (var item in items)
            {
                for (var i = 0; i < checkedItems.Length; i++)
                {
                    // Array.Find compares by reference, so two distinct Item objects with the same
                    // sid count separately.
                    if (item.sid == blueprint.items[i] && checkedItems[i] == null && System.Array.Find(checkedItems, it => (object)it == (object)item) == null)
                    {
                        var completed = true;
                        checkedItems[i] = item;
                        for (var j = 0; j < checkedItems.Length; j++)
                        {
                            if (checkedItems[j] == null)
                            {
                                completed = false;
                                break;
                            }
                        }
                        if (completed)
                            return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Keeps one counter per rarity 1–3, at index rare − 1, and skips rarity 4. The result is
        /// true once any counter reaches neededCount. With neededCount 2 and matching rarities 1,
        /// 2, 1, the third item makes count[0] equal 2. A rarity of 0 or above 4 falls outside the
        /// array and throws.
        /// </summary>
        public static bool ContainsItemsOneRarity(string sid, List<Item> items, int neededCount)
        {
            var count = new int[3];
            foreach (var item in items)
            {
                if (item.sid == sid)
                {
                    if (item.rare != 4)
                    {
                        var index = item.rare - 1;
                        count[index]++;
                        if (count[index] >= neededCount)
                            return true;
                    }
                }
            }
            return false;
        }

        public static bool CanCraftAnyMinion(List<Item> inventory)
        {
            var list = JSONLoader.LoadBlueprints(CraftWindowController.Group.Creation);
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i].isCraftable)
                {
                    if (CanCraftMinion(list[i], inventory))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
