/*
 * Builds analytics events as key/value dictionaries for item generation, battle results, talent
 * picks and minion crafting. Every event goes through SendLog, which here only writes a debug
 * line. Item events summarise the generated items twice: counts per rarity, and per-sid counts
 * over the regular, artefact and Iratus item lists, split into three slices. All values are
 * converted to strings before they are added.
 */
namespace Garvador
{
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Garvador;
    using global::System;
    using UnityEngine;

    public class ALog
    {
        public static bool sendStats = false;
        public static void SendItemsGenerate(Item[] _items) {
            var items_rareness = GetItemsByRarity(_items);
            var item_counts_by_type = GetItemsByType(_items);
            var ev = new Dictionary<string, object> {
                { "items rarity", "" + items_rareness },
                { "items counts", "" + item_counts_by_type[0] },
                { "artefacts count", "" + item_counts_by_type[1] },
                { "Iratus items count", "" + item_counts_by_type[2] }
            };
            // Raw data is each item's dump joined with "; ", for example "a; b; c" for three
            // items.
            var raw_data = string.Join("; ", _items.Select(i => i.GetDump()).ToArray());
            ev.Add("raw data", "" + raw_data);
            // The event name carries the current map index from the saved game data.
            var cur_level = GameData.Instance().data.mapIndex;
            var event_name = string.Format("Items {0} level", cur_level);
            SendLog(event_name, ev);
        }

        public static void SendBattleResult(int _Level, int _levelProgress, int _win, int _deadMonster, int _deadEnemy, string[] _partyPlayer, string[] _partyEnemy) {
            var ev = new Dictionary<string, object> {
                { "level progress", "" + _levelProgress },
                { "win", "" + _win },
                { "dead monster", "" + _deadMonster },
                { "dead enemy", "" + _deadEnemy }
            };
            // Party members are joined with single spaces; an empty array gives an empty string.
            string party_player = string.Empty;
            foreach (var hp in _partyPlayer) {
                if (party_player != string.Empty) {
                    party_player += " ";
                }
                party_player += hp;
            }
            string party_enemy = string.Empty;
            foreach (var hp in _partyEnemy) {
                if (party_enemy != string.Empty) {
                    party_enemy += " ";
                }
                party_enemy += hp;
            }

            ev.Add("party player", "" + party_player);
            ev.Add("party enemy", "" + party_enemy);
            // A level of -1 marks the tutorial; otherwise the floor is one-based, so level 0 gives
            // "Battle End 1 Floor".
            var event_name = _Level == -1 ? "Battle End Tutorial" : string.Format("Battle End {0} Floor", _Level + 1);
            SendLog(event_name, ev);
        }

        public static void SendTalLog(TalantConfig tal) {
            var ev = new Dictionary<string, object> {
                { "talant", tal.sid }
            };
            // The tier is shown one-based, so tier 0 becomes "tier_1".
            var evName = string.Format("Talant_{0}_tier_{1}", tal.tree, tal.tier + 1);
            SendLog(evName, ev);
        }
        public static void CraftMinionLog(string sid) {
            SendLog("Minion_craft_" + sid, new Dictionary<string, object> {
                { "crafted", "true" }
            });
        }

        private static void SendLog(string eventName, Dictionary<string, object> data) {
            // Only logs the event name and a readable dump of its fields.
            Debug.Log("NotRelease: Send" + eventName + " " + DebugDict(data));
        }
        private static string DebugDict(Dictionary<string, object> _dict) {
            string res = string.Empty;
            foreach (var kvp in _dict) {
                res += "(" + kvp.Key + "; " + kvp.Value + ")\n";
            }
            return res;
        }

        /// <summary>
        /// Counts items of rarity 1 to 4, skipping Iratus items; a rarity outside 1–4 throws
        /// KeyNotFoundException. Two items of rarity 1 and one of rarity 3 give "2;0;1;0".
        /// </summary>
        private static string GetItemsByRarity(Item[] _items) {
            Dictionary<int, int> collection_by_rareness =  new Dictionary<int, int> {
                { 1, 0 }, {2, 0}, {3, 0}, {4, 0},
             };
            var iratus_items = IratusItem.ITEMS;
            foreach (var i in _items) {
                if (iratus_items.Contains(i.sid)) {
                    continue;
                }
                collection_by_rareness[i.rare] += 1;
            }
            return string.Join(";", collection_by_rareness.Values.Select((int v) => v.ToString()).ToArray());
        }
        private static List<string> GetItemsByType(Item[] _items) {
            var all_items = Item.ITEMS.ToList();
            all_items.AddRange(Item.ARTEFACTS);
            all_items.AddRange(IratusItem.ITEMS);
            var items_by_type =  new Dictionary<string, int>{};
            foreach (var i in all_items) {
                // Add throws if the same sid appears in more than one list.
                items_by_type.Add(i, 0);
            }

            foreach (var i in _items) {
                // A generated item whose sid is in none of the three lists throws
                // KeyNotFoundException.
                items_by_type[i.sid] += 1;
            }
            // The counts are cut into slices of 8, 8 and the Iratus count. The caller labels these
            // as regular items, artefacts and Iratus items, which matches only when each of the
            // first two lists holds eight sids.
            return new List<string> {string.Join(";", items_by_type.Values.Select((int v) => v.ToString()).ToArray(), 0, 8),
                                     string.Join(";", items_by_type.Values.Select((int v) => v.ToString()).ToArray(), 8, 8),
                                     string.Join(";", items_by_type.Values.Select((int v) => v.ToString()).ToArray(), 16, IratusItem.ITEMS.Count)};
        }
    }
} 
