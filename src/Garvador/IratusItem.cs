/*
 * Keeps a fixed catalog of Iratus item sids grouped by slot type and builds IratusItem instances
 * from it. GetItemType maps a sid back to its group. The parameterless GetRandomItem reads the
 * saved game data so that it offers only catalog sids the player does not already hold.
 * Consumables of type Item are the exception and stay on offer even when owned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garvador
{
    [Serializable]
    public class IratusItem : Item
    {
        public enum Type
        {
            Null,
            Weapon,
            Armor,
            Amulet,
            Ring,
            Item
        }

        /// <summary>
        /// Catalog of every known sid per type. Null has no entry here, so an indexer lookup by
        /// Null throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Type, List<string>> artefacts =
            new Dictionary<Type, List<string>>
            {
                {
                    Type.Weapon,
                    new List<string> {"hatchet", "lancet", "hook"}
                },
                {
                    Type.Armor,
                    new List<string> {"archmage_robes", "undertakers_clothes"}
                },
                {
                    Type.Item,
                    new List<string> {"mana_crystal", "no_retreat_order", "book_of_wisdom", "purse_of_gold", "fetters_of_war"}
                },
                {
                    Type.Amulet,
                    new List<string> {"maddening_amulet", "perfection_amulet"}
                },
                {
                    Type.Ring,
                    new List<string> {"smoking_bands", "spiked_rings", "imprisoned_souls"}
                }
            };


        public static List<string> ITEMS
        {
            get
            {
                // A new list is built on each read, so callers may change it without touching the
                // catalog.
                var list = new List<string>();
                foreach (var items in artefacts.Values)
                    list.AddRange(items);
                return list;
            }
        }

        public Type type;

        public static Type GetItemType(string sid)
        {
            // When no group holds the sid, FirstOrDefault yields a default pair whose Key is Null,
            // the enum's zero value.
            return artefacts.FirstOrDefault(_pair => _pair.Value.Contains(sid)).Key;
        }

        public static IratusItem GetRandomItem(Type type)
        {
            // The type must have a catalog entry. Random.Range with int bounds excludes the
            // maximum, so for Weapon with three sids the index is 0, 1 or 2.
            var items = artefacts[type];
            return new IratusItem {sid = items[UnityEngine.Random.Range(0, items.Count)], type = type};
        }

        public static IratusItem GetRandomItem()
        {
            var itemsSids = GameData.Instance().data.allItems.Where(it => it is IratusItem).Select(it => it.sid).ToList();
            itemsSids.AddRange(GameData.Instance()
                .data.equipedItems.Select(it => it.sid));

            // Owned consumables are dropped from the owned list so they stay eligible and can be
            // rolled again.
            itemsSids.RemoveAll(i => artefacts[Type.Item].Contains(i));

            var viewedItems = new List<string>();
            foreach (var pair in artefacts)
                foreach (var value in pair.Value)
                    if (!itemsSids.Contains(value)) viewedItems.Add(value);

            // When no candidate is left, a fresh IratusItem with default fields is returned
            // instead of null.
            if (viewedItems.Count == 0) return new IratusItem();

            // GetRandom picks the candidate; its type is then looked up from the catalog by sid.
            var item = viewedItems.GetRandom();
            var iratusItem = new IratusItem {sid = item, type = GetItemType(item)};
            return iratusItem;
        } 

        public override string GetDescrition()
        {
            return System.LocKit.Get(sid + "_desc").text;
        }

        public override string GetHeader()
        {
            return System.LocKit.Get(sid).text;
        }

        public override string GetDump()
        {
            return sid + "/" + type;
        }
    }
}
