/*
 * Picks an icon unit for each normal battle. It first ranks each enemy unit by the earliest point
 * in the level and difficulty progression where that enemy appears. Each battle then gets the
 * enemy whose rank times its count in that battle is highest. SetIconsTutorial uses the same
 * scheme but ranks by difficulty only. Both write iconSid on the battle objects in place.
 */
namespace Garvador
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using UnityEngine;
    using Garvador.System;
    using Garvador.Battle;

    public static class BattleConfigsIcons
    {

        const float koeff = 1.5F; // Модифиер для коэффициента приоритетности вывода врага

        public static void SetIcons(List<BattleConfig> listBattles, List<UnitCSystem> unitList)
        {
            var listAllNormalBattles =
                (from b in listBattles where b.type == BattleConfig.BattleType.Normal select b).GroupBy(b => b.level).ToDictionary(g => g.Key, g => g.GroupBy(b => b.difficulty).ToDictionary(g1 => g1.Key, g2 => g2.ToList()));

            // Each enemy-flagged unit starts at rank 1000, so the first lower value replaces it. A
            // battle enemy sid missing from this map makes the later lookups throw.
            var units = unitList.Where(u => u.enemy).ToDictionary(u => u.sid, u => 1000);

            // The array is indexed by level key, and level.Key - 1 is read later, so level keys
            // must run from 1 to the level count.
            var realLevels = new int[listAllNormalBattles.Count + 1];

            foreach (var level in listAllNormalBattles)
                realLevels[level.Key] = level.Value.Max(b => b.Key);

            // Builds accumulated bases from the per-level maximum difficulties. With maxima
            // [0,3,2,4], this pass gives [0,3,5,12], so higher levels get larger bases.
            for (int i = 0; i < realLevels.Length; i++)
                for (int k = i + 1; k < realLevels.Length; k++)
                    realLevels[k] += realLevels[i];

            string unitSid = string.Empty;

            foreach (var level in listAllNormalBattles)
            {
                foreach (var difficulty in level.Value)
                {
                    foreach (var battle in difficulty.Value)
                    {
                        foreach (var enemy in battle.enemies)
                        {
                            unitSid = enemy;

                            // Keeps the smallest rank seen, which is the battle difficulty plus
                            // the base of the previous level.
                            if (units[unitSid] > difficulty.Key + realLevels[level.Key - 1])
                                units[unitSid] = difficulty.Key + realLevels[level.Key - 1];
                        }
                    }
                }
            }

            foreach (var level in listAllNormalBattles)
            {
                foreach (var difficulty in level.Value)
                {
                    foreach (var battle in difficulty.Value)
                    {
                        // Score is rank × occurrences × koeff. For example, a rank-4 enemy listed
                        // twice scores 12, and a rank-7 enemy listed once scores 10.5.
                        var enemies = (battle.enemies.GroupBy(u => u).ToDictionary(u => u.Key, v => units[v.Key] * v.Count() * koeff)).ToList();
                        // Sorts descending by score. Differences that round to 0 count as equal.
                        enemies.Sort((u1, u2) => Mathf.RoundToInt(u2.Value - u1.Value));

                        // A battle with no enemies would fail here.
                        battle.iconSid = enemies[0].Key;
                    }
                }
            }
        }


        public static void SetIconsTutorial(List<BattleConfig> listBattles, List<UnitCSystem> unitList)
        {
            var listAllNormalBattles =
                (from b in listBattles where b.type == BattleConfig.BattleType.Normal select b).GroupBy(b => b.difficulty).ToDictionary(g1 => g1.Key, g => g.ToList());

            var units = unitList.Where(u => u.enemy).ToDictionary(u => u.sid, u => 1000);

            string unitSid = string.Empty;

            foreach (var difficulty in listAllNormalBattles)
            {
                foreach (var battle in difficulty.Value)
                {
                    foreach (var enemy in battle.enemies)
                    {
                        unitSid = enemy;

                        // Rank is the lowest difficulty at which the enemy appears.
                        if (units[unitSid] > difficulty.Key)
                            units[unitSid] = difficulty.Key;
                    }
                }
            }

            foreach (var difficulty in listAllNormalBattles)
            {
                foreach (var battle in difficulty.Value)
                {
                    foreach (var enemy in battle.enemies)
                    {
                        var enemies = (battle.enemies.GroupBy(u => u).ToDictionary(u => u.Key, v => units[v.Key] * v.Count() * koeff)).ToList();
                        enemies.Sort((u1, u2) => Mathf.RoundToInt(u2.Value - u1.Value));

                        battle.iconSid = enemies[0].Key;
                    }
                }
            }
        }
    }
}
