/*
 * Works out the loot and the after-battle state once a battle ends. Callers feed in the balance
 * configs of defeated units with PushUnit and escaped units with PushUnitEscaped, then call
 * Generate. On a win with a map index of zero or more, each fed config rolls its drop list, and
 * for bosses and elites also the artefact list, with rarities from GetItemRarity. One top-rarity
 * item is moved into bestItem, and a random relic may be added. On a negative map index, tutorial
 * loot is fixed by progress. When the battle came from the global map, unit health, buffs,
 * surviving enemies, mana and talent points are written back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garvador.Battle
{

    public class DropGenerator
    {
        /// <summary>
        /// Every pushed config is rolled once in each Generate call.
        /// </summary>
        List<UnitCBalance> unitList = new List<UnitCBalance>();

        List<Unit> unitListEscaped = new List<Unit>();

        public List<Item> dropItems = new List<Item>();

        public Item bestItem;

        /// <summary>
        /// Sized in Generate to the number of escaped blood-cursed units; it starts empty.
        /// </summary>
        public int[] vapires = new int[0];


        public void PushUnit(UnitCBalance _balanceConfig)
        {
            unitList.Add(_balanceConfig);
        }

        public int NUmEscapedUnit()
        {
            return unitListEscaped.Count;
        }

        public void PushUnitEscaped(Unit _u)
        {
            unitListEscaped.Add(_u);
        }
        /// <summary>
        /// IndexOf gives -1 for an unknown item, and the range check turns that into a no-op.
        /// </summary>
        void IncChance(List<string> listItem, List<int> listDropChance, string _item, int _inc)
        {
            int number = listItem.IndexOf(_item);

            if (number < 0 || number >= listItem.Count)
            {
                return;
            }

            listDropChance[number] += _inc;

        }


        public void Generate(bool _win)
        {
            Debug.Log("Generate Drop");

            // Earlier loot is discarded, but the pushed and escaped units are kept.
            dropItems.Clear();


            GameData gameData = GameData.Instance();

            int map = GameData.Instance().data.mapIndex;


            int rndItemsCutter = 0;

            if (_win)
            {
                // In no-drop mode the normal drop lists are skipped, but bosses and elites can
                // still roll artefacts.
                bool bCanDrop = gameData.data.gameType != SaveData.GameType.NoDropMode;

                bool bForceDrop = false;

                if (map >= 0)
                {


                    DropConfig dropConfig = Configs.Instance().dropConfig;


                    for (int i = 0; i < unitList.Count; i++)
                    {
                        bool bArifact = false;

                        UnitCBalance unitConfig = unitList[i];


                        List<string> dropList = new List<string>(unitConfig.drop);

                        int iTalanDropInc = 0;

                        int iBossIncDrop = 0;

                        if (gameData.IsTalantOpen("surgicalPractice"))
                        {
                            iTalanDropInc += Configs.Instance().talIncrementsConfig.dropChanceInc;
                        }

                        int iBuffIncDrop = 0;

                        // The buff bonuses of every living friendly unit are summed, and this sum
                        // is recomputed for each defeated unit.
                        Unit[] lifeUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosAll);

                        foreach (Unit u in lifeUnits)
                        {
                            if (u == null)
                            {
                                continue;
                            }

                            if (u.IsEnemy())
                            {
                                continue;
                            }

                            foreach (UnitBuff ub in u.buffs)
                            {
                                iBuffIncDrop += ub.config.chanceItemDrop;
                            }

                        }

                        int iIraKnifeInc = 0;

                        if (gameData.FindIratusItem("lancet") != null)
                        {
                            iIraKnifeInc = 5;
                        }

                        DropChance dropChance = dropConfig.chanceByLevel[map];

                        int chanceDrop = dropChance.chanceDrop;

                        int rndIncSpItem = 0;

                        // Bosses and elites pass 1 as the minimum rarity index, add the boss bonus
                        // and unlock the artefact roll.
                        if (unitConfig.boss || unitConfig.elite)
                        {
                            rndIncSpItem = 1;
                            iBossIncDrop = dropConfig.incrementByBoss;
                            bArifact = true;
                        }

                        if (bCanDrop)
                        {

                            // Bonuses are percentages of the base chance: a base of 40 with 25% in
                            // total becomes 40 + round(10) = 50.
                            int chanceDropInc = chanceDrop + Mathf.RoundToInt(chanceDrop * ((iTalanDropInc + iIraKnifeInc + iBuffIncDrop + iBossIncDrop) / 100.0f));

                            for (int j = 0; j < dropList.Count; j++)
                            {
                                // Range(0, 100) yields 0 to 99, and a drop happens when the roll
                                // is at most the chance. A chance of 50 succeeds for 51 of the 100
                                // rolls, and a chance of 99 or more always succeeds.
                                int rnd = UnityEngine.Random.Range(0, 100);

                                if (chanceDropInc >= rnd)
                                {
                                    int rare = GetItemRarity(rndIncSpItem);

                                    string sid = dropList[j];

                                    // With this buff, a bones drop that rolled rarity 1 is lifted
                                    // to 2; other rarities stay as rolled.
                                    if (gameData.IsBuffHave("bonesMinBlue") && "bones" == sid)
                                    {
                                        if (rare == 1)
                                        {
                                            rare++;
                                        }
                                    }

                                    PushItem(sid, rare);

                                }
                            }

                        }

                        // Шанс дропа особых артефактов

                        if (bArifact)
                        {
                            DropChance dropChanceLocal = Configs.Instance().dropConfig.chanceByLevel[map];

                            string[] arrArifacts = Item.ARTEFACTS;

                            for (int j = 0; j < arrArifacts.Length; j++)
                            {
                                int rndSp = UnityEngine.Random.Range(0, 100);

                                // Uses the same percentage scaling as the normal chance but
                                // without the boss bonus; each artefact is rolled on its own.
                                if ((dropChanceLocal.chanceDropSpecial + Mathf.RoundToInt(dropChanceLocal.chanceDropSpecial * ((iTalanDropInc + iIraKnifeInc + iBuffIncDrop) / 100.0f))) >= rndSp)
                                {
                                    // These rarity bounds are indices into the quality table, not
                                    // results.
                                    int rare = GetItemRarity(dropChanceLocal.minSpecItemRare, dropChanceLocal.maxSpecItemRare);

                                    string sid = arrArifacts[j];

                                    PushItem(sid, rare);
                                }
                            }
                        }
                    }

                    // find best drop

                    dropItems.Sort();


                    // Treats the first item's rarity after Sort as the top and picks at random
                    // among the leading items that share it, preferring artefacts when any
                    // dropped. The pick is removed from dropItems and kept only in bestItem.
                    if (dropItems.Count > 0)
                    {
                        if (dropItems.Any(i => i.isArtefact))
                        {
                            // если есть арефакт

                            IEnumerable<Item> artefactQuery = from i in dropItems where i.isArtefact select i;

                            int maxRare = artefactQuery.ElementAt(0).rare;

                            bestItem = artefactQuery.TakeWhile(a => (a.rare == maxRare)).ToArray<Item>().GetRandom<Item>();

                        }
                        else
                        {
                            int maxRare = dropItems[0].rare;

                            bestItem = dropItems.TakeWhile(a => (a.rare == maxRare)).ToArray<Item>().GetRandom<Item>();
                        }

                        dropItems.Remove(bestItem);
                    }

                    // Relic chance: with rndItemsCutter at 0 and bForceDrop false, a relic is
                    // added when the roll from 0 to 99 is at most the map's itemDropChance.
                    int rndDrop = UnityEngine.Random.Range(0, 100);

                    // шанс дропа реликтов

                    if (bForceDrop || (map >= 0 && ((rndDrop - rndItemsCutter) <= dropConfig.chanceByLevel[gameData.data.mapIndex].itemDropChance)))
                    {
                        // Получаем случайный реликт

                        IratusItem itemRnd = IratusItem.GetRandomItem();

                        // The relic is added after the best pick, so it never becomes bestItem.
                        dropItems.Add(itemRnd);

                    }

                    ALog.SendItemsGenerate(dropItems.ToArray());


                }

                else//в обучении лут фиксированный
                {
                    // A negative map index means the tutorial, where loot is fixed by progress and
                    // nothing is rolled. Progress values without a case give nothing.
                    switch (TutorialData.Instance().data.progress)
                    {
                        case ETutorialProgress.FirstBattle:
                            PushItem("heart", 1);
                            PushItem("blood", 1);
                            PushItem("bones", 1);
                            PushItem("weapon", 1);
                            PushItem("rags", 1);
                            break;
                        case ETutorialProgress.TwoBattle:
                            PushItem("armor", 1);
                            PushItem("armor", 1);
                            PushItem("ash", 1);
                            PushItem("ash", 1);
                            PushItem("ash", 1);
                            PushItem("weapon", 1);
                            PushItem("skull", 1);
                            // Built directly instead of through ItemGenerator, so its rarity and
                            // perk are fixed.
                            dropItems.Add(new Item() { 
                                sid = "blackheart", 
                                rare = 2, 
                                perks = new UnitPerk[] { new UnitPerk() { actions = new string[] { "perkAttack3Long" }, convetion = "convStartPos3" } } });
                            break;
                        case ETutorialProgress.ThreeBattle:
                            PushItem("rags", 1);
                            PushItem("rags", 1);
                            PushItem("heart", 1);
                            PushItem("heart", 1);
                            PushItem("ash", 1);
                            PushItem("weapon", 1);
                            PushItem("blood", 1);
                            PushItem("blood", 1);
                            PushItem("bones", 1);

                            IratusItem item3 = new IratusItem();
                            item3.sid = "mana_crystal";
                            item3.type = IratusItem.GetItemType("mana_crystal"); ;
                            dropItems.Add(item3);
                            break;
                    }
                }
            }

            // This part runs after wins and losses alike.
            if (GameData.Instance().data.fromGLOBAL)
            {
                List<UIUnit> uiUnits = new List<UIUnit>();
                List<EnemyUnit> enemyUnits = new List<EnemyUnit>();

                List<Unit> lifeUnits = TorroRen.me.GetUnitsList();

                for (int i = 0; i < lifeUnits.Count; i++)
                {
                    Unit u = lifeUnits[i];

                    if (u == null)
                    {
                        continue;
                    }



                    // ------- Friend units states -------------------------------
                    if (!u.IsEnemy())
                    {
                        // Friendly units without a UI record are skipped entirely.
                        if (u.uiUnit == null)
                        {
                            continue;
                        }

                        DecrementUnitBuff(u.uiUnit);

                        int iSyncHP = u.GetHp();
                        // Battle hp is copied back, clamped to the range 0 through MaxHealth.
                        u.uiUnit.Health = Mathf.Clamp(iSyncHP, 0, u.uiUnit.MaxHealth);

                        uiUnits.Add(u.uiUnit);

                        if (u.GetHp() <= 0)
                        {
                            // Dead friends are still handed over, but with an empty sid.
                            u.uiUnit.sid = string.Empty;
                        }
                    }

                    // ------- Ennemy units states -------------------------------
                    else
                    {
                        if (u.GetHp() <= 0)
                        {
                            continue;
                        }

                        // Surviving enemies are snapshotted, and the list is stored only when the
                        // battle is lost.
                        EnemyUnit eu = new EnemyUnit(u);
                        enemyUnits.Add(eu);

                    }
                }


                if (!_win)
                {
                    GameData.Instance().SaveEnemyUnits(enemyUnits);
                }



                // loot vampire
                List<Unit> listEscapedVampires = new List<Unit>();


                // Only blood-cursed escaped units on a real map count.
                if (map >= 0)
                {
                    foreach (Unit u in unitListEscaped)
                    {

                        if(u.bloodCurse)
                         listEscapedVampires.Add(u);
                    }
                }

                // The array length is the count, and its entries stay at zero.
                vapires = new int[listEscapedVampires.Count];


                Debug.Log("vampire drop num = " + listEscapedVampires.Count);
                Debug.Log(" dropItems.Count = " + dropItems.Count);



                GLOBAL.Instance.BattleItemsDump(uiUnits, dropItems, vapires);

                List<BuffSave> newBuffs = new List<BuffSave>();
                // Each saved buff loses one battle, and those reaching zero are dropped, so a buff
                // with 1 battle left ends here.
                foreach (BuffSave bs in gameData.data.enemiesParty_De_Buffs)
                {
                    bs.battlesLast--;
                    if (bs.battlesLast > 0)
                    {
                        newBuffs.Add(bs);
                    }
                }

                gameData.data.enemiesParty_De_Buffs = newBuffs;


                // Battle mana carries over, clamped to the range 0 through maximumItarusMana.
                GLOBAL.Instance.currentItarusMana = Mathf.Clamp(TorroRen.me.mana, 0, GLOBAL.Instance.maximumItarusMana);

                List<BuffSave> listNewIratusBuffs = new List<BuffSave>();
                foreach (BuffSave bs in gameData.data.iratusBuffs)
                {
                    bs.battlesLast--;
                    if (bs.battlesLast > 0)
                    {
                        listNewIratusBuffs.Add(bs);
                    }
                }

                gameData.data.iratusBuffs = listNewIratusBuffs;

                if (_win)
                {

                    BattleConfig battleConfig = Configs.Battle(gameData.data.currentEventSid);

                    int inc = 0;
                    if (battleConfig != null)
                    {
                        if (battleConfig.type == BattleConfig.BattleType.Boss || battleConfig.type == BattleConfig.BattleType.Elite)
                        {
                            inc = 1;
                        }
                    }

                    // The player gets one talent point per won battle, or two for Boss or Elite
                    // battles.
                    int give = Mathf.FloorToInt(1 + inc);
                    Debug.Log("Give talant points: " + give);

                    gameData.data.talantsPoint += give;



                    // Adds the mega resource amount that TorroRen reports for this battle.
                    gameData.data.megaResourceIratus += TorroRen.me.GetRestoreMegaResourceAfterBattle();

                }
            }
        }

        /// <summary>
        /// Counts down each of the unit's saved buffs in place and keeps only those with battles
        /// left; for example, 2 becomes 1 and stays, while 1 becomes 0 and is removed.
        /// </summary>
        void DecrementUnitBuff(UIUnit _unit)
        {
            List<BuffSave> list = new List<BuffSave>();


            foreach (BuffSave bs in _unit.buffs)
            {
                bs.battlesLast--;
                if (bs.battlesLast > 0)
                {
                    list.Add(bs);
                }
            }

            _unit.buffs = list;
        }


        void PushItem(string _sid, int _quality)
        {
            Item item = ItemGenerator.Generate(_sid, _quality);
            dropItems.Add(item);
        }


        /// <summary>
        /// Scales every tier above 0 by increaser with rounding and takes the total growth out of
        /// tier 0, so the sum is unchanged. With [70, 20, 8, 2] and 1.5, the tiers become 30, 12
        /// and 3, the growth is 15, and tier 0 drops to 55.
        /// </summary>
        public static void IncreaseRarityChance(int[] chances, float increaser)
        {
            int increase = 0;

            for (int i = 1; i < chances.Length; i++)
            {
                int newChance = Mathf.RoundToInt(chances[i] * increaser);

                increase += (newChance - chances[i]);

                chances[i] = newChance;
            }
            chances[0] -= increase;
        }



        /// <summary>
        /// Шанс дропа игрового предмета заданной редкости
        /// </summary>
        /// <param name="iMinRare">Минимальная редкость</param>
        /// <param name="iMaxRare">Максимальная редкость</param>
        /// <returns></returns>
        public static int GetItemRarity(int iMinRare = 0, int iMaxRare = 3)
        {

            // Picks a rarity by a weighted roll over the current map's quality table and returns
            // it 1-based. With the table [60, 30, 10, 0] and the defaults, a roll of 75 passes 60
            // and leaves 15, which is below 30, so the result is 2. Passing iMinRare 1 zeroes
            // index 0, so the lowest possible result becomes 2.
            int map = GameData.Instance().data.mapIndex;

            DropChance dropChance = Configs.Instance().dropConfig.chanceByLevel[map];


            // The table is cloned so the talent and the bounds do not alter the shared config.
            int[] currentChances = dropChance.chanceQuality.Clone() as int[];

            if (GameData.Instance().IsTalantOpen("scalpelArtist"))
            {
                IncreaseRarityChance(currentChances, Configs.Instance().talIncrementsConfig.magicFindInc);

            }



            for (int i = 0; i < iMinRare; i++)
            {
                currentChances[i] = 0;
            }

            // Clears the tiers above the maximum rarity.
            for (int i = iMaxRare + 1; i < currentChances.Length; i++)
            {
                currentChances[i] = 0;
            }

            int total = 0;
            for (int i = 0; i < currentChances.Length; i++)
            {
                total += currentChances[i];
            }


            // When every tier is zero, total is 0, Range returns 0, no tier matches and the method
            // throws.
            int rnd = UnityEngine.Random.Range(0, total);

            for (int i = 0; i < currentChances.Length; i++)
            {
                if (rnd < currentChances[i])
                {
                    return i + 1;
                }
                else
                {
                    rnd -= currentChances[i];
                }
            }

            throw new Exception();
        }

    }
}
