/*
 * Models one combatant on an eight-slot battle line. Slots 0-3 hold the player's side, with its
 * front at 3, and slots 4-7 hold the enemy side, with its front at 4; a unit may cover several
 * consecutive slots. The constructor builds stats, phrases, abilities, AI and item perks from
 * configs and the optional UI unit, and CalculateStats later rebuilds currentStat from those
 * sources plus the buff list. A turn runs SetMyTurn(true) into OnStartTurn and TurnBuffs, then
 * SetActiveAbility, BeginAttack and the animation callbacks OnAnimHit or OnActionPos, which pass a
 * UnitAffect built by AffectByAbility to TorroRen.me; AffectMech resolves one affect against one
 * target. Static mechanic methods act on a target, using TorroRen.me.GetCurrentUnit as caster
 * where one is needed, and stack moves keep places and the board slots in step through PlaceClear
 * then PlaceSet.
 */
using System.Collections.Generic;
using UnityEngine;
using Garvador.System;

namespace Garvador.Battle
{
    /// <summary>
    /// One battle participant on either side. It is created once per unit placed on the board,
    /// lives until Release, and shares the board state through TorroRen.me.unitsPlaces.
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// Cause of death passed to Die. Dread makes Die add the unit to
        /// TorroRen.me.listDieFromFear and play the stress-death sound. AffectMech passes Crit or
        /// None for hit kills, and buff or self damage passes Debuff.
        /// </summary>
        public enum EKillАFeature
        {
            None,
            Crit,
            Dread,
            Magic,
            Debuff,
        }
        /// <summary>
        /// When an attack resolves. BeginAttack stores it, OnAnimHit acts only for OnHit,
        /// OnActionPos acts only for OnFrontPlane, and None makes both callbacks do nothing.
        /// </summary>
        public enum EAffectMoment
        {
            None,
            OnHit,
            OnFrontPlane,
        }

        /// <summary>
        /// Optional UI-side unit. When it and its _stat are set, its max health, armor, dodge and
        /// ward replace the balance values, and its items and artefacts supply perks.
        /// </summary>
        public UIUnit uiUnit;

        /// <summary>
        /// Set once by Release. After that drawer is null, which is why many drawer calls below are
        /// guarded by released or IsReleased.
        /// </summary>
        bool released;

        /// <summary>
        /// Balance config looked up by the sid given to the constructor. nodeSize from it is the
        /// number of slots the unit covers.
        /// </summary>
        UnitCBalance configBalance;
        /// <summary>
        /// System config for the same sid: phrases, AI name, ability presentation, female flag and
        /// quality.
        /// </summary>
        UnitCSystem configSystem;

        /// <summary>
        /// Running totals for this unit as caster: AffectMech adds physical or magic damage dealt
        /// to the opposite side and all positive dread dealt.
        /// </summary>
        public UnitStatistic unitStatistic = new UnitStatistic();
        public string fxBetweenTargests = string.Empty;
        public string fxOnMe = string.Empty;

        /// <summary>
        /// Live stats. CalculateStats rebuilds the derived values from configs and buffs, while hp
        /// and sanity are changed directly by damage, heals and dread.
        /// </summary>
        public UnitStat currentStat = new UnitStat();
        /// <summary>
        /// Active buffs. Most removals build a filtered list and assign it back here, so a
        /// reference to the old list taken earlier does not see later changes.
        /// </summary>
        public List<UnitBuff> buffs = new List<UnitBuff>();
        /// <summary>
        /// Phrase keys queued by SayOnReturn and pushed to the bubble manager in OnReturnToPlace,
        /// then cleared.
        /// </summary>
        public List<string> sayOnReturnToPlace = new List<string>();
        /// <summary>
        /// Slot objects owned by this unit. They are told about turn start, prep end, the owner
        /// returning to the back plane and the owner's death.
        /// </summary>
        public List<ObjectInPlace> listOwnerPlaceObject = new List<ObjectInPlace>();

        /// <summary>
        /// Built in the constructor, one per balance ability at the same index. Indexes 6 and 7 are
        /// handled by SetActiveAbility as the shared move and skip abilities from TorroRen.me.
        /// </summary>
        public UnitAbility[] abilities;
        /// <summary>
        /// Ability chosen by ActivateAbility and read by BeginAttack, OnAnimHit, OnActionPos,
        /// OnEndAttack and OnPrepareStart.
        /// </summary>
        public UnitAbility activeAbility;
        /// <summary>
        /// Together with customAffect, stored by BeginAttack and consumed and reset by OnAnimHit or
        /// OnActionPos.
        /// </summary>
        EAffectMoment eAffectMoment = EAffectMoment.None;
        UnitAffect customAffect = null;

        /// <summary>
        /// Keeps Enrage to a single application; bInsanity does the same for StartInsanity.
        /// </summary>
        bool bEnrage = false;
        bool bInsanity = false;

        /// <summary>
        /// Only AddBuff writes this here, setting it when a buff config carries bloodCurse.
        /// </summary>
        public bool bloodCurse = false;

        /// <summary>
        /// Phrases by type, used by PushPhrase(string). A later phrase with the same type replaces
        /// an earlier one; dictPhrasesSid only holds phrases with a non-empty sid.
        /// </summary>
        Dictionary<string, UnitPhrase> dictPhrases = new Dictionary<string, UnitPhrase>();
        Dictionary<string, UnitPhrase> dictPhrasesSid = new Dictionary<string, UnitPhrase>();

        /// <summary>
        /// Random tiebreaker from 0 to 999999 used by CompareByInitiative when two initiatives are
        /// equal.
        /// </summary>
        int iInitiativeSub = 0;
        /// <summary>
        /// Random 0, 1 or 2 added to the initiative stat by Initiative.
        /// </summary>
        public int iniciativeD3 = 0;

        /// <summary>
        /// Fixed in the constructor from the first slot: true when that slot is above 3.
        /// </summary>
        bool bEnemySide = false;
        /// <summary>
        /// Cleared by SetHaveTurn(false) and set again by StartNewRound.
        /// </summary>
        bool bHaveTurn = true;
        bool bMyTurn = false;

        public bool bSelected = false;
        public bool bAbilityTarget = false;

        /// <summary>
        /// Slots the unit covers, ordered from places[0], the lowest gamePos, with length nodeSize.
        /// PlaceClear sets it to null, so nothing may read it between PlaceClear and the following
        /// PlaceSet.
        /// </summary>
        CAUnitPlace[] places;

        /// <summary>
        /// Set by the stack moves and swaps when this unit is the one being moved.
        /// </summary>
        public bool bMovedInStack = false;

        public bool bBuffedThisTurn = false;
        /// <summary>
        /// Damage this unit dealt as caster since its own turn began. OnStartTurn zeroes it, and
        /// counterAttackAllInflictedDamage and dreadByTargetInflictedDamage read it.
        /// </summary>
        public int inflictedDamageLastTurn = 0;

        public List<UnitPerk> listPerks = new List<UnitPerk>();

        public UnitSound sounds;
        public UnitDrawer drawer;
        UnitAi aiModule = null;

        public bool bEscaped = false;

        /// <summary>
        /// Callbacks run once with this unit as argument, either in OnReturnToPlace or, for
        /// back-plane affects, at the end of AffectMech. BeginAttack fills it from the active
        /// ability, and AffectMech fills it from an incoming affect only when it is empty.
        /// </summary>
        List<UnitAffect.FuncUnit> funcAfterReturPlace = null;

        /// <summary>
        /// Taken from the active ability in BeginAttack and consumed at the start of the next own
        /// turn to spring an owned hh_trap.
        /// </summary>
        public bool attackTrapOnStartTurn = false;
        public bool perkIncDebufThisTurn = false;

        public string prepareAnim = string.Empty;
        public string postPrepare = string.Empty;

        /// <summary>
        /// Opposite-side attackers waiting for a counterattack, kept free of duplicates by IndexOf
        /// checks and drained one at a time by OnCounterAttack.
        /// </summary>
        public List<Unit> listCounterAttackList = new List<Unit>();
        /// <summary>
        /// Attackers whose damage armor reduced to zero. AffectMech appends without a duplicate
        /// check.
        /// </summary>
        public List<Unit> listCounterAbsorb = new List<Unit>();

        /// <summary>
        /// One entry per caster that missed this unit, with a miss count used to scale the
        /// counter-miss dread.
        /// </summary>
        public List<UnitMissToMe> listUnitMissToMe = new List<UnitMissToMe>();

        /// <summary>
        /// Hit index for abilities with oneTargetHit; OnAnimHit increments it before each hit.
        /// </summary>
        public int indexTarget = -1;
        /// <summary>
        /// Lets OnAnimHit add the ability's buffSelf only on the first successful hit of an
        /// animation.
        /// </summary>
        public bool firstHitInAnimation = true;

        UnitPhrase[] phrases;

        /// <summary>
        /// Invoked from OnStartTurn after buff processing, and only when the turn is not lost.
        /// </summary>
        public TorroRen.DUnitEvent eventOnTurnStart;

        /// <summary>
        /// Invoked from OnMovedOnStack whenever this unit is moved in the stack.
        /// </summary>
        public TorroRen.DUnitEvent eventMove;

        /// <summary>
        /// Target gamePos read by the static MoveToCustomPlace.
        /// </summary>
        public int iMoveToCustomPlace = 0;

        //Препарация
        public bool prepareMode = false;
        /// <summary>
        /// Ability whose preparation is running. While set, its mechanics decide counterattacks and
        /// reactions to buffs, moves and forward swaps; OutFromPrepMode nulls it.
        /// </summary>
        public UnitAbility prepareAbility = null;
        /// <summary>
        /// Set on a unit that a backward throw pushed forward, and consumed once by OnMoveForward.
        /// </summary>
        public bool bMovedForward = false;
        /// <summary>
        /// When true, being moved does not end preparation. OnReturnToPlace clears it.
        /// </summary>
        public bool ignorePrepOutThisTurn = false;

        /// <summary>
        /// Reset at turn start and set by OnMovedOnStack; abilities with enabledIfDontMoved are
        /// disabled while it is true.
        /// </summary>
        public bool unitMovedAfterLastTurn = false;

        /// <summary>
        /// Number of animation hits wanted, set by BeginAttack: one more than the most positive
        /// buffs on any target, or 0.
        /// </summary>
        public int needAnimHitNum = 0;
        /// <summary>
        /// Summoned units are not pushed to the drop generator when they die.
        /// </summary>
        public bool isSummon = false;

        /// <summary>
        /// Ability index that SetActiveAbility maps to TorroRen.me.unitAbilityMove; OnStartTurn
        /// also uses this index in the unit's own abilities array for the trap attack.
        /// </summary>
        public const int indexAbilityMove = 6;
        public const int indexAbilitySkip = 7;

        /// <summary>
        /// Last animTarget received in AffectMech.
        /// </summary>
        public string pullAnimTarget;

        public Unit(int _iPlace, string _sidConfig, UIUnit _uiUnit)
        {
            // The UI unit is stored first because the stat and perk steps below read it.
            uiUnit = _uiUnit;

            configSystem = Configs.UnitSystem(_sidConfig);
            configBalance = Configs.UnitBalance(_sidConfig);
            // Range with int arguments excludes its upper bound, so this yields 0, 1 or 2.
            iniciativeD3 = UnityEngine.Random.Range(0, 3);

            unitStatistic.id = configSystem.statisticId;
            // A missing phrase list becomes an empty array, so later lookups simply find nothing.
            if (configSystem.phrases == null)
            {
                phrases = new UnitPhrase[0];
            }
            else
            {
                phrases = new UnitPhrase[configSystem.phrases.Length];
                for (int iPhrase = 0; iPhrase < phrases.Length; iPhrase++)
                {
                    phrases[iPhrase] = new UnitPhrase(this, configSystem.phrases[iPhrase]);
                    // Keyed by type, so when two phrases share a type the last one in the config
                    // wins.
                    dictPhrases[phrases[iPhrase].config.type] = phrases[iPhrase];
                    if (phrases[iPhrase].config.sid != string.Empty)
                        dictPhrasesSid[phrases[iPhrase].config.sid] = phrases[iPhrase];
                }
            }

            // Stats start from balance; the UI unit, when present, then replaces max hp, armor,
            // dodge and ward. Example: balance hp 40 with a UI max health of 55 gives 55.
            currentStat.CopyFrom(configBalance, true);
            currentStat.iMaxHp = configBalance.hp;
            currentStat.iMaxSanity = configBalance.sanity;

            if (uiUnit != null && uiUnit._stat != null)
            {
                currentStat.iMaxHp = uiUnit.MaxHealth;
                currentStat.armor = uiUnit._stat.armor;
                currentStat.dodge = uiUnit._stat.dodge;
                currentStat.ward = uiUnit._stat.ward;
            }
            
            // The unit enters battle at full health, after the max has been settled.
            currentStat.hp = currentStat.iMaxHp;

            iInitiativeSub = UnityEngine.Random.Range(0, 1000000);

            // Takes nodeSize consecutive board slots starting at _iPlace, so _iPlace + nodeSize -
            // 1 must be a valid slot. Example: _iPlace 2 with nodeSize 2 takes slots 2 and 3.
            places = new CAUnitPlace[configBalance.nodeSize];
            for (int i = 0; i < configBalance.nodeSize; i++)
            {
                places[i] = TorroRen.me.unitsPlaces[_iPlace + i];
            }
            // Side is decided by the first slot alone: 0-3 is the player's side and 4-7 the enemy
            // side.
            bEnemySide = places[0].gamePos > 3;

            // Abilities are paired by index with configSystem.abilities and
            // configBalance.AbilityWithUpdates, so those arrays must be at least as long as
            // configBalance.abilities.
            abilities = new UnitAbility[configBalance.abilities.Length];
            int j = 0;
            int iUpdate = 0;
            for (int i = 0; i < configBalance.abilities.Length; i++)
            {
                iUpdate = 0;
                UnitCBalanceAbility cfgAb = configBalance.abilities[i];
                if (cfgAb.updates != null)
                    iUpdate = cfgAb.updates.Length;
                j = 0;
                            abilities[i] = new UnitAbility(i, configSystem.abilities[i], configBalance.AbilityWithUpdates[i], j);
            }

            // Unknown ai names get the base AI. "kamikadze" leaves aiModule null, so Init below is
            // skipped for it.
            switch (configSystem.ai)
            {
                // Any ai name not listed falls to the default case.
                case "druid": aiModule = new UnitAiDruid(); break;
                case "musketeer": aiModule = new UnitAiMusketeer(); break;
                case "kamikadze": break;
                case "guardCaptain": aiModule = new UnitAiGuardCaptain(); break;
                case "keyMaster": aiModule = new UnitAiKeyMaster(); break;
                case "taskMaster": aiModule = new UnitAiTaskMaster(); break;
                case "conscript": aiModule = new UnitAiConscript(); break;
                case "guard": aiModule = new UnitAiGuard(); break;
                case "shieldMaiden": aiModule = new UnitAiShieldMaiden(); break;
                case "shieldMaidenElite": aiModule = new UnitAiShieldMaidenElite(); break;
                case "spellthief": aiModule = new UnitAiSpellthief(); break;
                case "bard": aiModule = new UnitAiBard(); break;
                case "conjuress": aiModule = new UnitAiConjuress(); break;
                case "elvenRanger": aiModule = new UnitAiElvenRanger(); break;
                case "prince": aiModule = new UnitAiPrince(); break;
                case "hammerer": aiModule = new UnitAiHammerer(); break;
                case "valeria": aiModule = new UnitAiValeria(); break;
                case "eliteDemolitionExpert": aiModule = new UnitAiEliteDemolitionExpert(); break;
                case "alchemist": aiModule = new UnitAiAlchemist(); break;
                case "scout": aiModule = new UnitAiScout(); break;
                case "geralt": aiModule = new UnitAiGeralt(); break;
                default: aiModule = new UnitAi(); break;
            }

            // The drawer must exist before AI init, sounds, render ordering and the buff display
            // below, all of which go through it.
            drawer = new UnitDrawer(this);
            released = false;

            if (aiModule != null)
                aiModule.Init(this);

            sounds = new UnitSound(this);

            // Needs both places and drawer, so it runs after both are set.
            SetRenderSortingOrederByPos();

            //Перки от вещей
            if (_uiUnit != null)
            {
                // Each perk is bound to this unit and subscribed; Die unsubscribes and clears them
                // all. Null item entries are skipped.
                Item[] allItems = _uiUnit.items;
                foreach (Item it in allItems)
                {
                    if (it == null) continue;
                    if (it.perks != null)
                    {
                        foreach (UnitPerk up in it.perks)
                        {
                            up.Init(this);
                            up.Subscribe(true);
                            listPerks.Add(up);
                        }
                    }
                }

                // Artefact perks get the same binding and subscription as item perks.
                foreach (Item it in _uiUnit.artefacts)
                {
                    if (it == null) continue;
                    if (it.perks != null)
                    {
                        foreach (UnitPerk up in it.perks)
                        {
                            up.Init(this);
                            up.Subscribe(true);
                            listPerks.Add(up);
                        }
                    }
                }

            }
            // Draws the buff panel once, before the unit is registered on the board.
            drawer.buffsInfo.UpdateInfo();

            // Registering in the board slots comes last, so board lookups only find the unit once
            // it is fully built.
            for (int i = 0; i < places.Length; i++)
                places[i].SetUnit(this);
        }

        #region Static
        static Dictionary<string, int> ly = null;
        #endregion

        #region Properties
        EAffectMoment affectMoment
        {
            // Private accessor over eAffectMoment, used by the attack flow methods.
            get { return eAffectMoment; }
            set { eAffectMoment = value; }
        }

        public int Initiative
        {
            // Example: initiative stat 5 and a d3 roll of 2 give 7.
            get { return currentStat.initiative + iniciativeD3; }
        }

        public CAUnitPlace[] Places { get { return places; } }
        #endregion

        #region Comparitions
        static public int CompareByPlace(Unit _a, Unit _b)
        {
            // Ascending by first slot. Subtraction is safe because gamePos stays within 0-7.
            return _a.places[0].gamePos - _b.places[0].gamePos;
        }

        static public int CompareByPlaceInv(Unit _a, Unit _b)
        {
            // Descending by first slot, the reverse of CompareByPlace.
            return _b.places[0].gamePos - _a.places[0].gamePos;
        }

        static public int CompareByInitiative(Unit _a, Unit _b)
        {
            // Sorts higher initiative first. Example: 7 against 5 gives 5 - 7 = -2, so the first
            // unit sorts ahead; equal values fall back to the larger random tiebreaker.
            int a = _a.Initiative;
            int b = _b.Initiative;

            if (a == b)
            {
                return _b.iInitiativeSub - _a.iInitiativeSub;
            }

            return b - a;
        }
        #endregion

        #region Statics
        static public void EqualizeHp(Unit _target)
        {
            // Averages the current unit's hp with the target's and gives both the result. Integer
            // division rounds down: 30 and 15 give 22 each.
            Unit caster = TorroRen.me.GetCurrentUnit();
            int myHp = caster.GetHp();
            int thisHp = _target.GetHp();
            int iMediumHp = (myHp + thisHp) / 2;
            caster.currentStat.hp = iMediumHp;
            _target.currentStat.hp = iMediumHp;
        }

        static public void IncDebuffTurns(Unit _target)
        {
            bool incDone = false;
            // Adds one turn to every non-infinite Debuff or Burn buff on the target; the popup is
            // shown only if at least one buff changed.
            for (int iBuff = 0; iBuff < _target.buffs.Count; iBuff++)
            {
                UnitBuff unitBuff = _target.buffs[iBuff];
                if (unitBuff.config.infinite) continue;
                if ("Debuff" == unitBuff.config.type || "Burn" == unitBuff.config.type)
                {
                    unitBuff.turnLeft++;
                    incDone = true;
                }
            }

            if (incDone)
                _target.drawer.PrintText(LocKit.Get("all_debuffs_last_longer", false).text, UnitInfoText.EType.Debuff);
        }

        static public void SwapFirstPos(Unit _target)
        {
            // The target argument is ignored: the living unit in slot 3, the player side's front,
            // is thrown back one slot.
            Unit unitFirstPos = TorroRen.me.unitsPlaces[3].GetLifeUnit();
            if (unitFirstPos != null)
                ThrowBackUnit1(unitFirstPos);
        }

        static public void RemoveAllArmorAndArmorBuffs(Unit _target)
        {
            List<UnitBuff> buff = new List<UnitBuff>();
            // Buffs that change armor are ended and dropped, and the rest are kept. The self
            // debuff is then added and stats are rebuilt so the armor change shows at once.
            foreach (UnitBuff unitBuff in _target.buffs)
            {
                if (unitBuff.config.armor != 0)
                    unitBuff.OnEnd();
                else
                    buff.Add(unitBuff);
            }
            _target.buffs = buff;

            _target.AddBuff("darkKnight_minusArmorSelf", _target, false, true, false);

            _target.CalculateStats();
            _target.drawer.buffsInfo.UpdateInfo();
        }

        static public void MechEscape(Unit _target)
        {
            //Сбежать
            _target.Escape(true);
        }

        static public void BardAoeDispel(Unit _target)
        {
            //Снятие баффов с группы
            int iDespeled = 0;
            // Every living unit in the enemy positions loses its dispellable debuffs; Dispel(true)
            // keeps positive buffs.
            Unit[] groupUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
            foreach (Unit unitGroup in groupUnits)
                iDespeled += unitGroup.Dispel(true);
        }

        static public void DispelDebuff(Unit _target)
        {
            Debug.Log("DispelDebuff");

            // Debuffs only: positive buffs and buffs marked dontDispel stay.
            _target.Dispel(true);
        }

        static public void HealByArmor(Unit _target)
        {
            Debug.Log("HealByArmor");

            // Heals twice the target's armor, capped at max hp. Example: armor 6 heals 12, and the
            // popup shows 12 even when the cap cuts it.
            int iAdd = _target.currentStat.armor * 2;
            _target.currentStat.hp += iAdd;
            if (_target.currentStat.hp > _target.currentStat.iMaxHp)
                _target.currentStat.hp = _target.currentStat.iMaxHp;
            
            _target.PrintText("" + iAdd, UnitInfoText.EType.Heal);
        }

        static public void DispelDebuffAndHealByArmor(Unit _target)
        {
            // Dispel runs first, so the heal uses armor as recalculated after debuffs are removed.
            DispelDebuff(_target);
            HealByArmor(_target);
        }

        static public void ShadeRestoreMana(Unit _target)
        {
            // Adds a fixed 15 to the shared mana pool.
            TorroRen.me.ManaAdd(15);
        }

        static public void PrepPrince(Unit _target)
        {
            Debug.Log("PrepPrince");

            int[] indexesGroup;
            // Picks the target's own side: enemy positions for an enemy, monster positions
            // otherwise.
            if (_target.IsEnemy())
                indexesGroup = TorroRen.indexesPosEnemies;
            else
                indexesGroup = TorroRen.indexesPosMonsters;

            Unit[] groupUnits = TorroRen.me.GetLifeUnitsByPos(indexesGroup);
            // The self buff stores the whole living group as castTargets, which
            // GetRedirectDamageUnit chooses from for buffs configured with
            // redirectDamageToTargets.
            UnitBuff buff = _target.AddBuff("prince_self", _target, false, true, false);
            buff.castTargets = groupUnits;
            // Every other member of the group gets the protect buff with the target as its caster.
            foreach (Unit u in groupUnits)
            {
                if (u == _target)
                    continue;
                u.AddBuff("prince_protect", _target, false, true, false);
            }
        }

        static void MummyAoeDispelN(Unit _target, int _healPower)
        {
            int iDespeled = 0;
            // Dispels debuffs on all living units in monster positions and heals the target by the
            // number removed times _healPower, capped at max hp. Example: 4 debuffs removed at
            // power 3 heal 12.
            Unit[] groupUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);
            foreach (Unit unitGroup in groupUnits)
                iDespeled += unitGroup.Dispel(true);
            Debug.Log("iDespeled = " + iDespeled);
            if (iDespeled != 0)
            {
                int iAdd = iDespeled * _healPower;
                _target.currentStat.hp += iAdd;
                if (_target.currentStat.hp > _target.currentStat.iMaxHp)
                    _target.currentStat.hp = _target.currentStat.iMaxHp;

                _target.PrintText("" + iAdd, UnitInfoText.EType.Heal);

                Debug.Log("Heal num " + iAdd);
            }
        }

        static public void AlchemistAcidBomb(Unit _target)
        {
            // Uses the targets of the last affect: the first is pulled forward one slot and the
            // second pushed back one, when there are at least two.
            Unit[] targets = TorroRen.me.lastAffectTargets.ToArray();
            if (targets.Length > 1)
                MoveForwardUnitN(targets[0], 1, false);
            if (targets.Length > 1)
                ThrowBackUnitN(targets[1], 1, false);
        }

        static public void MummyAoeDispel(Unit _target)
        {
            // Each of these variants uses the same heal power of 3 per removed debuff.
            MummyAoeDispelN(_target, 3);
        }

        static public void MummyAoeDispel1(Unit _target)
        {
            MummyAoeDispelN(_target, 3);
        }

        static public void MummyAoeDispel2(Unit _target)
        {
            MummyAoeDispelN(_target, 3);
        }

        static public void MummyAoeDispel3(Unit _target)
        {
            MummyAoeDispelN(_target, 3);
        }

        static void LichAoeHealN(Unit _target, int _mana)
        {
            // A flat 35 hp to every living unit in monster positions, each capped at its max, then
            // _mana is added to the shared pool.
            Unit[] groupUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);
            foreach (Unit unitGroup in groupUnits)
            {
                unitGroup.currentStat.hp += 35;
                if (unitGroup.currentStat.hp > unitGroup.currentStat.iMaxHp)
                    unitGroup.currentStat.hp = unitGroup.currentStat.iMaxHp;
                unitGroup.PrintText("" + 35, UnitInfoText.EType.Heal);
            }
            TorroRen.me.ManaAdd(_mana);
        }

        static public void LichAoeHeal(Unit _target)
        {
            // The variants differ only in mana gained: 25, 30, 35 and 40.
            LichAoeHealN(_target, 25);
        }

        static public void LichAoeHeal1(Unit _target)
        {
            LichAoeHealN(_target, 30);
        }

        static public void LichAoeHeal2(Unit _target)
        {
            LichAoeHealN(_target, 35);
        }

        static public void LichAoeHeal3(Unit _target)
        {
            LichAoeHealN(_target, 40);
        }

        static public void ThrowBackUnit1(Unit _target)
        {
            ThrowBackUnitN(_target, 1, false);
        }

        static public void RandomPosMove(Unit _target)
        {
            // iChance is 0-99, so values 51-99 (49 of 100) throw back and 0-50 move forward; the
            // distance is 1, 2 or 3 slots.
            int iChance = UnityEngine.Random.Range(0, 100);
            int iN = UnityEngine.Random.Range(1, 4);
            if (iChance > 50)
            {
                ThrowBackUnitN(_target, iN, false);
            } else
            {
                MoveForwardUnitN(_target, iN, false);
            }
        }

        static public void ThrowBackUnit2(Unit _target)
        {
            ThrowBackUnitN(_target, 2, false);
        }

        static public void ThrowBackUnit3(Unit _target)
        {
            ThrowBackUnitN(_target, 3, false);
        }

        static public void MoveForwardUnit1(Unit _target)
        {
            MoveForwardUnitN(_target, 1, false);
        }

        static public void MoveForwardUnit2(Unit _target)
        {
            MoveForwardUnitN(_target, 2, false);
        }

        static public void MoveForwardUnit3(Unit _target)
        {
            MoveForwardUnitN(_target, 3, false);
        }

        static public void MoveToCustomPlace(Unit _target)
        {
            // Signed distance to the wanted slot. Enemies advance toward lower slots, so a
            // negative distance means forward for them. Example: an enemy at 6 aiming for 4 gets
            // -2 and moves forward 2; a monster at 1 aiming for 3 gets +2 and moves forward 2.
            int groupStart = _target.GetPlace().gamePos;
            int iNum = _target.iMoveToCustomPlace - groupStart;
            if (_target.IsEnemy())
            {
                if (iNum < 0)
                {
                    MoveForwardUnitN(_target, -iNum, false);
                } else if (iNum > 0)
                {
                    ThrowBackUnitN(_target, iNum, false);
                }
            } else
            {
                if (iNum > 0)
                {
                    MoveForwardUnitN(_target, iNum, false);
                } else if (iNum < 0)
                {
                    ThrowBackUnitN(_target, -iNum, false);
                }
            }
        }

        static void MsgMoveForward(Unit _target)
        {
            // The sound ends a forward move; it plays when the requested steps are done or, on a
            // later step, when a step is blocked.
            SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_move_forward);
        }

        static void MoveForwardMonster(Unit _target, int _n, bool recurseCall = false)
        {
            // Player side, where forward means a higher gamePos. Each step swaps the target with
            // the unit directly ahead of it, then recurses with one step fewer. Released or rooted
            // units do not move.
            if (_target.IsReleased()) return;
            if (_target.currentStat.roots) return;
            int startPlace = _target.places[0].gamePos;
            // startPlace is the first slot ahead of the target. Example: a one-slot target at 1
            // looks at slot 2.
            startPlace += _target.configBalance.nodeSize;
            // Stops when the target's span after moving would pass slot 3, the player side's
            // front.
            if (startPlace + (_target.configBalance.nodeSize - 1) >= 4)
            {
                if (recurseCall)
                    MsgMoveForward(_target);
                return;
            }
            float fMoveTime = 0.25f;

            CAUnitPlace nextUnitPlace = TorroRen.me.unitsPlaces[startPlace];
            Unit nextUnit = nextUnitPlace.GetUnit();
            // Only an occupied, living slot ahead allows a step; the target never moves into an
            // empty or dead slot this way.
            if (nextUnit == null || nextUnit.IsReleased() || nextUnit.GetHp() <= 0)
            {
                if (recurseCall)
                    MsgMoveForward(_target);
                return;
            }

            // After the swap the unit ahead takes the target's old first slot and the target sits
            // right behind that unit's span. Example: target at 1 and a one-slot unit at 2 end
            // with that unit at 1 and the target at 2.
            int iFirstForwardPlace = _target.places[0].gamePos;
            int iSecondForwardPlace = iFirstForwardPlace + nextUnit.configBalance.nodeSize;
            if (iSecondForwardPlace + (_target.configBalance.nodeSize - 1) >= 4)
            {
                if (recurseCall)
                    MsgMoveForward(_target);
                return;
            }
            
            // Both are cleared before either is set, so neither PlaceSet is undone by the other
            // unit's PlaceClear.
            nextUnit.PlaceClear();
            _target.PlaceClear();
            nextUnit.PlaceSet(iFirstForwardPlace);
            _target.PlaceSet(iSecondForwardPlace);
            
            // The displaced unit gets only OnMovedOnStackAlway, so its preparation and endOnMove
            // buffs stay; the target below also gets OnMovedOnStack.
            nextUnit.drawer.SetPlacePos(fMoveTime);
            nextUnit.SetRenderSortingOrederByPos();

            nextUnit.OnMovedOnStackAlway();

            _target.OnMovedOnStack();
            _target.OnMovedOnStackAlway();
            _target.bMovedInStack = true;

            _target.drawer.SetPlacePos(fMoveTime);
            _target.SetRenderSortingOrederByPos();

            // recurseCall is true on later steps, so a blocked later step still plays the move
            // sound for the steps already taken.
            _n--;
            if (_n == 0)
            {
                MsgMoveForward(_target);
            } else
            {
                MoveForwardMonster(_target, _n, true);
            }
        }

        static void MoveForwardEnemy(Unit _target, int _n, bool recurseCall = false)
        {
            // Enemy side, where forward means a lower gamePos. Released or rooted units do not
            // move.
            if (_target.IsReleased()) return;
            if (_target.currentStat.roots) return;
            int startPlace = _target.places[0].gamePos;
            // The slot just ahead. Reaching 3 or lower would cross into the player side, so the
            // step stops there.
            startPlace--;
            if (startPlace <= 3)
            {
                if (recurseCall)
                    MsgMoveForward(_target);
                return;
            }

            // Stops when the target's span would pass slot 7.
            if (startPlace + (_target.places.Length - 1) > 7)
            {
                if (recurseCall)
                    MsgMoveForward(_target);
                return;
            }
            float fMoveTime = 0.25f;

            CAUnitPlace nextUnitPlace = TorroRen.me.unitsPlaces[startPlace];
            Unit nextUnit = nextUnitPlace.GetUnit();
            // As on the player side, only a living unit ahead allows a step.
            if (nextUnit == null || nextUnit.IsReleased() || nextUnit.GetHp() <= 0)
            {
                if (recurseCall)
                    MsgMoveForward(_target);
                return;
            }

            // The target takes the first slot of the unit ahead, and that unit moves behind the
            // target's span. Example: one-slot units at 6 (target) and 5 end with the target at 5
            // and the other at 6.
            int iFirstForwardPlace = nextUnit.places[0].gamePos;
            int iSecondForwardPlace = iFirstForwardPlace + _target.places.Length;
            // Checks that the displaced unit's span still ends within slot 7.
            if (iSecondForwardPlace + (nextUnit.configBalance.nodeSize - 1) > 7)
            {
                if (recurseCall)
                    MsgMoveForward(_target);
                return;
            }

            // Clear both, then set both, so the board slots end up pointing at the right units.
            nextUnit.PlaceClear();
            _target.PlaceClear();
            nextUnit.PlaceSet(iSecondForwardPlace);
            _target.PlaceSet(iFirstForwardPlace);

            if (!nextUnit.IsReleased())
            {
                nextUnit.drawer.SetPlacePos(fMoveTime);
                nextUnit.SetRenderSortingOrederByPos();

                nextUnit.OnMovedOnStackAlway();
            }

            _target.OnMovedOnStack();
            _target.OnMovedOnStackAlway();

            _target.bMovedInStack = true;
            if (!_target.IsReleased())
            {
                _target.drawer.SetPlacePos(fMoveTime);
                _target.SetRenderSortingOrederByPos();
            }

            // Each step lowers _n; at zero the move sound plays, otherwise the next step runs with
            // recurseCall true.
            _n--;
            if (_n == 0)
            {
                MsgMoveForward(_target);
            }
            else
            {
                MoveForwardEnemy(_target, _n, true);
            }
        }

        public void PlaceSet(int _start)
        {
            // Rebuilds places as nodeSize consecutive slots from _start and registers this unit in
            // each. The caller must clear the old slots first with PlaceClear, or they keep
            // pointing at this unit.
            CAUnitPlace[] allPlaces = TorroRen.me.unitsPlaces;
            places = new CAUnitPlace[configBalance.nodeSize];
            for (int i = 0; i < configBalance.nodeSize; i++)
            {
                places[i] = TorroRen.me.unitsPlaces[_start + i];
            }

            for (int i = 0; i < configBalance.nodeSize; i++)
            {
                TorroRen.me.unitsPlaces[_start + i].SetUnit(this);
            }
        }

        public void PlaceClear()
        {
            // Unregisters this unit from each slot it covers and nulls places; a second call does
            // nothing.
            if (places == null) return;
            foreach (CAUnitPlace place in places)
            {
                place.SetUnit(null);
            }

            places = null;
        }

        static void MoveForwardUnitN(Unit _target, int _n, bool recurseCall = false)
        {
            // The battle log line is written before the move, so it reports the request even when
            // the move is blocked.
            string strMoveForward = LocKit.Get("battleLog_unitMoveForward", false).text;
            string u = LocKit.Get(_target.configBalance.sid, false).text;
            strMoveForward = string.Format(strMoveForward, u, _n);
            CABattleLog.PhraseBegin(strMoveForward);

            CABattleLog.PhraseEnd();
            // Dispatch by side, because forward runs toward lower slots for enemies and toward
            // higher slots for the player side.
            if (_target.IsEnemy())
                MoveForwardEnemy(_target, _n, recurseCall);
            else
                MoveForwardMonster(_target, _n, recurseCall);
        }

        static public void SwapPosShade(Unit _target)
        {
            // Swaps the first slots of the current unit and the target. Only places[0] and the
            // slot registration are exchanged, which covers the whole placement for one-slot
            // units.
            Unit _caster = TorroRen.me.GetCurrentUnit();
            CAUnitPlace thisPlace = _caster.places[0];
            float fMoveTime = 0.25f;


            // A released or dead caster stops the swap before anything changes.
            if (_caster != null && !_caster.IsReleased() && _caster.GetHp() > 0)
            {
                _caster.places[0] = _target.places[0];
                _target.places[0].SetUnit(_caster);
                _caster.drawer.SetPlacePos(fMoveTime);
                _caster.SetRenderSortingOrederByPos();

                _caster.OnMovedOnStackAlway();
            }
            else
            {
                return;
            }

            // The target gets only OnMovedOnStackAlway here, so unlike SwapPos its preparation,
            // endOnMove buffs and move event are left alone.
            _target.places[0] = thisPlace;
            thisPlace.SetUnit(_target);
            _target.drawer.SetPlacePos(fMoveTime);
            _target.SetRenderSortingOrederByPos();

            _target.OnMovedOnStackAlway();
        }

        static public void SwapPos(Unit _target)
        {
            Unit _caster = TorroRen.me.GetCurrentUnit();
            // Same first-slot exchange as SwapPosShade, but the target is treated as moved in the
            // stack.
            CAUnitPlace thisPlace = _caster.places[0];
            float fMoveTime = 0.25f;


            if (_caster != null && !_caster.IsReleased() && _caster.GetHp() > 0)
            {
                _caster.places[0] = _target.places[0];
                _target.places[0].SetUnit(_caster);
                _caster.drawer.SetPlacePos(fMoveTime);
                _caster.SetRenderSortingOrederByPos();

                _caster.OnMovedOnStackAlway();
            } else
            {
                return;
            }

            // OnMovedOnStack runs before the target's slot changes: it ends non-strong
            // preparation, fires eventMove and drops endOnMove buffs.
            _target.OnMovedOnStack();
            _target.bMovedInStack = true;
            _target.places[0] = thisPlace;
            thisPlace.SetUnit(_target);
            _target.drawer.SetPlacePos(fMoveTime);
            _target.SetRenderSortingOrederByPos();

            _target.OnMovedOnStackAlway();
        }

        static void MsgMoveBack(Unit _target)
        {
            // Used when a backward move ends or is blocked on a later step: the back-move phrase,
            // if the unit has one and it passes its chance roll, plus a sound.
            _target.PushPhrase("qOnMoveBack");
            SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_move_backward);
        }

        static void MoveBackMonsterN(Unit _target, int _n, bool moveToEmptyPos = false, bool recurseCall = false)
        {
            // Player side, where back means a lower gamePos. Each step swaps with the living unit
            // directly behind, or with moveToEmptyPos steps into an empty slot. Only the first
            // step can use moveToEmptyPos, because the recursive calls pass false.
            if (_target.IsReleased()) return;
            if (_target.currentStat.roots) return;
            int nextPlace = _target.places[0].gamePos;
            nextPlace--;

            float fMoveTime = 0.25f;
            // The target is already at slot 0 and cannot go further back.
            if (nextPlace < 0)
            {
                if (recurseCall) MsgMoveBack(_target);
                return;
            }
            CAUnitPlace nextUnitPlace = TorroRen.me.unitsPlaces[nextPlace];
            Unit nextUnit = nextUnitPlace.GetLifeUnit();
            if (nextUnit == null)
            {
                // Steps into the empty slot behind. The slot is found from the target's first slot
                // minus one.
                if (moveToEmptyPos)
                {
                    _target.PlaceClear();
                    _target.PlaceSet(nextPlace);
                    _target.drawer.SetPlacePos(fMoveTime);
                    _target.SetRenderSortingOrederByPos();
                }
                else
                {
                    if (recurseCall) MsgMoveBack(_target);
                    return;
                }
            }
            else
            {
                // The target takes the first slot of the unit behind, and that unit is placed
                // after the target's span. Example: target at 2, unit behind at 1: target goes to
                // 1 and the other unit to 2.
                int iFirstThrowbackPlace = nextUnit.places[0].gamePos;
                int iSecondThrowbackPlace = iFirstThrowbackPlace + _target.configBalance.nodeSize;
                // Stops if the pushed-forward unit would pass slot 3.
                if (iSecondThrowbackPlace + nextUnit.configBalance.nodeSize - 1 > 3)
                {
                    if (recurseCall) MsgMoveBack(_target);
                    return;
                }

                nextUnit.PlaceClear();
                _target.PlaceClear();

                nextUnit.PlaceSet(iSecondThrowbackPlace);
                _target.PlaceSet(iFirstThrowbackPlace);

                if (!nextUnit.IsReleased())
                {
                    // The unit pushed forward is flagged so its own OnMoveForward can react once.
                    nextUnit.bMovedForward = true;
                    if (!nextUnit.IsReleased())
                    {
                        nextUnit.drawer.SetPlacePos(fMoveTime);
                        nextUnit.SetRenderSortingOrederByPos();
                        nextUnit.OnMovedOnStackAlway();
                    }
                }
                // The thrown unit counts as moved in the stack: preparation can end and endOnMove
                // buffs drop.
                if (!_target.IsReleased())
                {
                    _target.OnMovedOnStack();
                    _target.bMovedInStack = true;
                    if (!_target.IsReleased())
                    {
                        _target.drawer.SetPlacePos(fMoveTime);
                        _target.SetRenderSortingOrederByPos();
                    }
                }
            }

            _n--;

            if (_n == 0)
            {
                MsgMoveBack(_target);
            } else
            {
                MoveBackMonsterN(_target, _n, false, true);
            }
        }

        static void ThrowBackUnitN(Unit _target, int _n, bool moveToEmptyPos = false)
        {
            // Logs the push-back request with the unit's localized name and step count, then
            // dispatches by side.
            string strMoveback = LocKit.Get("battleLog_unitMoveback", false).text;
            string s_uname = LocKit.Get(_target.configBalance.sid, false).text;
            strMoveback = string.Format(strMoveback, s_uname, _n);
            CABattleLog.PhraseBegin(strMoveback);
            CABattleLog.PhraseEnd();

            if (_target.IsEnemy())
                MoveBackEnemyN(_target, _n, moveToEmptyPos, false);
            else
                MoveBackMonsterN(_target, _n, moveToEmptyPos, false);
        }

        static void MoveBackEnemyN(Unit _target, int _n, bool moveToEmptyPos = false, bool recurseCall = false)
        {
            // Enemy side, where back means a higher gamePos.
            if (_target.IsReleased()) return;
            if (_target.currentStat.roots) return;
            int nextPlace = _target.places[0].gamePos;
            // The first slot after the target's span. A value above 7 means the target is already
            // at the back.
            nextPlace += _target.configBalance.nodeSize;
            float fMoveTime = 0.25f;
            if (nextPlace > 7)
            {
                if (recurseCall) MsgMoveBack(_target);
                return;
            }
            CAUnitPlace nextUnitPlace = TorroRen.me.unitsPlaces[nextPlace];
            Unit nextUnit = nextUnitPlace.GetLifeUnit();
            if (nextUnit == null)
            {
                // Moving into an empty space shifts the target by one slot from its first slot,
                // not to nextPlace.
                if (moveToEmptyPos)
                {
                    nextPlace = _target.places[0].gamePos + 1;
                    _target.PlaceClear();
                    _target.PlaceSet(nextPlace);
                    _target.drawer.SetPlacePos(fMoveTime);
                    _target.SetRenderSortingOrederByPos();
                }
                else
                {
                    if (recurseCall) MsgMoveBack(_target);
                    return;
                }
            }
            else
            {
                // The unit behind takes the target's first slot and the target is placed after
                // that unit's span. Example: one-slot target at 5, unit at 6: target to 6, other
                // to 5.
                int iFirstThrowbackPlace = _target.places[0].gamePos;
                int iSecondThrowbackPlace = iFirstThrowbackPlace + nextUnit.configBalance.nodeSize;
                if (iSecondThrowbackPlace + _target.configBalance.nodeSize - 1 > 7)
                {
                    if (recurseCall) MsgMoveBack(_target);
                    return;
                }

                nextUnit.PlaceClear();
                _target.PlaceClear();

                nextUnit.PlaceSet(iFirstThrowbackPlace);
                _target.PlaceSet(iSecondThrowbackPlace);

                // Follow-up work is decided by hp above zero rather than by the released flag.
                if (nextUnit.currentStat.hp > 0)
                {
                    nextUnit.bMovedForward = true;
                    nextUnit.drawer.SetPlacePos(fMoveTime);
                    nextUnit.SetRenderSortingOrederByPos();
                    nextUnit.OnMovedOnStackAlway();
                }

                if (_target.currentStat.hp > 0)
                {
                    _target.OnMovedOnStack();
                    _target.bMovedInStack = true;
                    _target.drawer.SetPlacePos(fMoveTime);
                    _target.SetRenderSortingOrederByPos();

                    _target.OnMovedOnStackAlway();
                }
            }
            _n--;

            if (_n == 0)
            {
                MsgMoveBack(_target);
            }
            else
            {
                MoveBackEnemyN(_target, _n, false, true);
            }
        }
        #endregion

        public void SetRenderSortingOrederByPos()
        {
            // The player side draws higher toward its front (slot 0 at 10 up to slot 3 at 13), and
            // the enemy side draws lower toward its back (slot 4 at 7 down to slot 7 at 4). Front
            // units therefore cover those behind, and the player side covers the enemy side. Other
            // values leave the order unchanged.
            switch (places[0].gamePos)
            {
                case 0: drawer.SetRenderOrder(10); break;
                case 1: drawer.SetRenderOrder(11); break;
                case 2: drawer.SetRenderOrder(12); break;
                case 3: drawer.SetRenderOrder(13); break;

                case 4: drawer.SetRenderOrder(7); break;
                case 5: drawer.SetRenderOrder(6); break;
                case 6: drawer.SetRenderOrder(5); break;
                case 7: drawer.SetRenderOrder(4); break;
            }
        }

        public Unit GetRedirectDamageUnit()
        {
            // Forward redirection passes the hit to the living neighbour in front, then repeats
            // the check from that neighbour, so a chain of units with the buff can pass damage
            // several slots forward.
            if (IsRedirectDamageForward())
            {
                Unit nextUnit = null;
                int iNextUnit;
                if (IsEnemy())
                {
                    // For enemies the front neighbour is at gamePos - 1; at the side boundary
                    // (slot 3 or below) the unit keeps the damage.
                    iNextUnit = places[0].gamePos - 1;
                    if (iNextUnit <= 3)
                        return this;
                    nextUnit = TorroRen.me.unitsPlaces[iNextUnit].GetUnit();
                }
                else
                {
                    // For the player side the neighbour is at gamePos + 1; at slot 4 or above the
                    // unit keeps the damage.
                    iNextUnit = places[0].gamePos + 1;
                    if (iNextUnit >= 4)
                        return this;
                    nextUnit = TorroRen.me.unitsPlaces[iNextUnit].GetUnit();
                }

                // The currently acting unit, a missing unit or a dead unit cannot take redirected
                // damage.
                if (nextUnit == null || nextUnit == TorroRen.me.GetCurrentUnit() || nextUnit.IsReleased() || nextUnit.GetHp() <= 0)
                    return this;

                string log = "redirect " + configBalance.sid + "[" + places[0].gamePos + "]" + " to " + nextUnit.configBalance.sid + "[" + iNextUnit + "]";
                Debug.Log(log);
                PrintText(LocKit.Get("popup_redirect", false).text, UnitInfoText.EType.Damage);
                return nextUnit.GetRedirectDamageUnit();
            }


            // Buff redirection: the first buff that sends damage to a living caster wins and ends
            // the loop. The targets variant picks a random living cast target without ending the
            // loop, so a later buff can still replace that choice.
            Unit returnUnit = this;
            for (int i = 0; i < buffs.Count; i++)
            {
                UnitBuff buff = buffs[i];
                if (buff.config.redirectDamageToCaster)
                {
                    Unit buffCaster = buff.caster;
                    if (buffCaster == null || buffCaster.IsReleased() || buffCaster.GetHp() <= 0)
                        continue;
                    returnUnit = buffCaster;
                    PrintText(LocKit.Get("popup_redirect", false).text, UnitInfoText.EType.Damage);
                    break;
                }else if (buff.config.redirectDamageToCasterWithCheck)
                {
                    Unit buffCaster = buff.caster;
                    if (buffCaster == null || buffCaster.IsReleased() || buffCaster.GetHp() <= 0)
                        continue;
                    // The checked variant also skips a caster that has a skipTurn buff.
                    if (buffCaster.IsControlled())
                        continue;
                    returnUnit = buffCaster;
                    PrintText(LocKit.Get("popup_redirect", false).text, UnitInfoText.EType.Damage);
                    break;
                } else if (buff.config.redirectDamageToTargets && buff.castTargets != null)
                {
                    List<Unit> targetsForChoice = new List<Unit>();
                    for (int j = 0; j < buff.castTargets.Length; j++)
                    {
                        Unit buffTarget = buff.castTargets[j];
                        if (buffTarget == null)
                            continue;
                        if (buffTarget.released)
                            continue;
                        if (buffTarget.GetHp() <= 0)
                            continue;
                        targetsForChoice.Add(buffTarget);
                    }
                    if (targetsForChoice.Count > 0)
                    {
                        // Uniform pick among the living cast targets; Range excludes its upper
                        // bound, so every index is possible.
                        int r = UnityEngine.Random.Range(0, targetsForChoice.Count);
                        returnUnit = targetsForChoice[r];
                    }
                }
            }

            if (returnUnit == null)
                returnUnit = ForwardUnitProtectMe();
            
            return returnUnit;
        }

        Unit ForwardUnitProtectMe()
        {
            return null;
        }

        bool IsRedirectDamageForward()
        {
            // Each call rolls again for every buff with a chance. Example: chance 30 redirects on
            // rolls 0-29, 30 of 100. A buff with the plain redirect flag redirects every time.
            for (int i = 0; i < buffs.Count; i++)
            {
                int chanceRd = buffs[i].config.chanceRedirectDamageToForward;
                if (chanceRd > 0)
                {
                    int rnd = UnityEngine.Random.Range(0, 100);
                    if (chanceRd > rnd)
                        return true;
                }

                if (buffs[i].config.redirectDamageToForward)
                    return true;
            }
            return false;
        }

        UnitAffect AffectByAbility(UnitAbility _a, bool _withoutAfterMech = false, bool toPrepareAttack = false, UnitStat _customStat = null)
        {
            // Builds a fresh UnitAffect from the ability's configs and this unit's current stats.
            // Nothing is applied to anyone here; _customStat is the target's stat, used only by
            // the target-stat damage branch.
            UnitAffect aff = new UnitAffect();
            if (_a == null)
            {
                Debug.Log("AffectByAbility ability == null");
                return aff;
            }
            aff.unitAbility = _a;
            aff.breakTargetPrepare = _a.configBalance.breakTargetPrepare;
            aff.critAnyway = currentStat.critAnyway;
            aff.critNever = _a.configBalance.critNever;
            aff.goShowSummon = _a.configBalance.goShowSummon;
            aff.addZoom = _a.configSystem.addZoom;
            aff.magicAttack = _a.configBalance.magic;
            aff.dontRedirect = _a.configBalance.dontRedirect;
            aff.onBackPlane = _a.configBalance.onBackPlane;
            aff.caster = this;
            aff.skillI = _a.id;
            aff.cameraShake = _a.configSystem.cameraShake;
            aff.hardAnimDamage = _a.configSystem.hardAnimDamage;
            // Crit power for damage and for dread start from the same sum: the ability's value
            // plus the caster's bonus.
            aff.critPower = _a.configBalance.critPower + currentStat.critPowerAdd;
            aff.critPowerDread = _a.configBalance.critPower + currentStat.critPowerAdd;
            aff.stressToHeroMana = _a.configBalance.stressToHeroMana;
            aff.dmgMultiplerIfStressHalf = _a.configBalance.dmgMultiplerIfStressHalf;

            aff.manaDamage = _a.configBalance.manaDamage;

            aff.chanceKillOnDreadDamage = currentStat.chanceKillOnDreadDamage;

            aff.lifeSteal = _a.configBalance.lifeSteal;
            aff.damageHpPercent = _a.configBalance.damageHpPercent;
            aff.damageAddIfHpTargetFull = _a.configBalance.damageAddIfHpTargetFull;
            aff.plusDamagePerArmor = _a.configBalance.plusDamagePerArmor;

            // Each ignore flag is set when either the ability or the caster's stats grant it.
            aff.ignoreDefStats = _a.configBalance.ignoreDefStats || currentStat.ignoreDefStats;
            aff.ignoreDodge = _a.configBalance.ignoreDodge || currentStat.ignoreDodge;
            aff.ignoreWard = _a.configBalance.ignoreWard || currentStat.ignoreWard;
            aff.ignoreArmor = _a.configBalance.ignoreArmor || currentStat.ignoreArmor;
            aff.useHHMark = _a.configBalance.useHHMark;

            aff.damageByDebuffNumTarget = _a.configBalance.damageByDebuffNumTarget;

            aff.prepWithAttack = _a.configBalance.prepWithAttack;

            aff.damageByPosScale = _a.configBalance.damageByPosScale;

            // The self buff is carried only when the ability applies it on hit; otherwise buffSelf
            // keeps UnitAffect's default.
            if (_a.configBalance.buffSelfOnHit)
                aff.buffSelf = _a.configBalance.buffSelf;
            aff.buffTarget = _a.configBalance.buffTarget;
            aff.buffTargetFemaly = _a.configBalance.buffTargetFemaly;
            aff.buffTargetMale = _a.configBalance.buffTargetMale;
            aff.buffTargetRnd = _a.configBalance.buffTargetRnd;
            aff.buffTargetIfSanityLose = _a.configBalance.buffTargetIfSanityLose;

            // Truncated product, then a flat bonus. Example: accuracy 90 at multiplier 0.85 gives
            // 76 (76.5 truncated), plus addAccuracy.
            aff.accuracy = (int)(currentStat.accuracy * _a.configBalance.accuracy);
            aff.accuracy += _a.configBalance.addAccuracy;

            aff.luck = currentStat.luck + _a.configBalance.luck;
            aff.objectInPlace = _a.configBalance.objectInPlace;
            GameData data = GameData.Instance();

            float fDread = _a.configBalance.dread;

            float fCasterDebCount = 0;
            // Counts the caster's Debuff, Burn and Mark buffs; the count feeds both the dread and
            // damage bonuses below.
            for (int i = 0; i < buffs.Count; i++)
            {
                UnitBuff buff = buffs[i];
                if ("Debuff" == buff.config.type || "Burn" == buff.config.type || "Mark" == buff.config.type)
                    fCasterDebCount++;
            }

            if (_a.configBalance.dreadByDebuffNumCaster != 0)
            {
                // Example: 3 such buffs at 0.2 per buff add 0.6 to the dread factor.
                fDread += fCasterDebCount * _a.configBalance.dreadByDebuffNumCaster;
            }

            float fDmgUp = _a.configBalance.damage;
            // With at least one such buff the ability's base damage factor is replaced, not
            // increased; the per-buff bonus is added afterwards.
            if (_a.configBalance.damageIfHaveDebuffCaster != 0 && fCasterDebCount > 0)
                fDmgUp = _a.configBalance.damageIfHaveDebuffCaster;
            if (_a.configBalance.damageByDebuffNumCaster != 0)
            {
                fDmgUp += fCasterDebCount * _a.configBalance.damageByDebuffNumCaster;
            }

            // Shared multiplier for damage and dread: percent stat plus its bonus, plus
            // damageByNumBuffValue for each buff whose sid matches the named buff.
            float multiplyDmgFromBuf = currentStat.damagePersent;
            multiplyDmgFromBuf += currentStat.damagePersentPlus;
            if (_a.configBalance.damageByNumBuff != string.Empty)
            {
                foreach (UnitBuff _b in buffs)
                {
                    if (_b.config.sid == _a.configBalance.damageByNumBuff)
                        multiplyDmgFromBuf += _a.configBalance.damageByNumBuffValue;
                }
            }

            int currentAttackMIn = currentStat.attackMin;
            int currentAttackMax = currentStat.attackMax;
            int currentDreadMin = currentStat.dreadMin;
            int currentDreadMax = currentStat.dreadMax;

            if (currentStat.attackByLoseStress != 0)
            {
                // Bonus scales with the share of sanity lost. Example: sanity 30 of 100 with
                // attackByLoseStress 10 gives round(0.7 × 10) = 7 added to both attack bounds.
                float sanity = 1.0f - (float)currentStat.sanity / (float)currentStat.iMaxSanity;
                int iDmgPlus = Mathf.RoundToInt(sanity * currentStat.attackByLoseStress);
                currentAttackMIn += iDmgPlus;
                currentAttackMax += iDmgPlus;
            }

            // System.Math.Round rounds halves to even. Example: attackMin 10, factor 1.2, cheat
            // multiplier 1, buff multiplier 1.1 gives 13.2, then 13, before constDamageMin is
            // added.
            aff.damageMin = (int)global::System.Math.Round(currentAttackMIn * fDmgUp * data.data.cheatDmgMultipler * multiplyDmgFromBuf);
            aff.damageMax = (int)global::System.Math.Round(currentAttackMax * fDmgUp * data.data.cheatDmgMultipler * multiplyDmgFromBuf);

            // Dread is also scaled by the caster's dreadPercent.
            aff.dreadMin = (int)global::System.Math.Round(currentDreadMin * fDread * data.data.cheatDmgMultipler * multiplyDmgFromBuf * currentStat.dreadPercent);
            aff.dreadMax = (int)global::System.Math.Round(currentDreadMax * fDread * data.data.cheatDmgMultipler * multiplyDmgFromBuf * currentStat.dreadPercent);

            aff.damageMin += _a.configBalance.constDamageMin;
            aff.damageMax += _a.configBalance.constDamageMax;
            aff.dreadByTargetInflictedDamage = _a.configBalance.dreadByTargetInflictedDamage * multiplyDmgFromBuf * currentStat.dreadPercent;
            aff.damageByLoseSanity = _a.configBalance.damageByLoseSanity * multiplyDmgFromBuf;

            aff.prepWithAttack = _a.configBalance.prepWithAttack;

            if (_a.configBalance.damageByTargetStat != 0 || _a.configBalance.dreadByTargetStat != 0)
            {
                // When the ability scales with a target stat, all four bounds are replaced by
                // values computed from _customStat.
                UnitAffect statAff = UnitAffect.AffectByStat(_customStat, _a.configBalance.damageByTargetStat, _a.configBalance.dreadByTargetStat, this);
                aff.damageMin = statAff.damageMin;
                aff.damageMax = statAff.damageMax;
                aff.dreadMin = statAff.dreadMin;
                aff.dreadMax = statAff.dreadMax;
            }

            // A preparation ability deals nothing and cannot crit when used to start preparing.
            // When toPrepareAttack is set, for the later reaction attack, this is skipped and the
            // numbers stay.
            if (_a.HaveMechanic("prepareMode") && !toPrepareAttack && !_a.configBalance.prepWithAttack)
            {
                aff.damageMin = 0;
                aff.damageMax = 0;
                aff.dreadMin = 0;
                aff.dreadMax = 0;
                aff.critNever = true;
            }

            if (toPrepareAttack)
            {
                // Prepared attacks do not reapply the ability's self buff.
                aff.buffSelf = string.Empty;
            }

            aff.dreadByDebuffNumTarget = _a.configBalance.dreadByDebuffNumTarget * multiplyDmgFromBuf * currentStat.dreadPercent;

            // Counterattacks and other reactions pass _withoutAfterMech, so they leave no
            // after-return callbacks.
            if (!_withoutAfterMech)
                aff.afterReturnPlace = _a.tragetAfterReturnPlace;
            aff.animTarget = _a.configSystem.animTarget;

            aff.targetFx = _a.configSystem.targetFx;
            aff.targetDamageColor = _a.configSystem.targetDamageColor;
            aff.fxOnBloodTarget = _a.configSystem.fxOnBloodTarget;
            aff.fxOnTarget = _a.configSystem.fxOnTarget;

            // Tells BeginAttack to size the number of animation hits from the targets' positive
            // buffs.
            aff.attackNumByBuffsTargets = _a.configBalance.attackNumByBuffsTargets;
            return aff;
        }

        //--- API
        /// <summary>
        /// Возвращает позицию юнита порядка размещения
        /// </summary>
        public CAUnitPlace GetPlace()
        {
            // Null while the unit is between PlaceClear and PlaceSet.
            return places[0];
        }

        /// <summary>
        /// Возвращает текущую позицию юнита
        /// </summary>
        public Vector3 GetPos()
        {
            return drawer.pos;
        }

        public Vector3 GetTargetMovePos()
        {
            // While the drawer is moving, this returns the destination rather than the current
            // position.
            if (drawer.moveToPoint)
                return drawer.moveTargetPos;
            else
                return drawer.pos;
        }

        /// <summary>
        /// Возвращает активную способность
        /// </summary>
        public UnitAbility GetActiveAbility()
        {
            return activeAbility;
        }

        /// <summary>
        /// Юнит удален с поля боя
        /// </summary>
        public bool IsReleased()
        {
            return released;
        }

        /// <summary>
        /// Юнит врага
        /// </summary>
        public bool IsEnemy()
        {
            return bEnemySide;
        }

        /// <summary>
        /// Возвращает баланс
        /// </summary>
        public UnitCBalance GetConfigBalance()
        {
            return configBalance;
        }

        /// <summary>
        /// Возвращает настройки
        /// </summary>
        public UnitCSystem GetConfigSystem()
        {
            return configSystem;
        }

        /// <summary>
        /// Возвращает текущее здоровье
        /// </summary>
        public int GetHp()
        {
            return currentStat.hp;
        }

        public int GetMaxHp()
        {
            return currentStat.iMaxHp;
        }

        /// <summary>
        /// Возвращает текущий стресс
        /// </summary>
        public int GetSanity()
        {
            return currentStat.sanity;
        }

        public int GetMaxSanity()
        {
            return currentStat.iMaxSanity;
        }

        /// <summary>
        /// Ход не был совершен
        /// </summary>
        public bool IsHaveTurn()
        {
            return bHaveTurn;
        }

        /// <summary>
        /// Юнит принимает решения
        /// </summary>
        public bool IsMyTurn()
        {
            return bMyTurn;
        }

        public void SetHaveTurn(bool _b)
        {
            // Plain setter: writes the flag only when it changes.
            if (_b != bHaveTurn)
                bHaveTurn = _b;
        }

        /// <summary>
        /// Юнит принимает решения
        /// </summary>
        public bool SetMyTurn(bool _b)
        {
            // Dead or released units refuse the turn and return false.
            if (released || GetHp() <= 0)
                return false;

            perkIncDebufThisTurn = false;

            if (_b != bMyTurn)
            {
                bMyTurn = _b;
            }

            // Starting returns OnStartTurn's verdict: false means the turn was lost to a skip,
            // death or escape. Ending runs OnEndTurn, then asks TorroRen.me to recompute
            // initiative order.
            if (_b)
            {
                return OnStartTurn();
            }
            else
            {
                OnEndTurn();
                TorroRen.me.UpdateIniciative();
                return true;
            }
        }

        /// <summary>
        /// Есть ли пропуск хода?
        /// </summary>
        public bool IsSkipTurn()
        {
            // Same test as IsControlled: any buff with skipTurn.
            foreach (UnitBuff _buff in buffs)
            {
                if (_buff.config.skipTurn)
                    return true;
            }
            return false;
        }
        //Контр атака
        public bool OnCounterAttack()
        {
            // Units with a skipTurn buff do not counterattack. Otherwise three sources are tried
            // in order: armor-absorb counters, ordinary counterattacks from preparation, then the
            // counter-miss ability. Each call fires at most one attack and returns true, leaving
            // later queue entries for the next call.
            if (!IsSkipTurn())
            {
                if (prepareMode)
                {
                    if (prepareAbility.HaveMechanic("counterAttackIfAbsorb"))
                    {
                        // Entries for dead or released attackers are dropped; the first valid one
                        // is attacked with the prepared ability as a reaction that cannot itself
                        // be countered.
                        while (listCounterAbsorb.Count > 0)
                        {
                            Unit unitAttackedMe = listCounterAbsorb[0];
                            listCounterAbsorb.RemoveAt(0);

                            if (unitAttackedMe.GetHp() <= 0) continue;
                            if (unitAttackedMe.IsReleased()) continue;

                            UnitAffect aff = AffectByAbility(prepareAbility, true, true, unitAttackedMe.currentStat);
                            aff.dontCounterAttack = true;
                            funcAfterReturPlace = null;

                            List<Unit> la = new List<Unit>();
                            la.Add(unitAttackedMe);
                            TorroRen.me.AffectUnits(this, la, aff, EAffectMoment.OnHit, prepareAbility.configSystem.showType, false);
                            return true;
                        }
                    }

                    // The inflicted-damage variant only answers attackers that dealt damage during
                    // their turn.
                    bool needInflictedDamage = prepareAbility.HaveMechanic("counterAttackAllInflictedDamage");
                    if (prepareAbility.HaveMechanic("counterAttack") || prepareAbility.HaveMechanic("counterAttackAll") || needInflictedDamage)
                    {
                        while (listCounterAttackList.Count > 0)
                        {
                            Unit unitAttackedMe = listCounterAttackList[0];
                            listCounterAttackList.RemoveAt(0);

                            if (unitAttackedMe.GetHp() <= 0) continue;
                            if (unitAttackedMe.IsReleased()) continue;

                            if (needInflictedDamage && unitAttackedMe.inflictedDamageLastTurn <= 0) continue;

                            UnitAffect aff = AffectByAbility(prepareAbility, true, true, unitAttackedMe.currentStat);
                            aff.dontCounterAttack = true;
                            funcAfterReturPlace = null;

                            drawer.prepareAttack = true;

                            List<Unit> la = new List<Unit>();
                            la.Add(unitAttackedMe);
                            TorroRen.me.AffectUnits(this, la, aff, EAffectMoment.OnHit, prepareAbility.configSystem.showType, false);
                            return true;
                        }
                    }
                }

                // A negative counterMissAbility disables counter-miss attacks.
                if (configBalance.counterMissAbility >= 0)
                {
                    while (listUnitMissToMe.Count > 0)
                    {
                        UnitMissToMe unitMissToMe = listUnitMissToMe[0];
                        listUnitMissToMe.RemoveAt(0);

                        if (unitMissToMe.unit.GetHp() <= 0) continue;
                        if (unitMissToMe.unit.IsReleased()) continue;

                        UnitAffect aff = AffectByAbility(abilities[configBalance.counterMissAbility], true, true, unitMissToMe.unit.currentStat);
                        // Dread is multiplied by the number of misses. Example: 2 misses with
                        // dread 5-8 becomes 10-16.
                        aff.dreadMin *= unitMissToMe.count;
                        aff.dreadMax *= unitMissToMe.count;
                        aff.dontCounterAttack = true;
                        funcAfterReturPlace = null;

                        List<Unit> la = new List<Unit>();
                        la.Add(unitMissToMe.unit);
                        TorroRen.me.AffectUnits(this, la, aff, EAffectMoment.OnHit, abilities[configBalance.counterMissAbility].configSystem.showType, false);
                        return true;
                    }
                }
            }

            // No attack fired, so all three queues are emptied.
            listCounterAttackList.Clear();
            listCounterAbsorb.Clear();
            listUnitMissToMe.Clear();
            return false;
        }

        public bool OnMoveForward()
        {
            // Consumes the flag set when a throw-back pushed this unit forward, so the reaction
            // runs at most once per push.
            if (!bMovedForward)
                return false;
            bMovedForward = false;

            if (prepareMode && prepareAbility.HaveMechanic("rndDreadOnMoveForward"))
            {
                Debug.Log("rndDreadOnMoveForward");
                funcAfterReturPlace = null;
                drawer.prepareAttack = true;

                Unit[] targets;
                // Picks one random living opponent: player-side units for an enemy, enemies
                // otherwise.
                if (IsEnemy())
                    targets = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);
                else
                    targets = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);

                if (targets.Length > 0)
                {
                    List<Unit> la = new List<Unit>();
                    la.Add(targets[UnityEngine.Random.Range(0, targets.Length)]);
                    UnitAffect aff = AffectByAbility(prepareAbility, true, true, la[0].currentStat);
                    TorroRen.me.AffectUnits(this, la, aff, EAffectMoment.OnHit, prepareAbility.configSystem.showType, false);
                    return true;
                }
            }
            return false;
        }

        public void OnMovedOnStackAlway()
        {
            // Runs whenever the placement changes, including for a unit that was only displaced by
            // someone else's move.
            if (string.Empty != configBalance.buffOnMove)
                AddBuff(configBalance.buffOnMove, this, false);
        }

        /// <summary>
        /// Была перемещение к текущему юниту
        /// </summary>
        public void OnMovedOnStack()
        {
            // Preparation ends unless it is strong or ignorePrepOutThisTurn is set; then eventMove
            // fires and endOnMove buffs end and are removed.
            unitMovedAfterLastTurn = true;
            if (!ignorePrepOutThisTurn && prepareMode && !prepareAbility.configBalance.strongPrepare)
                OutFromPrepMode();

            if (eventMove != null)
                eventMove(this);

            List<UnitBuff> newBuffList = new List<UnitBuff>();
            foreach (UnitBuff unitBuff in buffs)
            {
                if (unitBuff.config.endOnMove)
                {
                    unitBuff.OnEnd();
                }else
                {
                    newBuffList.Add(unitBuff);
                }
            }
            buffs = newBuffList;

            // The drawer is null after Release, so the info panels are refreshed only for a live
            // unit.
            if (!IsReleased())
            {
                drawer.unitInfo.UpdateInfo();
                drawer.buffsInfo.UpdateInfo();
            }
        }

        void OutFromPrepMode()
        {
            // Leaves preparation: clears the prepared ability, plays the prep-out animation, then
            // notifies owned objects and ends prep-bound buffs, in that order.
            if (prepareMode)
            {
                Debug.Log("OutFromPrepMode");
                prepareMode = false;
                if (prepareAbility != null)
                    prepareAbility = null;

                drawer.prepareAttack = false;
                drawer.AnimPrepOut();

                ObjectsPrepOut();
                BuffsPrepOut();
            }
        }

        void ObjectsPrepOut()
        {
            // Owned objects get their prep-out call, then the owner forgets them all.
            foreach (ObjectInPlace oip in listOwnerPlaceObject)
            {
                oip.OwnerPrepOut();
            }
            listOwnerPlaceObject.Clear();
        }

        void BuffsPrepOut()
        {
            List<UnitBuff> buff = new List<UnitBuff>();
            for (int i = 0; i < buffs.Count; i++)
            {
                UnitBuff unitBuff = buffs[i];
                // Buffs marked endIfPrepOut are dropped, and those with minusOnEnd first subtract
                // their stats. Stats are then rebuilt, and a unit left at 0 hp or less dies with
                // the Debuff cause.
                if (!unitBuff.config.endIfPrepOut)
                {
                    buff.Add(unitBuff);
                } else
                {
                    if (unitBuff.config.minusOnEnd)
                        currentStat.Minus(unitBuff.config, true);
                }
                unitBuff.OnEnd();
            }
            buffs = buff;
            CalculateStats();

            if (currentStat.hp <= 0)
                Die(null, EKillАFeature.Debuff);

            if(!released)
                drawer.buffsInfo.UpdateInfo();
        }

        public void OnStartCombat()
        {
            // The vs-female opener is tried when any living opposite-side unit is female; the
            // generic opener is tried as well.
            bool bEenemyFemale = false;
            Unit[] allUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosAll);
            foreach (Unit u in allUnits)
            {
                if (u != null)
                    if (u.IsEnemy() != IsEnemy())
                        if (u.configSystem.female)
                            bEenemyFemale = true;
            }
            if (bEenemyFemale)
                PushPhrase("qStartCombatVsfemale");

            PushPhrase("qStartCombat");

            // Opened talents grant starting buffs to specific unit sids, then the unit's own
            // startSelfBuff is added, and stats are rebuilt once at the end.
            GameData data = GameData.Instance();
            if ("vampire" == configBalance.sid && data.IsTalantOpen("vampireImproves"))
            {
                AddBuff("talant_vampireImproves", this, false, false, false);
            }

            if ("banshee" == configBalance.sid || "lostSoul" == configBalance.sid)
            {
                if (data.IsTalantOpen("extractTheSpirits"))
                {
                    AddBuff("talant_extractTheSpirits", this, false, false, false);
                }
            }

            if ("darkKnight" == configBalance.sid)
            {
                if (data.IsTalantOpen("darkKnightImprove"))
                {
                    AddBuff("global_DkAttack", this, false, false, false);
                }
            }

            if ("mummy" == configBalance.sid)
            {
                if (data.IsTalantOpen("masterEmbalmer"))
                {
                    AddBuff("talantMasterEmbalmer", this, false, false, false);
                }
            }

            if ("brideOfIratus" == configBalance.sid)
            {
                if (data.IsTalantOpen("lovePotion"))
                {
                    AddBuff("talantLovePotion", this, false, false, false);
                }
            }

            if ("banshee" == configBalance.sid || "lostSoul" == configBalance.sid || "shade" == configBalance.sid)
            {
                if (data.IsTalantOpen("blackIncence"))
                {
                    AddBuff("talantBlackIncense", this, false, true, false);
                }
            }

            if ("lich" == configBalance.sid || "shade" == configBalance.sid || "vampire" == configBalance.sid)
            {
                if (data.IsTalantOpen("theBlackestLodge"))
                {
                    AddBuff("talantTheBlackestLodge", this, false, false, false);
                }
            }

            if ("zombie" == configBalance.sid && data.IsTalantOpen("explosives"))
                AddBuff("talant_explosives", this, false, false, false);

            if ("zombie" == configBalance.sid && data.IsTalantOpen("chemicals"))
                AddBuff("talant_chemicals", this, false, false, false);

            if (string.Empty != configBalance.startSelfBuff)
                AddBuff(configBalance.startSelfBuff, this, false, true);

            CalculateStats();
        }

        public void OnStartActionTurn()
        {
        }

        bool OnStartTurn()
        {
            // Per-turn counters and reaction queues reset before anything else, so reactions from
            // the previous turn are not carried over.
            inflictedDamageLastTurn = 0;

            listCounterAttackList.Clear();
            listCounterAbsorb.Clear();

            listUnitMissToMe.Clear();
            unitMovedAfterLastTurn = false;

            CABattleLog.Print("-------------------------------------------------------------------------");

            // Integer division: max hp 100 gives a threshold of 33.
            if (currentStat.hp <= currentStat.iMaxHp / 3)
            {
                PushPhrase("qStartTurnLowHp");
            }

            // Slots 3 and 4 are the front slots of the two sides.
            if (places[0].gamePos == 3 || places[0].gamePos == 4)
            {
                PushPhrase("qStartTurnOnFirstPos");
            }

            // Counts living units on this unit's side, itself included; a count of 1 means it is
            // alone.
            int iLifeCurrent = 0;
            Unit[] allUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosAll);
            foreach (Unit u in allUnits)
            {
                if (u.IsEnemy() != IsEnemy())
                    continue;
                iLifeCurrent++;
            }
            if (iLifeCurrent == 1)
                PushPhrase("qStartTurnOne");

            PushPhrase("qStartTurn");

            // Buff processing can skip the turn, kill the unit or release it; any of these loses
            // the turn.
            if (TurnBuffs() || released)
                return false;

            if (eventOnTurnStart != null)
                eventOnTurnStart(this);

            if (IsEnemy())
            {
                // Bosses and elites never flee here; they may enrage once instead. Example: escape
                // chance 30 enrages on rolls 0-29.
                if (configBalance.boss || configSystem.quality == "elit")
                {
                    if (!bEnrage)
                    {
                        int escapeChance = GetEscapeChance();
                        int roll = UnityEngine.Random.Range(0, 100);
                        Debug.Log("Roll Enrage: " + roll + " need < " + escapeChance);
                        if (escapeChance > roll)
                        {
                            Enrage();
                        }
                    }
                }
                else if (TorroRen.me.IsItLastEnemy(this) && !configBalance.dontEscape)
                {
                    // A normal enemy rolls to flee only when it is the last enemy and its config
                    // allows fleeing; the second GetEscapeChance call only logs the breakdown.
                    int escapeChance = GetEscapeChance();
                    int roll = UnityEngine.Random.Range(0, 100);
                    Debug.Log("Roll Escape: " + roll + " need < " + escapeChance);
                    if (escapeChance > roll)
                    {
                        GetEscapeChance(true);
                        if (Escape())
                        {
                            bEscaped = true;
                            return false;
                        }
                    }
                }
            }

            //Препарация
            bool prepFlagRelease = false;

            // A running preparation ends at turn start. postPrepare can fire a follow-up:
            // useAbility2 ends the turn at once, while useAbility3 and scoutShotToMark continue
            // the turn with action points possibly zeroed; the kamikadze cases explode and return
            // without leaving prep mode.
            if (prepareMode)
            {
                prepFlagRelease = true;
                switch (postPrepare)
                {
                    case "useAbility2":
                        OutFromPrepMode();
                        UseAbility(2);
                        currentStat.actionPoints = 0;
                        return true;
                    case "useAbility3":
                        OutFromPrepMode();
                        UseAbility(3);
                        currentStat.actionPoints = 0;
                        break;
                    case "scoutShotToMark":
                        OutFromPrepMode();
                        if (ScoutShotToMark())
                        {
                            currentStat.actionPoints = 0;
                        }
                        TorroRen.me.hackNextUnitContinue = false;
                        break;
                    case "kamikadze":
                        MechKamikadze();
                        return true;
                    case "kamikadzeMega": MechKamikadzeMega();return true;
                    
                }
                
                OutFromPrepMode();
            }

            // Each living owned object gets its owner-turn tick.
            foreach (ObjectInPlace oip in listOwnerPlaceObject)
            {
                if (oip.life)
                {
                    oip.OnTurnOwner();
                }
            }

            // Springs the trap set by the last attack: the first living hh_trap is released, and a
            // living unit standing on its slot is attacked with ability index 6, with one extra
            // action point granted.
            if (attackTrapOnStartTurn)
            {
                Debug.Log("Attack To Trap");
                attackTrapOnStartTurn = false;
                ObjectInPlace hhTrap = null;
                foreach (ObjectInPlace oip in listOwnerPlaceObject)
                {
                    if (!oip.life) continue;
                    if ("hh_trap" == oip.config.sid)
                    {
                        hhTrap = oip;
                        hhTrap.Release();
                        break;
                    }
                }
                if (hhTrap == null)
                {
                    Debug.Log("Trap Dont Found");
                }
                else
                {
                    Unit trapLastPlace = hhTrap.place.GetLifeUnit();
                    if (trapLastPlace != null)
                    {
                        currentStat.actionPoints++;

                        UnitAbility myAbilityMove = abilities[indexAbilityMove];
                        string st;
                        ActivateAbility(myAbilityMove, out st);
                        UnitAffect aff = AffectByAbility(myAbilityMove, true, false, trapLastPlace.currentStat);

                        List<Unit> temp_lu_list = new List<Unit>();
                        temp_lu_list.Add(trapLastPlace);
                        TorroRen.me.AffectUnits(this, temp_lu_list, aff, EAffectMoment.OnHit, myAbilityMove.configSystem.showType, false);
                    }
                }
            }

            // Any other living hh_trap left after that is released.
            foreach (ObjectInPlace oip in listOwnerPlaceObject)
            {
                if (!oip.life) continue;
                if ("hh_trap" == oip.config.sid)
                    oip.Release();
            }

            // Tells the AI whether preparation ended this turn.
            if (aiModule != null)
            {
                aiModule.outFromPrepNow = prepFlagRelease;
                aiModule.OnStartTurn();
            }
            return true;
        }

        bool ScoutShotToMark()
        {
            // Uses ability 3 with normal targeting, then replaces the targets with the unit
            // standing on the last living scout_mark. The shot only fires when such a unit exists.
            int iAbility = 3;
            UnitAbility ab = abilities[iAbility];
            TorroRen.me.ActiveUnitAbility(iAbility, false);
            List<Unit> target = TorroRen.me.GetTargetByAbility(this, abilities[iAbility]);
            string st;
            ActivateAbility(ab, out st);
            UnitAffect aff = AffectByAbility(ab, true, false, target[0].currentStat);
            ObjectInPlace mark = null;
            foreach (ObjectInPlace oip in listOwnerPlaceObject)
            {
                if (!oip.life) continue;
                if (oip.config.sid != "scout_mark") continue;
                mark = oip;
            }
            if (mark != null)
            {
                Unit trapLastPlace = mark.place.GetLifeUnit();
                if (trapLastPlace != null)
                {
                    target.Clear();
                    target.Add(trapLastPlace);
                    TorroRen.me.AffectUnits(this, target, aff, EAffectMoment.OnHit, ab.configSystem.showType, false);
                    return true;
                }
            }
            // Both exits return true, so OnStartTurn zeroes action points whether or not the shot
            // fired.
            return true;
        }

        void UseAbility(int i)
        {
            // Fires ability i at once against its default targets, as an on-hit affect built from
            // the first target's stats.
            UnitAbility ab = abilities[i];
            TorroRen.me.ActiveUnitAbility(i, false);
            List<Unit> target = TorroRen.me.GetTargetByAbility(this, abilities[i]);
            string st;
            ActivateAbility(ab, out st);
            UnitAffect aff = AffectByAbility(ab, true, false, target[0].currentStat);
            TorroRen.me.AffectUnits(this, target, aff, EAffectMoment.OnHit, ab.configSystem.showType, false);
            TorroRen.me.hackNextUnitContinue = false;
        }

        void OnEndTurn()
        {
        }

        bool TurnBuffs()
        {
            // Applies each buff's per-turn effects in list order, counts down its turns and keeps
            // only buffs with turns left or marked infinite.
            List<UnitBuff> newBuffList = new List<UnitBuff>();
            UnitBuff buff;
            bool bSkipTurn = false;
            for (int i = 0; i < buffs.Count; i++)
            {
                buff = buffs[i];

                if (buff.config.skipTurn)
                {
                    bSkipTurn = true;
                }

                // Chance skip. Example: chanceSkipTurn 25 skips on rolls 0-24.
                if (buff.config.chanceSkipTurn > 0)
                {
                    int rn = UnityEngine.Random.Range(0, 100);
                    if (rn < buff.config.chanceSkipTurn)
                        bSkipTurn = true;
                }

                if (buff.config.damageTarget != 0)
                {
                    // A negative damageTarget heals. The cap is the larger of current and max hp,
                    // so the heal never lowers hp that is already above max. Example: 90/100
                    // healing 20 gives 100.
                    int curHPmax = global::System.Math.Max(currentStat.hp, currentStat.iMaxHp);
                    currentStat.hp -= buff.config.damageTarget;

                    if (buff.config.damageTarget > 0)
                        PrintText("" + buff.config.damageTarget, UnitInfoText.EType.Damage);
                    else
                    {
                        currentStat.hp = global::System.Math.Min(curHPmax, currentStat.hp);
                        PrintText("" + (-buff.config.damageTarget), UnitInfoText.EType.Heal);
                    }
                }

                if (buff.config.dreadDamageTarget != 0)
                {
                    // True when sanity was already at zero or below; only then does
                    // ProcessSanityChecks roll for death.
                    bool bAfterSanityHardCheck = currentStat.sanity <= 0;

                    currentStat.sanity -= buff.config.dreadDamageTarget;

                    if (buff.config.dreadDamageTarget > 0)
                        PrintText("" + buff.config.dreadDamageTarget, UnitInfoText.EType.Dread);
                    else
                        PrintText("" + (-buff.config.dreadDamageTarget), UnitInfoText.EType.Heal);
                    ProcessSanityChecks(buff.caster, bAfterSanityHardCheck);
                }

                if (buff.config.chanceChangePos != 0)
                {
                    int rn = UnityEngine.Random.Range(0, 100);
                    if (rn < buff.config.chanceChangePos)
                    {
                        MoveToRandPos();
                    }
                }

                // OnTurn reports that its damage killed the unit: the loop stops at once, and the
                // dead unit's buffs from this one on are dropped; Die has run their death hooks.
                if (buff.OnTurn(this))
                {
                    bSkipTurn = true;
                    break;
                }

                // Example: a buff with turnLeft 1 drops to 0 here and is ended and removed, after
                // its effects for this turn have applied.
                if (!buff.config.infinite)
                    buff.turnLeft--;
                if (buff.turnLeft > 0 || buff.config.infinite)
                {
                    newBuffList.Add(buff);
                }
                else
                {
                    if (buff.config.minusOnEnd)
                    {
                        currentStat.Minus(buff.config, true);
                        buff.OnEnd();
                    }else
                        buff.OnEnd();
                }
            }
            // The surviving list replaces buffs, and stats are rebuilt once from it.
            buffs = newBuffList;
            CalculateStats();

            // Death from buff damage is attributed to the Debuff cause; a surviving unit that lost
            // its turn shows the skip popup.
            if (currentStat.hp <= 0)
            {
                Die(null, EKillАFeature.Debuff);
            } else if (bSkipTurn && currentStat.hp > 0)
            {
                PrintText(LocKit.Get("popup_skip_turn", false).text, UnitInfoText.EType.Damage);
            }

            if (!released)
                drawer.buffsInfo.UpdateInfo();

            return bSkipTurn;
        }

        void MoveToRandPos()
        {
            Debug.Log("MoveToRandPos");
            // Candidate slots are the first slots of the other living units on the same side.
            List<int> avalablePos = new List<int>();
            if (IsEnemy())
            {
                Unit[] allEnemy = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
                foreach (Unit u in allEnemy)
                {
                    int iP = u.GetPlace().gamePos;
                    if (iP == places[0].gamePos) continue;
                    avalablePos.Add(iP);
                }
                
            } else
            {
                Unit[] allMonsters = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);
                foreach (Unit u in allMonsters)
                {
                    int iP = u.GetPlace().gamePos;
                    if (iP == places[0].gamePos) continue;
                    avalablePos.Add(iP);
                }
            }

            Debug.Log("avalablePos.Count = " + avalablePos.Count);

            if (avalablePos.Count == 0) return;
            int iMoveTo = avalablePos[UnityEngine.Random.Range(0, avalablePos.Count)];
            Debug.Log("MoveTo = " + iMoveTo);
            float fMoveTime = 0.25f;

            CAUnitPlace nextUnitPlace = TorroRen.me.unitsPlaces[iMoveTo];
            Unit nextUnit = nextUnitPlace.GetUnit();
            // Exchanges first slots with the unit at the chosen slot. Only this unit gets
            // OnMovedOnStack; the other gets only OnMovedOnStackAlway.
            if (nextUnit != null && !nextUnit.IsReleased() && nextUnit.GetHp() > 0)
            {
                nextUnit.places[0] = places[0];
                places[0].SetUnit(nextUnit);
                nextUnit.drawer.SetPlacePos(fMoveTime);

                nextUnit.OnMovedOnStackAlway();
            }
            OnMovedOnStack();
            bMovedInStack = true;

            places[0] = nextUnitPlace;
            nextUnitPlace.SetUnit(this);
            drawer.SetPlacePos(fMoveTime);

            OnMovedOnStackAlway();
        }

        public void CalculateStats()
        {
            // Starts again from the balance config, overlays the UI unit's stats when present,
            // then adds every buff.
            currentStat.CopyFrom(configBalance, false);
            currentStat.iMaxHp = configBalance.hp;
            currentStat.iMaxSanity = configBalance.sanity;

            if (uiUnit != null && uiUnit._stat != null)
            {
                currentStat.CopyFrom(uiUnit._stat, false);
                currentStat.iMaxHp = uiUnit.MaxHealth;
                currentStat.iMaxSanity = configBalance.sanity;
            }

            foreach (UnitBuff buff in buffs)
            {
                currentStat.Plus(buff.config, buff.config.allwayCopyСonsumable);
            }

            // Accuracy is scaled after buffs. Example: 80 at 0.9 gives 72.
            currentStat.accuracy = (int)(currentStat.accuracy * currentStat.accuracyPersent);
            currentStat.Normalize();

            // Max hp and max sanity are kept at least 1 because hp/iMaxHp and sanity/iMaxSanity
            // are used as divisions elsewhere in this class.
            if (currentStat.iMaxHp <= 0)
                currentStat.iMaxHp = 1;
            if (currentStat.iMaxSanity <= 0)
                currentStat.iMaxSanity = 1;
        }

        void MechKamikadzeMega()
        {
            Debug.Log("MechKamikadzeMega");
            // Collects every living unit on both sides except this one.
            List<Unit> unitsForExplode = new List<Unit>();
            Unit[] allUnits = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosAll);
            foreach (Unit u in allUnits)
            {
                if (u != this)
                    unitsForExplode.Add(u);
            }

            // The affect is built for the prepared attack against the first unit's stats, then set
            // to hit for sure and ignore defences. OnActionPos applies it on the front plane and,
            // because of the kamikadze flag, kills this unit afterwards.
            UnitAffect aff = AffectByAbility(prepareAbility, true, true, unitsForExplode[0].currentStat);

            aff.accuracy = 100;
            aff.ignoreDefStats = true;
            aff.kamikadze = true;
            
            fxOnMe = "fx_units/Explosion_Demolision";
            TorroRen.me.AffectUnits(this, unitsForExplode, aff, EAffectMoment.OnFrontPlane, "melee", true);
        }

        void MechKamikadze()
        {
            Debug.Log("MechKamikadze");
            // This unit plus up to two slots ahead of it. The step is +1 for the player side and
            // -1 for enemies, and the walk stops at the board ends. Example: a player-side unit at
            // 1 includes slots 2 and 3.
            int groupPos = places[0].gamePos;
            int n = 2;
            int s = 1;
            if (IsEnemy())
                s = -1;
            List<Unit> unitsForExplode = new List<Unit>();
            unitsForExplode.Add(this);
            sounds.PlayPrepAttack(1);
            while (n > 0)
            {
                n--;
                groupPos += s;
                if (groupPos < 0 || groupPos > 7) break;
                Unit u = TorroRen.me.unitsPlaces[groupPos].GetUnit();
                if (u != null && !u.IsReleased() && u.GetHp() >= 0)
                    unitsForExplode.Add(u);
            }
            UnitAffect aff = AffectByAbility(prepareAbility, true, true, unitsForExplode[0].currentStat);

            aff.accuracy = 100;
            aff.ignoreDefStats = true;
            aff.kamikadze = true;
            fxOnMe = "fx_units/Explosion_Demolision";
            TorroRen.me.AffectUnits(this, unitsForExplode, aff, EAffectMoment.OnFrontPlane, "melee", true);
        }

        /// <summary>
        /// Время анимации атаки
        /// </summary>
        public float GetAnimAttackTime()
        {
            // Released or dead units report no attack time.
            if (IsReleased() || GetHp() <= 0)
                return 0;
            return drawer.GetAnimAttackTime();
        }

        public void BeginAttack(List<Unit> _listTarget, EAffectMoment _affectMoment, UnitAffect _customAffect, bool _afterReturnMech = true)
        {
            // Stores the moment and custom affect for the animation callbacks. A null active
            // ability aborts before the turn is handed back.
            affectMoment = _affectMoment;
            customAffect = _customAffect;

            if (activeAbility == null)
            {
                Debug.Log("null==activeAbility");
                return;
            }

            // Only attacks with after-return mechanics arm the trap flag and after-return
            // callbacks; other calls clear the callbacks.
            if(_afterReturnMech)
                attackTrapOnStartTurn = activeAbility.configBalance.attackTrapOnStartTurn;

            if (_afterReturnMech)
            {
                funcAfterReturPlace = activeAbility.casterAfterReturnPlace;
            } else
            {
                funcAfterReturPlace = null;
            }

            // The turn ends before the animation starts, so initiative is recomputed at this
            // point.
            SetMyTurn(false);
            UnitAffect aff = customAffect;
            if (aff == null)
            {
                // The affect is built from the first current target's stats, or without target
                // stats when there are none.
                if (TorroRen.me.GetTragets().Length > 0)
                    aff = AffectByAbility(activeAbility, false, false, TorroRen.me.GetTragets()[0].currentStat);
                else
                    aff = AffectByAbility(activeAbility);
            }

            // Back-plane abilities resolve at once without moving: the self buff is added first,
            // then the targets are affected.
            if (aff.onBackPlane)
            {
                if (aff.buffSelf != string.Empty)
                    AddBuff(aff.buffSelf, this, true, true, false);
                bool affected = TorroRen.me.OnAffectToTargets(aff, -1);
                affectMoment = EAffectMoment.OnHit;
                customAffect = null;
            }
            else
            {
                if (aff.attackNumByBuffsTargets)
                {
                    // Example: targets with 2 and 3 positive buffs make needAnimHitNum 4.
                    int maxBuffNum = 0;
                    int _bn = 0;
                    foreach (Unit u in _listTarget)
                    {
                        if (u == null) continue;
                        if (u.GetHp() <= 0) continue;
                        if (u.IsReleased()) continue;

                        _bn = 0;
                        foreach (UnitBuff b in u.buffs)
                        {
                            if (b.config.IsPositive())
                                _bn++;
                        }
                        if (_bn > maxBuffNum)
                            maxBuffNum = _bn;
                    }
                    needAnimHitNum = maxBuffNum + 1;
                } else
                {
                    needAnimHitNum = 0;
                }

                // Front-plane attacks move to the action position and play the attack animation;
                // hits are resolved later by OnAnimHit or OnActionPos.
                drawer.GoToActionPos();
                drawer.AnimAttack();
            }
        }

        public bool IsAbilityEnabled(UnitAbility _a)
        {
            // Animation test mode enables every ability.
            if(GLOBAL.Instance.animationTestMode) { return true; }

            // Checks in order: mana, the Iratus mega resource, the only-allowed ability (-1 means
            // no restriction), blocked move abilities, the did-not-move condition, and finally
            // placement.
            if (_a.configBalance.costMana > 0 && _a.configBalance.costMana > TorroRen.me.mana)
                return false;

            if (_a.configBalance.costMegaRes > 0 && _a.configBalance.costMegaRes > GameData.Instance().data.megaResourceIratus)
                return false;

            if (currentStat.onlyAvailableAbility != -1 && _a.id != currentStat.onlyAvailableAbility)
                return false;

            if (currentStat.blockMoveAbilityes)
            {
                if (_a.HaveMoveSelfMechanic())
                    return false;
            }

            if (_a.configBalance.enabledIfDontMoved && unitMovedAfterLastTurn)
                return false;

            return IsPlaceForAbility(_a);
        }

        public bool IsPlaceForAbility(UnitAbility _a)
        {
            // A unit between PlaceClear and PlaceSet can use nothing.
            if (places == null || places.Length == 0)
                return false;
            // Converts the slot to a rank where 0 is the front: enemies use gamePos - 4 (4 gives
            // 0, 7 gives 3) and the player side uses 3 - gamePos (3 gives 0, 0 gives 3). The
            // ability's from array lists the allowed ranks.
            int iPlace = places[0].gamePos;
            if (bEnemySide)
            {
                iPlace -= 4;
                if (global::System.Array.IndexOf<int>(_a.configBalance.from, iPlace) >= 0)
                    return true;
            }
            else
            {
                iPlace = 3 - iPlace;
                if (global::System.Array.IndexOf<int>(_a.configBalance.from, iPlace) >= 0)
                    return true;
            }
            return false;
        }

        void SummonForward(string _sidUnit)
        {
            // Does nothing when four living units already stand in the enemy positions.
            int ll = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies).Length;
            int thisPlace = places[0].gamePos;
            if (ll == 4)
            {
                return;
            }

            // Throws back by one slot, into empty space if needed, every living unit from the last
            // board slot down to this unit's slot. Going from the back first makes room for the
            // units in front; the summon then takes this unit's former slot and attacks at once.
            for (int i = TorroRen.me.unitsPlaces.Length - 1; i >= thisPlace; i--)
            {
                Unit nextUnit = TorroRen.me.unitsPlaces[i].GetLifeUnit();
                if (nextUnit == null)
                    continue;
                ThrowBackUnitN(nextUnit, 1, true);
            }

            Unit sum = TorroRen.me.SummonUnit(_sidUnit, IsEnemy(), thisPlace);
            if (sum != null)
            {
                sum.drawer.DieAnimationSetHiden();
                TorroRen.me.StartAttack(sum);
            }
        }

        bool RunInsMechanic(string _mechanic)
        {
            // None of the listed mechanics reports an added helper, so with these cases the result
            // is false.
            switch (_mechanic)
            {
                case "druidSummon":
                    SummonForward("conscript");
                    return false;
                case "keyMasterSummon":
                    SummonForward("conscript");
                    return false;
                case "lichSummon":
                    Unit sum;
                    // Even odds: rolls 50-99 summon a zombie and 0-49 a skeleton.
                    if (UnityEngine.Random.Range(0, 100) >= 50)
                    {
                        sum = TorroRen.me.SummonUnit("zombie", IsEnemy(), -1);
                    } else
                    {
                        sum = TorroRen.me.SummonUnit("skeleton", IsEnemy(), -1);
                    }
                    if (sum != null)
                    {
                        sum.drawer.DieAnimationSetHiden();
                    }
                    TorroRen.me.StartAttack(sum);
                    return false;
            }
            return false;
        }

        public bool BeginAbilityInsMechanics(int _iAbility)
        {
            // Runs every instant mechanic of the ability in order; out-of-range indexes and
            // abilities without mechanics return false.
            if (_iAbility < abilities.Length)
            {
                UnitAbility uability = abilities[_iAbility];
                bool bHelperAdded = false;
                if (uability.configBalance.instMechanics.Length > 0)
                {
                    for (int iMech = 0; iMech < uability.configBalance.instMechanics.Length; iMech++)
                    {
                        if (RunInsMechanic(uability.configBalance.instMechanics[iMech]))
                        {
                            bHelperAdded = true;
                        }
                    }
                    return bHelperAdded;
                }
            }
            return false;
        }

        /// <summary>
        /// Активировать способность
        /// </summary>
        public UnitAbility SetActiveAbility(int _iAbility, out string _targetType)
        {
            // Target slots are cleared first. Indexes 6 and 7 use the shared move and skip
            // abilities instead of the unit's own array, and an out-of-range index yields null
            // with an empty target type.
            TorroRen.me.AbilitySlotsClear();

            if (_iAbility == indexAbilityMove || _iAbility == indexAbilitySkip)
            {
                _targetType = string.Empty;
                if (_iAbility == indexAbilitySkip)
                {
                    ActivateAbility(TorroRen.me.unitAbilitySkip, out _targetType);
                }
                else if (_iAbility == indexAbilityMove)
                {
                    ActivateAbility(TorroRen.me.unitAbilityMove, out _targetType);
                }
                return activeAbility;
            }

            if(abilities == null || _iAbility >= abilities.Length)
            {
                Debug.Log("_iAbility >= abilities.Length");
                _targetType = string.Empty;
                return null;
            }

            ActivateAbility(abilities[_iAbility], out _targetType);
            return activeAbility;
        }

        void ActivateAbility(UnitAbility _a, out string _targetType)
        {
            // Stores the ability and reports its target type, then enables target slots on the
            // board according to targetSide.
            activeAbility = _a;
            _targetType = activeAbility.configBalance.targetType;
            UnitCBalanceAbility cba = activeAbility.configBalance;

            // Only adjacent slots (distance 1 either way) holding a living ally qualify.
            if ("forwardAndBackward" == cba.targetSide)
            {
                TorroRen.me.AbilitySlotsClear();
                for (int iPos = 0; iPos < 8; iPos++)
                {
                    if (places[0].gamePos == iPos) continue;
                    int dist = iPos - places[0].gamePos;
                    if (Mathf.Abs(dist) > 1) continue;
                    Unit thisUnit = TorroRen.me.unitsPlaces[iPos].GetUnit();
                    if (thisUnit == null) continue;
                    if (thisUnit.IsReleased()) continue;
                    if (thisUnit.GetHp() <= 0) continue;
                    if (thisUnit.IsEnemy() != IsEnemy()) continue;
                    TorroRen.me.AbilitySlotEnable(iPos, true);
                }

                return;
            }

            // Enemy and friend targeting pass the listed target ranks to TorroRen.me with the side
            // flag; unknown sides fall through to the friend rule.
            if ("enemy" == cba.targetSide)
                TorroRen.me.AbilitySlotsAdd(cba.targets, IsEnemy(), true);
            else if ("friend" == cba.targetSide)
                TorroRen.me.AbilitySlotsAdd(cba.targets, IsEnemy(), false);
            else if ("self" == cba.targetSide)
            {
                TorroRen.me.AbilitySlotEnable(places[0].gamePos, true);
            }
            else if ("all" == cba.targetSide)
            {
                // All eight slots, this unit's own included.
                for (int i = 0; i < 8; i++)
                    TorroRen.me.AbilitySlotEnable(i, true);
            }
            else if ("allWithoutMe" == cba.targetSide)
            {
                // All slots except this unit's first slot, whether or not a unit stands there.
                TorroRen.me.AbilitySlotsClear();
                for (int i = 0; i < 8; i++)
                {
                    if (places[0].gamePos == i) continue;
                    TorroRen.me.AbilitySlotEnable(i, true);
                }
            }
            else if ("friendWithoutMe" == cba.targetSide)
            {
                // Every living ally except this unit, on any slot.
                TorroRen.me.AbilitySlotsClear();
                for (int iPos = 0; iPos < 8; iPos++)
                {
                    if (places[0].gamePos == iPos) continue;
                    Unit thisUnit = TorroRen.me.unitsPlaces[iPos].GetUnit();
                    if (thisUnit == null) continue;
                    if (thisUnit.IsReleased()) continue;
                    if (thisUnit.GetHp() <= 0) continue;
                    if (thisUnit.IsEnemy() != IsEnemy()) continue;
                    TorroRen.me.AbilitySlotEnable(iPos, true);
                }
            }
            else
            {
                TorroRen.me.AbilitySlotsAdd(cba.targets, IsEnemy(), false);
            }
        }

        public void BeginDamageTake()
        {
            // Moves the target to the action position as the hit plays.
            drawer.GoToActionPos();
        }

        public void StartNewRound()
        {
            // A new round gives the unit a turn and clears the deciding flag.
            bHaveTurn = true;
            bMyTurn = false;
        }

        public void Die(Unit _killer, EKillАFeature _feature, bool _dieAnyway = false)
        {
            // The no_retreat_order item saves a player-side unit unless _dieAnyway is set. The
            // item is removed from the equipped items and hp is raised to at least 20, so it works
            // once.
            GameData _data_ = GameData.Instance();
            IratusItem item = _data_.FindIratusItem("no_retreat_order");

            if (item != null && !IsEnemy() && !_dieAnyway)
            {
                Debug.Log("!!!!no_retreat_order!!!!");
                drawer.PrintText(LocKit.Get("popup_No_Retreat_Order", false).text, UnitInfoText.EType.Heal);
                _data_.data.equipedItems.Remove(item);
                if (currentStat.hp < 20)
                    currentStat.hp = 20;
                return;
            }

            // Buff and object death hooks run before the released check, so they run even for an
            // already released unit.
            foreach (UnitBuff buff in buffs)
            {
                buff.OnUnitDie();
            }

            foreach (ObjectInPlace oip in listOwnerPlaceObject)
            {
                oip.OwnerIsDie();
            }

            if (IsReleased()) return;

            // Negative hp is kept; only a positive value is forced to 0.
            if (currentStat.hp > 0)
                currentStat.hp = 0;
            drawer.unitInfo.hpChangeSpeed = 1.0f;
            drawer.unitInfo.UpdateInfo();

            drawer.unitInfo.StartUpdateHp();

            TorroRen.me.OnUnitKiller(this, _killer, _feature);

            // Enemies that were not summoned feed the drop generator.
            if (IsEnemy() && !isSummon)
                TorroRen.me.dropGenerator.PushUnit(configBalance);

            // Perks are unsubscribed and forgotten so they stop reacting to events.
            foreach (UnitPerk up in listPerks)
            {
                up.Subscribe(false);
            }
            listPerks.Clear();

            if (EKillАFeature.Dread == _feature)
            {
                TorroRen.me.listDieFromFear.Add(this);
                SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_stressdeath);
            } else
            {
                SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_death);
            }

            // After the death sound the battle pauses for 1.5 seconds; the kill or loss voice
            // plays only if the session is not over.
            TorroRen.me.GlobalPause(1.5f);
            if (!TorroRen.me.TestSessionEnd())
            {
                if (IsEnemy())
                    SoundManager.PlaySet(null, TorroRen.me.battleSounds.voice_KillinganEnemy);
                else
                    SoundManager.PlaySet(null, TorroRen.me.battleSounds.voice_LosingaMinion);
            }

            // The drawer plays the death, then Release nulls it, so no drawer call may follow for
            // this unit.
            drawer.Die();
            Release();

            CAUiInitPanel.me.UpdatePositionByIniciative();
        }

        public void Enrage()
        {
            // Applies the enrage buff and effect once per unit.
            if (bEnrage) return;
            bEnrage = true;
            AddBuff("buff_enrage", this, false, true, false);
            TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Enrage_FX", "b_Root");
        }

        public bool Escape(bool _hardEscape = false)
        {
            // A released unit cannot escape.
            if (IsReleased())
            {
                return false;
            }

            // A soft escape is refused in round 1 or earlier if any unit has already escaped, and
            // when escapes are globally disabled; bosses and elites enrage instead of fleeing.
            if (!_hardEscape)
            {
                if (TorroRen.me.iRound <= 1)
                {
                    if (TorroRen.me.dropGenerator.NUmEscapedUnit() > 0)
                    {
                        return false;
                    }
                }

                if (configBalance.boss || configSystem.quality == "elit")
                {
                    Enrage();
                    return false;
                }

                if (TorroRen.me.escapeDontWork)
                    return false;
            }

            // Fleeing removes the unit like a death: it is released with hp 0, markers and popups
            // are hidden, and the next turn is queued if enemies remain.
            SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_retreat);
            Debug.Log("Escape");
            TorroRen.me.OnUnitEscape(this);
            TorroRen.me.dropGenerator.PushUnitEscaped(this);

            drawer.Escape();
            Release();

            currentStat.hp = 0;
            TorroRen.me.unitMarker.Hide();
            TorroRen.me.abilityPopupInfo.Hide();

            TorroRen.me.GlobalPause(1.5f);
            if (TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies).Length > 0)
                TorroRen.me.NextUnitTurnAfterPause();
            TorroRen.me.TestSessionEnd();
            return true;
        }

        public int GetNumBuffsByType(BuffConfig _cfg)
        {
            // Counts buffs whose config is the same object as _cfg, not merely equal in content.
            int ret = 0;
            for (int i = 0; i < buffs.Count; i++)
            {
                if (_cfg == buffs[i].config)
                    ret++;
            }
            return ret;
        }

        public UnitBuff GetBuffByCfg(BuffConfig _cfg)
        {
            // First buff whose config is the same object as _cfg, or null.
            for (int i = 0; i < buffs.Count; i++)
            {
                if (buffs[i].config == _cfg)
                    return buffs[i];
            }
            return null;
        }

        public UnitBuff AddBuff(string _sid, Unit _buffCaster, bool showDesc = false, bool showText = true, bool bCrit = false)
        {
            // Dead units and units with a released drawer take no buffs.
            if (currentStat.hp <= 0 || drawer.released)
                return null;

            BuffConfig cfg = Configs.Buff(_sid);
            Debug.Log("AddBuff " + _sid);
            if (cfg == null) return null;

            // Bosses ignore boss-immune buffs, and immune units take only Stand buffs or those
            // marked ignoreImmune. Rejected buffs return null and leave no log line.
            if (configBalance.boss && cfg.bossImmune)
                return null;

            if (configBalance.immuneBuff && cfg.type != "Stand" && !cfg.ignoreImmune)
                return null;

            string strCasterName = string.Empty;
            string u = LocKit.Get(configBalance.sid, false).text;
            string buff = LocKit.Get(cfg.name, false).text;
            if (_buffCaster != null)
                strCasterName = LocKit.Get(_buffCaster.configBalance.sid, false).text;
            string photrase = LocKit.Get("battleLog_addBuffTo", false).text;
            photrase = string.Format(photrase, strCasterName, u, buff);
            CABattleLog.PhraseBegin(photrase);
            CABattleLog.PhraseEnd();
            
            // Any positive buff marks the unit as buffed this turn.
            if(cfg.IsPositive())
                bBuffedThisTurn = true;

            if (cfg.bloodCurse)
                bloodCurse = true;

            if (_buffCaster != null && _buffCaster != this && IsEnemy() == _buffCaster.IsEnemy() && cfg.IsPositive())
            {
                PushPhrase("qBuffedByAlly");
            }

            UnitBuff ret = null;
            if (cfg != null)
            {
                // A one-per-unit buff already present is refreshed to its full duration and not
                // added again; the call then returns null.
                if (cfg.one)
                {
                    UnitBuff cfgBuff = GetBuffByCfg(cfg);
                    if (GetBuffByCfg(cfg) != null)
                    {
                        cfgBuff.turnLeft = cfg.buffTurn;
                        return null;
                    }
                }

                // Example: maxCount 3 with 3 copies present rejects the new one.
                if (cfg.maxCount > 0)
                {
                    int ncfg = GetNumBuffsByType(cfg);
                    if (ncfg >= cfg.maxCount)
                    {
                        Debug.Log("AddBuff maxCount " + cfg.maxCount);
                        return null;
                    }
                }

                UnitInfoText.EType typeInf = UnitInfoText.EType.Debuff;
                // Buff, Shield and Stand count as positive for the popup colour; every other type
                // shows as a debuff.
                if ("Buff" == cfg.type || "Shield" == cfg.type || "Stand" == cfg.type)
                    typeInf = UnitInfoText.EType.Buff;

                if (showText)
                {
                    string s = LocKit.Get("buff_type_" + cfg.type, false).text;
                    if(showDesc)
                        s += "\n" + LocKit.Get(cfg.name, false).text;
                    PrintText(s, typeInf);

                    if(typeInf == UnitInfoText.EType.Buff)
                        SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_buff);
                    else if ("Burn" == cfg.type)
                        SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_ignition);
                    else if ("Insanity" == cfg.type)
                        SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_psych);
                    else
                        SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_debuff);
                }

                ret = new UnitBuff(cfg, _buffCaster, this, bCrit);
                ret.castTargets = TorroRen.me.GetTragets();
                // A crit adds one turn to a timed buff, except Burn. Example: a 2-turn debuff
                // applied on a crit lasts 3.
                if (bCrit && ret.turnLeft != 0)
                {
                    if (cfg.type != "Burn")
                        ret.turnLeft++;
                }
                // The buff is added and applied to currentStat, then CalculateStats rebuilds the
                // stats from all buffs.
                buffs.Add(ret);
                currentStat.Plus(ret.config, true);
                CalculateStats();

                CAUiHud.me.UpdateUnitInfo();
            }
            
            if (!released)
                drawer.buffsInfo.UpdateInfo();
            // Initiative order is refreshed because a buff may change initiative.
            TorroRen.me.UpdateIniciative();
            return ret;
        }

        public bool Affect(UnitAffect _affect, bool _bAoeAffect = false, bool logSkill = true)
        {
            // Wraps AffectMech in a battle-log phrase when logging is on and a caster exists; the
            // result is true when the affect landed.
            if (logSkill && _affect.caster != null)
            {
                string verb = LocKit.Get("battleLog_cast", false).text;
                string casterName = LocKit.Get(_affect.caster.configBalance.sid, false).text;
                string targetName = LocKit.Get(configBalance.sid, false).text;
                string skillName = LocKit.Get(_affect.unitAbility.configSystem.name, false).text;

                verb = string.Format(verb, casterName, skillName, targetName);
                CABattleLog.PhraseBegin(verb);
            }
            bool ret = AffectMech(_affect, _bAoeAffect);
            if (logSkill && _affect.caster != null)
                CABattleLog.PhraseEnd();
            return ret;
        }

        bool AffectMech(UnitAffect _affect, bool _bAoeAffect)
        {
            // Resolves one affect against this unit in order: miss roll, damage scaling, crit or
            // defence, armor, hp loss, dread, side effects, buffs, effects and death. It returns
            // false on a miss, ward or dodge.
            if (released) return false;

            // An attack from the opposite side queues its caster for a counterattack unless
            // disabled, and TorroRen.me is told either way.
            if (_affect.caster != null && _affect.caster.IsEnemy() != IsEnemy())
            {
                if (!_affect.dontCounterAttack && listCounterAttackList.IndexOf(_affect.caster) < 0)
                {
                    listCounterAttackList.Add(_affect.caster);
                }

                TorroRen.me.OnUnitAttacked(this, _affect.caster, _affect.dontCounterAttack);
            }

            if (_affect.goShowSummon)
                drawer.DieAnimationGoShow();

            int iAccuracy = _affect.accuracy;

            // Negative luck on the target makes it easier to hit. Example: luck -10 adds 10
            // accuracy.
            if (currentStat.luck < 0)
            {
                iAccuracy -= currentStat.luck;
            }

            // With the cheat on there is no miss roll. Otherwise a hit misses when accuracy is
            // below a 0-99 roll. Example: accuracy 85 misses on 86-99, 14 of 100; ignoreDefStats
            // or dontMiss skip the roll.
            if (GameData.Instance().data.cheatNoMiss)
            {

            }
            else if (!_affect.ignoreDefStats && !_affect.dontMiss && iAccuracy < UnityEngine.Random.Range(0, 100))
            {
                // Misses are counted per caster for the counter-miss ability.
                if (_affect.caster != null)
                {
                    UnitMissToMe ml = FindMissUnit(_affect.caster);
                    if (ml == null)
                        listUnitMissToMe.Add(new UnitMissToMe() { unit = _affect.caster });
                    else
                        ml.count++;
                }

                PrintText(LocKit.Get("popup_Miss", false).text, UnitInfoText.EType.Damage);
                CABattleLog.PhrasePart(LocKit.Get("battleLog_miss", false).text);
                return false;
            }

            float dmgMulMoreSanityHalf = 1;
            // The multiplier applies below 20% of max sanity. Example: under 20 of 100.
            if (currentStat.sanity < currentStat.iMaxSanity * 0.2f)
                dmgMulMoreSanityHalf = _affect.dmgMultiplerIfStressHalf;

            // Unity's integer Range excludes its upper bound, so damageMax itself is not rolled
            // unless min equals max.
            int iDamage = UnityEngine.Random.Range(_affect.damageMin, _affect.damageMax);

            float damagePerFullHp = 0;
            if (currentStat.hp >= currentStat.iMaxHp)
                damagePerFullHp = _affect.damageAddIfHpTargetFull;

            float fMultiplerByPosOnDamage = 1;
            // The position scale is read by this unit's first slot and only when the array reaches
            // that slot.
            if (_affect.damageByPosScale != null && places[0].gamePos < _affect.damageByPosScale.Length)
            {
                fMultiplerByPosOnDamage = _affect.damageByPosScale[places[0].gamePos];
            }
            // Example: roll 20 with damageToMeMultiplier 1.0, full-hp bonus 0.5, sanity factor 1
            // and position factor 0.8 gives 20 × 1.5 × 0.8 = 24.
            iDamage = (int)(iDamage * (currentStat.damageToMeMultiplier + damagePerFullHp) * dmgMulMoreSanityHalf * fMultiplerByPosOnDamage);
            if (_affect.plusDamagePerArmor != 0)
            {
                // The armor bonus uses the caster's armor, not the target's.
                iDamage += Mathf.RoundToInt(_affect.plusDamagePerArmor * _affect.caster.currentStat.armor);
            }

            if (_affect.useHHMark && iDamage != 0)
            {
                // The first of the four mark buffs found is removed, and its hhPower multiplies
                // the damage.
                UnitBuff find = BuffFind("damageMarkHH");
                if (find == null)
                    find = BuffFind("damageMarkHH1");
                if (find == null)
                    find = BuffFind("damageMarkHH2");
                if (find == null)
                    find = BuffFind("damageMarkHH3");
                if (find != null)
                {
                    BuffRemove(find);
                    iDamage = (int)(iDamage * find.config.hhPower);
                }
            }
            
            if (_affect.damageByDebuffNumTarget != 0)
            {
                float fTargetDebCount = 0;
                for (int i = 0; i < buffs.Count; i++)
                {
                    UnitBuff buff = buffs[i];
                    if ("Debuff" == buff.config.type || "Burn" == buff.config.type || "Mark" == buff.config.type)
                        fTargetDebCount++;
                }
                // Example: 20 damage with 2 Debuff, Burn or Mark buffs at 0.25 adds 10, giving 30.
                iDamage += (int)(iDamage * fTargetDebCount * _affect.damageByDebuffNumTarget);
            }

            if (_affect.damageByLoseSanity != 0)
            {
                // Replaces the damage entirely. Example: 0.5 × (100 - 40) missing sanity gives 30.
                int iDamPerSanity = Mathf.RoundToInt(_affect.damageByLoseSanity * (currentStat.iMaxSanity - currentStat.sanity));
                iDamage = iDamPerSanity;
                Debug.Log("damageByLoseSanity = " + iDamPerSanity);
            }

            bool isCrit = false;

            // Accuracy above 100 turns into extra luck. Example: accuracy 110 with luck 5 gives
            // 15.
            int iLuck = _affect.luck;
            if (iAccuracy > 100)
                iLuck += iAccuracy - 100;
            if (GameData.Instance().data.cheatMoreCrit && iLuck < 100)
                iLuck = 100;

            // A crit happens when a 0-99 roll is at most the luck value. Example: luck 15 crits on
            // 0-15, 16 of 100.
            int r = UnityEngine.Random.Range(0, 100);
            isCrit = (r <= iLuck);

            // critAnyway wins over critNever.
            if (_affect.critAnyway)
                isCrit = true;
            else if (_affect.critNever)
                isCrit = false;

            if (isCrit)
            {
                UnityEngine.Debug.Log("crit witch power " + _affect.critPower);
                // Crit damage skips ward, dodge and armor; only non-crits reach the defence branch
                // and the armor step below.
                iDamage = (int)(iDamage * _affect.critPower);
                if (!_affect.dontRedirect)
                {
                    if (_affect.caster != null)
                        _affect.caster.PushPhrase("qHittingACritical");
                    PushPhrase("qGettingHitByCritical");
                }

                if (_affect.caster != null)
                {
                    // Player-side crits are counted for the turn.
                    if (!_affect.caster.IsEnemy())
                    {
                        TorroRen.me.critInTurnByMonsters++;
                    }

                    if (_affect.caster.IsEnemy())
                    {
                        // An enemy crit records minus half of a rolled attack value from its
                        // balance, and a player-side crit on an enemy records half a rolled dread
                        // value. Either is written only while the battle's value is 0.
                        UnitCBalance cb = _affect.caster.GetConfigBalance();
                        int critDmg = UnityEngine.Random.Range(cb.attackMin, cb.attackMax);
                        critDmg = Mathf.RoundToInt(critDmg * 0.5f);
                        if (TorroRen.me.dreadDamageToEnemyByCrit == 0)
                        {
                            TorroRen.me.dreadDamageToEnemyByCrit -= critDmg;
                        }
                    }
                    else if (IsEnemy())
                    {
                        UnitCBalance cb = _affect.caster.GetConfigBalance();
                        int critDmg = UnityEngine.Random.Range(cb.dreadMin, cb.dreadMax);
                        
                        critDmg = (int)(critDmg * 0.5f);
                        if (TorroRen.me.dreadDamageToEnemyByCrit == 0)
                        {
                            TorroRen.me.dreadDamageToEnemyByCrit += critDmg;
                        }
                    }

                }
            }
            else
            {
                // Non-crit defences, skipped by the cheat and by ignoreDefStats. A magic attack
                // consumes one ward charge and a physical one consumes one dodge charge, removing
                // one matching buff; either ends the hit.
                if (!GameData.Instance().data.cheatNoMiss)
                {
                    if (!_affect.ignoreDefStats)
                    {
                        if (_affect.magicAttack)
                        {
                            if (!_affect.ignoreWard && !currentStat.wardDontWork && currentStat.ward > 0)
                            {
                                currentStat.ward--;
                                PrintText(LocKit.Get("popup_WARD", false).text, UnitInfoText.EType.Damage);
                                drawer.PlayFX("fx/Prefabs/Ward_FX");
                                DispelOneWardBuff();
                                SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_ward);
                                CABattleLog.PhrasePart(LocKit.Get("battleLog_ward", false).text);
                                return false;
                            }
                        }
                        else if (!_affect.ignoreDodge && !currentStat.dodgeDontWork && currentStat.dodge > 0)
                        {
                            // The Tutorial difficulty also schedules a defence hint.
                            currentStat.dodge--;
                            PrintText(LocKit.Get("popup_BLOCK", false).text, UnitInfoText.EType.Damage);
                            drawer.PlayFX("fx/Prefabs/Block_FX");
                            DispelOneDodgeBuff();
                            SoundManager.PlaySet(null, TorroRen.me.battleSounds.fight_armor);
                            if (GameData.Instance().data.gameDifficulty == SaveData.GameDifficulty.Tutorial)
                            {
                                TorroRen.me.Invoke("ShowMsgDeffence", 2);
                            }
                            CABattleLog.PhrasePart(LocKit.Get("battleLog_dodge", false).text);
                            return false;
                        }
                    }
                }
            }

            // Any hit past the defences records its knockback kind.
            pullAnimTarget = _affect.animTarget;

            // An incoming affect's after-return callbacks are taken only when none are already
            // pending.
            if (funcAfterReturPlace == null)
                funcAfterReturPlace = _affect.afterReturnPlace;

            bool bArmorAbsorb = false;

            // Armor cuts physical, non-crit damage by its full value. Example: 12 damage against
            // armor 5 leaves 7. Damage cut to zero or below shows an absorb popup and queues the
            // caster for an absorb counter.
            if (currentStat.armor > 0 && iDamage > 0)
            {
                if (!_affect.ignoreDefStats)
                    if (!_affect.magicAttack)
                        if (!isCrit && !_affect.ignoreArmor)
                        {
                            iDamage -= currentStat.armor;
                            bArmorAbsorb = true;
                        }

                if(iDamage <= 0)
                {
                    iDamage = 0;
                    PrintText(LocKit.Get("armor_absorb", false).text, UnitInfoText.EType.Damage);
                    if(_affect.caster != null && !_affect.dontCounterAttack)
                        listCounterAbsorb.Add(_affect.caster);
                }
            }

            // Percent-of-current-hp damage is added after armor, so armor does not reduce it.
            // Example: 0.1 × 70 hp adds 7.
            iDamage += (int)global::System.Math.Round(_affect.damageHpPercent * GetHp());

            if (iDamage > 0)
            {
                if (_affect.caster != null)
                    _affect.caster.inflictedDamageLastTurn += iDamage;
                if (GameData.Instance().data.gameDifficulty == SaveData.GameDifficulty.Tutorial)
                {
                    TorroRen.me.Invoke("ShowMsgAttackType", 2);
                }
            }
            // Hp can go negative here; the death check comes after dread and the other side
            // effects.
            currentStat.hp -= iDamage;
            // Damage statistics are recorded only against the opposite side.
            if (iDamage > 0 && _affect.caster != null && _affect.caster.IsEnemy() != IsEnemy())
            {
                if (_affect.magicAttack)
                    _affect.caster.unitStatistic.damageMagic += iDamage;
                else
                    _affect.caster.unitStatistic.damagePhysic += iDamage;
            }

            if (_affect.lifeSteal != 0 && _affect.caster != null)
            {
                // Lifesteal heals the caster a share of the final damage. Example: 20 × 0.25 gives
                // 5, and Heal caps it.
                _affect.caster.Heal(Mathf.RoundToInt(iDamage * _affect.lifeSteal));
            }

            if (iDamage > 0 || bArmorAbsorb)
            {
                if (isCrit)
                {
                    if (_affect.magicAttack)
                    {
                        string photrase = LocKit.Get("battleLog_damageMagicCrit", false).text;
                        photrase = string.Format(photrase, iDamage, currentStat.hp);
                        CABattleLog.PhrasePart(photrase);
                    }
                    else
                    {
                        string photrase = LocKit.Get("battleLog_damageCrit", false).text;
                        photrase = string.Format(photrase, iDamage, currentStat.hp);
                        CABattleLog.PhrasePart(photrase);
                    }
                }
                else if (_affect.magicAttack)
                {
                    string photrase = LocKit.Get("battleLog_damageMagic", false).text;
                    photrase = string.Format(photrase, iDamage, currentStat.hp);
                    CABattleLog.PhrasePart(photrase);
                }
                else if (bArmorAbsorb)
                {
                    string photrase = LocKit.Get("battleLog_damageAbsorbArmor", false).text;
                    photrase = string.Format(photrase, iDamage, currentStat.armor, currentStat.hp);
                    CABattleLog.PhrasePart(photrase);
                }
                else
                {
                    string photrase = LocKit.Get("battleLog_damage", false).text;
                    photrase = string.Format(photrase, iDamage, currentStat.hp);
                    CABattleLog.PhrasePart(photrase);
                }
            }

            // Dread is rolled like damage, with the same excluded upper bound, then raised by the
            // target's debuff count and scaled by the low-sanity factor.
            int iDread = UnityEngine.Random.Range(_affect.dreadMin, _affect.dreadMax);
            if (_affect.dreadByDebuffNumTarget != 0)
            {
                float fTargetDebCount = 0;
                for (int i = 0; i < buffs.Count; i++)
                {
                    UnitBuff buff = buffs[i];
                    if ("Debuff" == buff.config.type || "Burn" == buff.config.type || "Mark" == buff.config.type)
                        fTargetDebCount++;
                }
                iDread += (int)global::System.Math.Round(iDread * fTargetDebCount * _affect.dreadByDebuffNumTarget);
            }

            iDread = (int)global::System.Math.Round(iDread * dmgMulMoreSanityHalf);

            // Replaces the dread with this unit's own damage dealt this turn times the factor.
            // Example: 40 × 0.5 gives 20.
            if (_affect.dreadByTargetInflictedDamage != 0)
            {
                iDread = Mathf.RoundToInt(inflictedDamageLastTurn * _affect.dreadByTargetInflictedDamage);
            }

            // True when sanity was above zero before this hit. A heart kill needs it, and
            // ProcessSanityChecks receives its negation, so only a unit already at zero rolls the
            // zero-sanity death.
            bool bAfterSanityHardCheck = currentStat.sanity > 0;
            
            // On a crit the dread multiplier is applied before sanity is reduced, so the shown and
            // logged number matches what is applied.
            if (isCrit)
                iDread = (int)(iDread * _affect.critPowerDread);
            // Sanity can drop below zero here; ProcessSanityChecks later clamps it and turns the
            // overflow into a higher death chance.
            currentStat.sanity -= iDread;
            if (iDread > 0 && _affect.caster != null)
            {
                _affect.caster.unitStatistic.damageDread += iDread;
            }

            if(iDread != 0)
            {
                // Any dread change schedules the dread hint.
                TorroRen.me.Invoke("ShowMsgDreadDmg", 2);
                if (isCrit)
                {
                    if (iDread > 0)
                    {
                        string popt = string.Format(LocKit.Get("popup_CritDreadDamage", false).text, iDread);
                        PrintText(popt, UnitInfoText.EType.Dread);
                        string photrase = LocKit.Get("battleLog_dreadDamageCrit", false).text;
                        photrase = string.Format(photrase, iDread, currentStat.sanity);
                        CABattleLog.PhrasePart(photrase);
                    } else if (iDread < 0)
                    {
                        string popt = string.Format(LocKit.Get("popup_CritDreadHeal", false).text, -iDread);
                        PrintText(popt, UnitInfoText.EType.Heal);
                        string photrase = LocKit.Get("battleLog_dreadHealCrit", false).text;
                        photrase = string.Format(photrase, -iDread, currentStat.sanity);
                        CABattleLog.PhrasePart(photrase);
                    }
                }
                else if (iDread > 0)
                {
                    PrintText("" + iDread, UnitInfoText.EType.Dread);
                    string photrase = LocKit.Get("battleLog_dreadDamage", false).text;
                    photrase = string.Format(photrase, iDread, currentStat.sanity);
                    CABattleLog.PhrasePart(photrase);
                } else if (iDread < 0)
                {
                    string popt = string.Format(LocKit.Get("popup_SanityHeal", false).text, -iDread);
                    PrintText(popt, UnitInfoText.EType.Heal);
                    string photrase = LocKit.Get("battleLog_dreadHeal", false).text;
                    photrase = string.Format(photrase, -iDread, currentStat.sanity);
                    CABattleLog.PhrasePart(photrase);
                }

                // Negative dread heals sanity, capped at max.
                if (currentStat.sanity >= currentStat.iMaxSanity)
                {
                    currentStat.sanity = currentStat.iMaxSanity;
                }

                bool bHeartDamage = false;
                // Bosses are immune. Example: chance 10 kills on rolls 0-10.
                if (bAfterSanityHardCheck && iDread > 0 && _affect.chanceKillOnDreadDamage > 0 && !configBalance.boss)
                {
                    int iRollChanceDie = UnityEngine.Random.Range(0, 100);
                    Debug.Log("iRollChanceDie " + iRollChanceDie + " vs " + _affect.chanceKillOnDreadDamage);
                    if (_affect.chanceKillOnDreadDamage >= iRollChanceDie)
                    {
                        TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Heart_FX", "b_Root");
                        Die(_affect.caster, EKillАFeature.Dread);
                        bHeartDamage = true;
                    }
                }
                // A heart kill skips the normal sanity checks.
                if(!bHeartDamage)
                    ProcessSanityChecks(_affect.caster, !bAfterSanityHardCheck);
            }

            // Crit voice lines play only on enemy targets, when something was dealt and the
            // session continues. Casters with their own crit set use it on rolls 0-50.
            if (!TorroRen.me.TestSessionEnd())
                if (isCrit && !_affect.critNoSound && IsEnemy())
                {
                    if (iDamage > 0 || iDread > 0)
                    {
                        if (_affect.caster != null && _affect.caster.GetConfigSystem().soundSetCrit != string.Empty)
                        {
                            int rnd = UnityEngine.Random.Range(0, 100);
                            if (rnd <= 50)
                                SoundManager.PlaySet(null, _affect.caster.sounds.critSet);
                            else
                                SoundManager.PlaySet(null, TorroRen.me.battleSounds.voice_CriticalHit);
                        }
                        else
                        {
                            SoundManager.PlaySet(null, TorroRen.me.battleSounds.voice_CriticalHit);
                        }
                    }
                }

            // Hitting this unit from the opposite side gives the attacker buffOnAttackMe, cast by
            // this unit.
            if (string.Empty != configBalance.buffOnAttackMe && _affect.caster != null && IsEnemy() != _affect.caster.IsEnemy())
            {
                BuffConfig myBuff = Configs.Buff(configBalance.buffOnAttackMe);
                _affect.caster.AddBuff(configBalance.buffOnAttackMe, this, false);
            }

            // Mana damage drains the shared pool; a negative value adds to it.
            if (_affect.manaDamage != 0)
            {
                TorroRen.me.ManaAdd(-_affect.manaDamage);
                if (_affect.manaDamage > 0)
                {
                    string photrase = LocKit.Get("battleLog_manaMinus", false).text;
                    photrase = string.Format(photrase, _affect.manaDamage);
                } else
                {
                    string photrase = LocKit.Get("battleLog_manaAdd", false).text;
                    photrase = string.Format(photrase, -_affect.manaDamage);
                }
            }

            if (_affect.stressToHeroMana != 0)
            {
                // Fully restores this unit's sanity and turns the missing amount into mana.
                // Example: 40 missing at 0.5 gives 20 mana.
                int stress = (currentStat.iMaxSanity - currentStat.sanity);
                currentStat.sanity = currentStat.iMaxSanity;
                int manaAdd = (int)(stress * _affect.stressToHeroMana);
                TorroRen.me.ManaAdd(manaAdd);
                string photrase = LocKit.Get("battleLog_manaAdd", false).text;
                photrase = string.Format(photrase, manaAdd);
                string popt = string.Format(LocKit.Get("mana_add", false).text, manaAdd);
                PrintText(popt, UnitInfoText.EType.Heal);
            }

            if (string.Empty != _affect.objectInPlace)
            {
                // The object is placed on this unit's first slot, owned by the caster.
                TorroRen.me.AddObjectInPlace(places[0].gamePos, _affect.objectInPlace, _affect.caster);
            }

            if (_affect.breakTargetPrepare)
            {
                // Only a non-strong preparation is broken.
                if (prepareMode && !prepareAbility.configBalance.strongPrepare)
                    OutFromPrepMode();
            }

            //Анимация передвижения за урон
            switch (_affect.animTarget)
            {
                // Pull kinds and none give no knockback; forward and the default push in opposite
                // directions relative to the damage side.
                case "pullforward":
                case "pullback":
                case "none":
                    break;
                case "forward":
                    if (!released)
                    {
                        drawer.GoToDamagedPos(TorroRen.me.IsDamageFromLeft() == false, 6f);
                    }
                    break;
                default:
                    if (!released)
                    {
                        drawer.GoToDamagedPos(TorroRen.me.IsDamageFromLeft() == true, 6f);
                    }
                    break;
            }

            // The damage animation receives the remaining hp fraction; it also plays when the
            // ability forces it even with no damage.
            if (iDamage > 0 || iDread > 0 || _affect.hardAnimDamage)
            {
                if (!released)
                {
                    drawer.AnimDamage(_affect.targetDamageColor, (float)currentStat.hp / (float)currentStat.iMaxHp, (iDread > 0));
                }
            }

            // Runs for every hit that got past the defences, even one dealing no damage.
            RemoveBuffsOnDamage();

            if(_affect.buffTargetRnd != null && _affect.buffTargetRnd.Length > 0)
            {
                // One random buff from the list. The description popup is shown only for
                // single-target hits.
                r = UnityEngine.Random.Range(0, _affect.buffTargetRnd.Length);
                AddBuff(_affect.buffTargetRnd[r], _affect.caster, !_bAoeAffect, true, isCrit);
            }

            // Missing sanity must reach the threshold. Example: threshold 30 at sanity 60/100
            // gives 40, so the buffs apply; a threshold of 0 always passes.
            int sanityBeforeDebuf = GetMaxSanity() - GetSanity();
            if(sanityBeforeDebuf < 0)
            {
                sanityBeforeDebuf = 0;
            }
            if (sanityBeforeDebuf >= _affect.buffTargetIfSanityLose)
            {
                if (_affect.buffTarget != string.Empty)
                {
                    AddBuff(_affect.buffTarget, _affect.caster, !_bAoeAffect, true, isCrit);
                    if (_affect.caster != null && _affect.caster.IsEnemy() != IsEnemy()) _affect.caster.PushPhrase("qDebuffEnemy");
                }
                if (configSystem.female)
                {
                    if (_affect.buffTargetFemaly != string.Empty)
                    {
                        AddBuff(_affect.buffTargetFemaly, _affect.caster, !_bAoeAffect, true, isCrit);
                        if (_affect.caster != null && _affect.caster.IsEnemy() != IsEnemy()) _affect.caster.SayOnReturn("qDebuffEnemy");
                    }
                }
                else
                {
                    if (_affect.buffTargetMale != string.Empty)
                    {
                        AddBuff(_affect.buffTargetMale, _affect.caster, !_bAoeAffect, true, isCrit);
                        if (_affect.caster != null && _affect.caster.IsEnemy() != IsEnemy()) _affect.caster.SayOnReturn("qDebuffEnemy");
                    }
                }
            }
            

            //EFFETCS AFFECT TARGET
            if (iDamage > 0 || iDread > 0 || _affect.buffTarget != string.Empty)
            {
                // Target effects play when damage or dread landed or a target buff is configured.
                if (_affect.fxOnBloodTarget != null)
                {
                    foreach(string s in _affect.fxOnBloodTarget)
                        TorroRen.me.PlayEffectOnUnit(this, s, "Blood_Target");
                }
                if (_affect.fxOnTarget != null)
                {
                    foreach(string s in _affect.fxOnTarget)
                        TorroRen.me.PlayEffectOnUnit(this, s, "b_Root");
                }
                switch (_affect.targetFx)
                {
                    case "none":
                        break;
                    case "blood":
                    if (IsEnemy())
                            TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Blood_Demage", "Blood_Target");
                        else
                            TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Blood_Demage_Monsters", "Blood_Target");
                        break;
                    case "fire":
                        TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Fire_Demage", "Blood_Target");
                        break;
                    case "fire2":
                        TorroRen.me.PlayEffectOnUnit(this, "fx_units/Fire_magic", "Blood_Target");
                        break;
                    case "boom":
                        TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Boom_Damage", "Blood_Target");
                        break;
                    case "boom2":
                        TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Duble_Boom_Damage", "Blood_Target");
                        break;
                }
            }

            // Negative damage is shown as a heal.
            if (iDamage > 0)
            {
                if (isCrit)
                {
                    string poptext = string.Format(LocKit.Get("popup_CritDamage", false).text, iDamage);
                    PrintText(poptext, UnitInfoText.EType.DamageCrit);
                }
                else
                    PrintText("" + iDamage, UnitInfoText.EType.Damage);
            }
            else if (iDamage < 0)
            {
                if (isCrit)
                {
                    string poptext = string.Format(LocKit.Get("popup_CritHeal", false).text, -iDamage);
                    PrintText(poptext, UnitInfoText.EType.Heal);
                }
                else
                    PrintText("" + -iDamage, UnitInfoText.EType.Heal);
            }

            // A crit kill is credited with the Crit cause.
            if (currentStat.hp <= 0)
            {
                if (isCrit)
                    Die(_affect.caster, EKillАFeature.Crit);
                else
                    Die(_affect.caster, EKillАFeature.None);
            }

            // Back-plane affects never return to place, so their after-return callbacks run here,
            // once.
            if (_affect.onBackPlane && funcAfterReturPlace != null)
            {
                for (int i = 0; i < funcAfterReturPlace.Count; i++)
                    funcAfterReturPlace[i](this);
                funcAfterReturPlace = null;
            }

            CAUiHud.me.UpdateUnitInfo();
            return true;
        }

        public void ProcessSanityChecks(Unit _caster, bool _rollDie)
        {
            // Negative sanity is clamped to 0, and the overflow raises the death chance. Example:
            // sanity -10 becomes 0 with a roll of 35 or less killing, 36 of 100.
            int sanityAfterZero = 0;
            if(currentStat.sanity < 0)
            {
                sanityAfterZero = -currentStat.sanity;
                currentStat.sanity = 0;
            }

            if(currentStat.sanity == 0 && _rollDie)
            {
                int rndRoll = UnityEngine.Random.Range(0, 100);
                Debug.Log("Die roll: " + rndRoll + " vs " + (sanityAfterZero + 25));
                if (rndRoll <= (sanityAfterZero + 25))
                {
                    TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Heart_FX", "b_Root");
                    Die(_caster, EKillАFeature.Dread, false);
                    return;
                }
            }

            // Insanity can start once, below fStartSanity of max. Example: max 100 and 0.5 give a
            // threshold of 50; at sanity 20 the chance is (1 - 20/50) × 100 = 60.
            if (!bInsanity)
            {
                float insanitySatrtValue = currentStat.iMaxSanity * TorroRen.me.fStartSanity;
                if (currentStat.sanity < insanitySatrtValue)
                {
                    int iMax = (int)insanitySatrtValue;
                    float fPersentSanity = currentStat.sanity;
                    fPersentSanity /= iMax;
                    fPersentSanity = 1 - fPersentSanity;

                    int startCahnce = (int)(fPersentSanity * 100);
                    Debug.Log("Chance insanity: " + startCahnce);
                    if (UnityEngine.Random.Range(0, 100) < startCahnce)
                    {
                        StartInsanity(_caster);
                    }
                }
            }
        }

        public void Heal(int _num)
        {
            // Zero heals, released units and dead units are ignored.
            if (_num == 0) return;

            if (IsReleased())
            {
                return;
            }

            if (currentStat.hp <= 0)
            {
                return;
            }

            // Capped at the larger of current and max hp, so a heal never lowers hp that is above
            // max. Example: 95/100 healing 10 gives 100.
            int curHP = Mathf.Max(currentStat.hp, currentStat.iMaxHp);
            currentStat.hp += _num;
            currentStat.hp = Mathf.Min(currentStat.hp, curHP);
            PrintText("" + _num, UnitInfoText.EType.Heal);
        }

        public void DreadDamage(Unit _caster, int _dread, string bloodFx, bool animDamage = true)
        {
            // Direct dread outside AffectMech. The death roll happens only when sanity was already
            // at zero or below; a negative _dread heals sanity up to max.
            bool bAfterSanityHardCheck = currentStat.sanity <= 0;
            currentStat.sanity -= _dread;
            if (currentStat.sanity > currentStat.iMaxSanity)
            {
                currentStat.sanity = currentStat.iMaxSanity;
            }
            switch (bloodFx)
            {
                case "none":
                    break;
                case "blood":
                    if (IsEnemy())
                        TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Blood_Demage", "Blood_Target");
                    else
                        TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Blood_Demage_Monsters", "Blood_Target");
                    break;
                case "fire":
                    TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Fire_Demage", "Blood_Target");
                    break;
                case "boom":
                    TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Boom_Damage", "Blood_Target");
                    break;
            }

            if (_dread > 0)
                PrintText("" + _dread, UnitInfoText.EType.Dread);
            else {
                string popt = string.Format(LocKit.Get("popup_SanityHeal", false).text, -_dread);
                PrintText(popt, UnitInfoText.EType.Heal);
            }

            // The damage animation uses a fixed colour key and the hp fraction.
            if (animDamage)
                drawer.AnimDamage("while", (float)currentStat.hp / (float)currentStat.iMaxHp, true);

            if (!released)
                drawer.unitInfo.StartUpdateHp();

            ProcessSanityChecks(_caster, bAfterSanityHardCheck);
        }

        void RemoveBuffsOnDamage()
        {
            // Returns early for released units because their drawer is gone.
            if (released) return;

            List<UnitBuff> newBuffList = new List<UnitBuff>();
            for (int i = 0; i < buffs.Count; i++)
            {
                UnitBuff unitBuff = buffs[i];
                if (!unitBuff.config.endOnDamage)
                {
                    newBuffList.Add(unitBuff);
                } else
                {
                    unitBuff.OnEnd();
                }
            }
            buffs = newBuffList;
            CalculateStats();

            drawer.buffsInfo.UpdateInfo();
        }

        public void StartInsanity(Unit _caster)
        {
            // The flag is set for every unit, but only enemies receive the insanity buff, effect,
            // phrase and pause.
            if (bInsanity) return;
            bInsanity = true;
            if (!IsEnemy()) return;

            string buffname = configBalance.insanityBuff;
            // A missing insanity buff is only logged.
            if(string.Empty == buffname || buffname == null)
            {
                Debug.Log("insanityBuff dont set for " + configBalance.sid);
                return;
            }

            AddBuff(configBalance.insanityBuff, this, true);
            TorroRen.me.PlayEffectOnUnit(this, "fx/Prefabs/Insanity_FX", "b_Root");
            PushPhrase("qInsanity");
            TorroRen.me.GlobalPause(1.5f);
        }

        public GameObject GetGameObject()
        {
            // Null once released.
            if (released) return null;
            return drawer.uGameObject;
        }

        public void Release()
        {
            // Safe to call twice; the second call does nothing. Nulls the drawer.
            if (released) return;
            released = true;
            drawer.Release();
            drawer = null;
        }

        public void OnReturnToPlace()
        {
            // Flushes queued phrases, runs after-return callbacks once, refreshes the hp bar and
            // clears the prep-protection flag.
            for (int i = 0; i < sayOnReturnToPlace.Count; i++)
            {
                TorroRen.me.bubblesManager.Push(this, sayOnReturnToPlace[i]);
            }
            sayOnReturnToPlace.Clear();

            if (funcAfterReturPlace != null)
            {
                for (int i = 0; i < funcAfterReturPlace.Count; i++)
                    funcAfterReturPlace[i](this);
                funcAfterReturPlace = null;
            }

            if (!released)
                drawer.unitInfo.StartUpdateHp();

            if (ignorePrepOutThisTurn)
                ignorePrepOutThisTurn = false;
        }

        public void MoveForwardIfCan()
        {
            // Steps one slot toward the front into an empty or dead slot. Enemies stop at 4 and
            // the player side at 3; for a multi-slot unit the next slot is its own, so the self
            // check stops it.
            if (IsReleased() || GetHp() <= 0) return;
            
            int nextPlace = 0;
            int thisPlace = places[0].gamePos;
            if (IsEnemy())
            {
                if (thisPlace <= 4) return;
                nextPlace = thisPlace - 1;
            }
            else
            {
                if (thisPlace >= 3) return;
                nextPlace = thisPlace + 1;
            }

            CAUnitPlace nextPlaceUnit = TorroRen.me.unitsPlaces[nextPlace];
            Unit nextPlaceLifeUnit = nextPlaceUnit.GetUnit();

            if (nextPlaceLifeUnit == this) return;

            if (nextPlaceLifeUnit != null && !nextPlaceLifeUnit.IsReleased() && nextPlaceLifeUnit.GetHp() > 0) return;

            PlaceClear();
            PlaceSet(nextPlaceUnit.gamePos);

            float fMoveTime = 0.25f;
            if(!IsReleased())
                drawer.SetPlacePos(fMoveTime);
        }

        public void OnAiTurnStart()
        {
            // Forwards to the AI module.
            aiModule.OnStartAction();
        }

        public void Process(float _dt)
        {
            // Per-frame drawer update, skipped once released.
            if (released) return;
            drawer.Process(_dt);
        }

        public bool OnOtherUnitsBuffed(List<Unit> _units)
        {
            // A preparation with attackBuffedEnemy attacks every opposite-side unit in the list
            // together, with damage built from the first one's stats.
            if (prepareAbility == null)
                return false;
            if (prepareAbility.HaveMechanic("attackBuffedEnemy"))
            {
                List<Unit> la = new List<Unit>();
                for(int i = 0; i < _units.Count; i++)
                {
                    Unit u = _units[i];
                    if (u.IsEnemy() != IsEnemy())
                        la.Add(u);
                }
                if (la.Count > 0)
                {
                    UnitAffect aff = AffectByAbility(prepareAbility, true, true, la[0].currentStat);
                    funcAfterReturPlace = null;
                    drawer.prepareAttack = true;

                    TorroRen.me.AffectUnits(this, la, aff, EAffectMoment.OnHit, prepareAbility.configSystem.showType, false);
                    return true;
                }
            }

            return false;
        }

        public bool OnOtherUnitsMoved(List<Unit> _units)
        {
            // Same reaction for moved opponents, leaving out units at 0 hp or below.
            if (prepareAbility == null)
                return false;
            if (prepareAbility.HaveMechanic("attackMovedEnemy"))
            {
                List<Unit> la = new List<Unit>();
                for (int i = 0; i < _units.Count; i++)
                {
                    Unit u = _units[i];
                    if (u.currentStat.hp <= 0)
                        continue;
                    if (u.IsEnemy() != IsEnemy())
                        la.Add(u);
                }
                if (la.Count > 0)
                {
                    UnitAffect aff = AffectByAbility(prepareAbility, true, true, la[0].currentStat);
                    funcAfterReturPlace = null;
                    drawer.prepareAttack = true;

                    TorroRen.me.AffectUnits(this, la, aff, EAffectMoment.OnHit, prepareAbility.configSystem.showType, false);
                    return true;
                }
            }
            return false;
        }

        public void OnEndAttack()
        {
            // Unless the ability keeps them, buffs marked endOnAttackEnd are dropped from the list
            // after the attack, and stats are rebuilt.
            if (!activeAbility.configBalance.dontClearAttackBuffs)
            {
                List<UnitBuff> newBuffList = new List<UnitBuff>();
                foreach (UnitBuff unitBuff in buffs)
                {
                    if (unitBuff.config.endOnAttackEnd)
                    {
                        Debug.Log("Buff " + unitBuff.config.sid + " removed after attack");
                    }else
                        newBuffList.Add(unitBuff);
                }
                buffs = newBuffList;
                CalculateStats();
                if (!IsReleased())
                    drawer.buffsInfo.UpdateInfo();
            }
        }

        /// <summary>
        /// Атака сейчас поразит цель
        /// </summary>
        public bool OnAnimHit()
        {
            // Only on-hit attacks resolve here; front-plane attacks resolve in OnActionPos.
            if (affectMoment != EAffectMoment.OnHit) return false;

            UnitAffect thisAff = customAffect;
            if (thisAff == null)
            {
                if (TorroRen.me.GetTragets().Length > 0)
                    thisAff = AffectByAbility(activeAbility, false, false, TorroRen.me.GetTragets()[0].currentStat);
                else
                    thisAff = AffectByAbility(activeAbility);
            }

            // oneTargetHit abilities move to the next target on each hit.
            if (activeAbility.configSystem.oneTargetHit)
                indexTarget++;

            bool wasAffected = TorroRen.me.OnAffectToTargets(thisAff, indexTarget);
            affectMoment = EAffectMoment.OnHit;
            customAffect = null;

            // After a hit that landed, the self buff is added on the first hit only, while self
            // damage applies on every hit. Example: damageSelfPercent 0.1 with max hp 80 costs 8
            // per hit.
            if (wasAffected)
            {
                if (thisAff.buffSelf != string.Empty && firstHitInAnimation)
                    AddBuff(thisAff.buffSelf, this, true, true, false);
                firstHitInAnimation = false;

                if(activeAbility.configBalance.damageSelfPercent != 0)
                {
                    DamageSelf(Mathf.RoundToInt(activeAbility.configBalance.damageSelfPercent * GetMaxHp()));
                }

                if(activeAbility.configBalance.damageSelf != 0)
                {
                    DamageSelf(activeAbility.configBalance.damageSelf);
                }
            }

            // If self damage killed the attacker, the attack is reported complete.
            if(currentStat.hp <= 0)
            {
                TorroRen.me.OnAttackComnplite();
            }

            return wasAffected;
        }

        public void DamageSelf(int _dmg)
        {
            // Negative values heal, capped at max hp; death is credited to this unit with the
            // Debuff cause.
            currentStat.hp -= _dmg;
            if (currentStat.hp > currentStat.iMaxHp)
            {
                currentStat.hp = currentStat.iMaxHp;
            }
            if (_dmg > 0)
                PrintText("" + _dmg, UnitInfoText.EType.Damage);
            else
                PrintText("" + -_dmg, UnitInfoText.EType.Heal);
            if (currentStat.hp <= 0)
                Die(this, EKillАFeature.Debuff);
        }

        public void OnPrepareStart()
        {
            // Enters preparation with the active ability and records its follow-up and animation
            // for the next turn start.
            prepareMode = true;
            prepareAbility = activeAbility;
            postPrepare = activeAbility.configBalance.postPrepare;
            prepareAnim = activeAbility.configSystem.animation;

            // Self damage is paid at the start of preparation; dying from it ends the attack at
            // once.
            if (activeAbility.configBalance.damageSelf != 0)
            {
                currentStat.hp -= activeAbility.configBalance.damageSelf;
                if (currentStat.hp > currentStat.iMaxHp)
                {
                    currentStat.hp = currentStat.iMaxHp;
                }
                if (activeAbility.configBalance.damageSelf > 0)
                    PrintText("" + activeAbility.configBalance.damageSelf, UnitInfoText.EType.Damage);
                else
                    PrintText("" + -activeAbility.configBalance.damageSelf, UnitInfoText.EType.Heal);
                if (currentStat.hp <= 0)
                {
                    Die(this, EKillАFeature.Debuff);
                    TorroRen.me.OnAttackComnplite();
                }


            }
        }

        /// <summary>
        /// Возврат на стартовую позицию
        /// </summary>
        public void OnBackPos()
        {
            // Tells owned objects the owner is back on the back plane.
            if (released) return;

            foreach (ObjectInPlace oip in listOwnerPlaceObject)
            {
                oip.OnOwnerOnReturnToBackPlace();
            }
        }

        /// <summary>
        /// Удар нанесен. Сейчас юнит находится на позиции действия
        /// </summary>
        public void OnActionPos()
        {
            // Only front-plane attacks resolve here. The between-targets and on-me effects play
            // once and are then cleared.
            if (affectMoment != EAffectMoment.OnFrontPlane)
                return;
            if(string.Empty != fxBetweenTargests)
            {
                TorroRen.me.PlayFxBetweenTargets(fxBetweenTargests);
                fxBetweenTargests = string.Empty;
            }

            if (string.Empty != fxOnMe)
            {
                TorroRen.me.PlayEffectOnUnit(this, fxOnMe, "b_Root");
                fxOnMe = string.Empty;
            }

            UnitAffect gotAff = customAffect;
            if (gotAff == null)
            {
                // Without a custom affect the affect is built for a prepared attack, so
                // preparation abilities keep their damage here.
                gotAff = AffectByAbility(activeAbility, true, true, null);
            }
            TorroRen.me.OnAffectToTargets(gotAff, -1);
            affectMoment = EAffectMoment.None;
            customAffect = null;

            // A kamikadze attacker dies after its blast, and TorroRen.me's KamicadzeHack is
            // invoked after one second unless the session ended.
            if (gotAff.kamikadze)
            {
                Die(null, EKillАFeature.None);
                if (!TorroRen.me.TestSessionEnd())
                    TorroRen.me.Invoke("KamicadzeHack", 1f);
            }
        }

        public void PrintText(string _text, UnitInfoText.EType _type)
        {
            // Ignored after release because the drawer is gone.
            if(!released)
                drawer.PrintText(_text, _type);
        }

        public void DispelOneDodgeBuff()
        {
            // Removes the first buff whose config dodge is exactly 1. The dodge stat itself was
            // already lowered by AffectMech.
            List<UnitBuff> newBuffList = new List<UnitBuff>();
            bool b = false;
            foreach (UnitBuff unitBuff in buffs)
            {
                if (!b && unitBuff.config.dodge == 1)
                {
                    b = true;
                    continue;
                }
                newBuffList.Add(unitBuff);
            }
            buffs = newBuffList;
        }

        public void DispelOneWardBuff()
        {
            // Same as DispelOneDodgeBuff for the first buff whose config ward is exactly 1.
            List<UnitBuff> newBuffList = new List<UnitBuff>();
            bool b = false;
            foreach (UnitBuff unitBuff in buffs)
            {
                if (!b && unitBuff.config.ward == 1)
                {
                    b = true;
                    continue;
                }
                newBuffList.Add(unitBuff);
            }
            buffs = newBuffList;
        }

        public int DispelBuffs()
        {
            // Removes positive buffs that are not marked dontDispel, ends them and returns how
            // many went.
            PrintText(LocKit.Get("popup_Dispel", false).text, UnitInfoText.EType.Heal);
            int dell = 0;
            List<UnitBuff> newBuffList = new List<UnitBuff>();
            for (int i = 0; i < buffs.Count; i++)
            {
                UnitBuff unitBuff = buffs[i];
                if (!unitBuff.config.IsPositive())
                {
                    newBuffList.Add(unitBuff);
                }
                else if (unitBuff.config.dontDispel)
                {
                    
                    newBuffList.Add(unitBuff);
                }
                else
                {
                    dell++;
                    unitBuff.OnEnd();
                }
            }
            buffs = newBuffList;
            CalculateStats();
            drawer.buffsInfo.UpdateInfo();
            return dell;
        }

        public int Dispel(bool debuffOnly = false)
        {
            // Removes and ends every buff except dontDispel ones, or with debuffOnly only
            // non-positive ones. Example: 2 debuffs plus a dontDispel debuff returns 2.
            PrintText(LocKit.Get("popup_Dispel", false).text, UnitInfoText.EType.Heal);
            int dell = 0;
            List<UnitBuff> newBuffList = new List<UnitBuff>();
            for (int i = 0; i < buffs.Count; i++)
            {
                UnitBuff unitBuff = buffs[i];
                if (debuffOnly && unitBuff.config.IsPositive())
                {
                    newBuffList.Add(unitBuff);
                }
                else if (unitBuff.config.dontDispel)
                {

                    newBuffList.Add(unitBuff);
                }
                else
                {
                    dell++;
                    unitBuff.OnEnd();
                }
            }
            buffs = newBuffList;
            CalculateStats();
            drawer.buffsInfo.UpdateInfo();
            return dell;
        }

        public bool Say(string _s)
        {
            // Empty strings are refused and return false.
            if (string.Empty == _s) return false;
            TorroRen.me.bubblesManager.Push(this, _s);
            return true;
        }

        public bool SayOnReturn(string _s)
        {
            // Queued until OnReturnToPlace; empty strings are refused.
            if (string.Empty == _s) return false;
            sayOnReturnToPlace.Add(_s);
            return true;
        }

        public void OnUnitAttacked(Unit _target, Unit _caster, bool _dontCounterAttack)
        {
            // An ally of the attacked unit whose preparation counters all attacks on its side
            // queues the attacker once.
            if (_dontCounterAttack) return;

            if (prepareAbility != null && IsEnemy() == _target.IsEnemy())
            {
                if (prepareAbility.HaveMechanic("counterAttackAll") || prepareAbility.HaveMechanic("counterAttackAllInflictedDamage"))
                {
                    if (listCounterAttackList.IndexOf(_caster) < 0)
                    {
                        listCounterAttackList.Add(_caster);
                    }
                }
            }
        }

        public void OnUnitKilled(Unit _u, Unit _killer, EKillАFeature _feature)
        {
            // Picks kill phrases by who killed an enemy: this unit, another killer with the female
            // flag checked, or no killer; the death of a non-enemy killed by someone else uses the
            // friendly-loss phrase.
            if (_u.IsEnemy())
            {
                if (_killer == this)
                {
                    PushPhrase("qKillingAnFemaleEnemy");
                    PushPhrase("qKillingAnEnemy");
                }
                else
                    if (_killer != null)
                {
                    if (_killer.configSystem.female)
                        PushPhrase("qAnAllyFemaleKillsAnEnemy");
                    else
                        PushPhrase("qAnAllyMaleKillsAnEnemy");
                    PushPhrase("qAnAllyKillsAnEnemy");
                }
                else
                    PushPhrase("qAnAllyKillsAnEnemy");
            }
            else if (_killer != this)
                PushPhrase("qKillingAnFriendly");
        }

        public void OnUnitEscape(Unit _u)
        {
            // Any escape triggers the same phrase.
            PushPhrase("qAnEnemyFleesTheBattle");
        }

        public bool IsHaveBuff(bool canDispelOnly = false)
        {
            // True when a positive buff exists; with canDispelOnly, dontDispel buffs do not count.
            for(int i = 0; i < buffs.Count; i++)
            {
                UnitBuff ub = buffs[i];
                if (ub.config.IsPositive())
                {
                    if (canDispelOnly && ub.config.dontDispel)
                        continue;
                    return true;
                }
            }
            return false;
        }

        public void BuffRemove(UnitBuff _buff)
        {
            // Removes that exact instance and redraws the buff icons.
            buffs.Remove(_buff);
            drawer.buffsInfo.UpdateInfo();
        }

        public UnitBuff BuffFind(string _sid)
        {
        // First buff with the sid, or null.
        foreach (UnitBuff ub in buffs)
            {
                if (ub.config.sid == _sid)
                    return ub;
            }
            return null;
        }

        public bool IsHaveAvalableAbility()
        {
            // Hidden abilities do not count.
            for (int i = 0; i < abilities.Length; i++)
            {
                UnitAbility ua = abilities[i];
                if (ua.configSystem.hiden) continue;
                if (IsAbilityEnabled(ua))
                    return true;
            }
            return false;
        }

        void PushPhrase(UnitPhrase unitPhrase)
        {
            // Priority 3 or higher passes when the 0-99 roll is 50 or less (51 of 100); lower
            // priorities pass on 25 or less (26 of 100).
            int iShance = 0;
            if (unitPhrase.priority >= 3)
                iShance = 50;
            else
                iShance = 25;

            int r = UnityEngine.Random.Range(0, 100);
            if (r > iShance) return;
            TorroRen.me.phraseManager.Push(unitPhrase);
        }

        public void PushPhraseBySid(string _type)
        {
            UnitPhrase up;
            // Unknown sids are ignored.
            if (dictPhrasesSid.TryGetValue(_type, out up))
            {
                PushPhrase(up);
            }
        }

        public void PushPhrase(string _type)
        {
            UnitPhrase up;
            // Unknown types are ignored.
            if (dictPhrases.TryGetValue(_type, out up))
            {
                PushPhrase(up);
            }
        }

        public bool IsControlled()
        {
            // Same test as IsSkipTurn: any buff with skipTurn.
            foreach (UnitBuff _buff in buffs)
            {
                if (_buff.config.skipTurn)
                    return true;
            }
            return false;
        }

        public int GetEscapeChance(bool dumpChance = false)
        {
            // Rounds past 5 add 10 each. Example: round 7 gives 20.
            int iRoundAdd = TorroRen.me.iRound - 5;
            if (iRoundAdd < 0)
                iRoundAdd = 0;
            int chanceEscapeByRound = iRoundAdd * 10;

            int chanceByIratusItem = 0;
            int chanceByBanshee = 0;
            int chanceByHH = 0;

            GameData data = GameData.Instance();
            // The hatchet item adds 10 and the hook item subtracts 15.
            if(data.FindIratusItem("hatchet") != null)
            {
                chanceByIratusItem += 10;
            }
            if (data.FindIratusItem("hook") != null)
            {
                chanceByIratusItem -= 15;
            }

            // Scans slots 0-7 in order. A living banshee adds 2 per round, capped at 10, and ends
            // the scan; each living headHunter met before it subtracts 15.
            for (int i = 0; i < 8; i++)
            {
                Unit u = TorroRen.me.unitsPlaces[i].GetLifeUnit();
                if (u == null) continue;
                if (u.configBalance.sid == "banshee")
                {
                    chanceByBanshee += TorroRen.me.iRound * 2;
                    break;
                }
                if (u.configBalance.sid == "headHunter")
                {
                    chanceByHH -= 15;
                }
            }
            if (chanceByBanshee > 10)
                chanceByBanshee = 10;


            // Lost sanity adds up to 10, truncated. Example: sanity 30/100 adds 7. With round 7,
            // no items and an escapeChance stat of 5 the total is 20 + 7 + 5 = 32; negative totals
            // become 0.
            float sanPers = (float)currentStat.sanity / (float)currentStat.iMaxSanity;
            int chanceEscapeBySanity = (int)((1.0f - sanPers) * 10.0f);

            int chanceEscape = chanceByBanshee + currentStat.escapeChance + chanceEscapeByRound + chanceEscapeBySanity + chanceByIratusItem + chanceByHH;
            if (dumpChance)
            {
                Debug.Log("Chance Escape:" + chanceEscape +
                "\nchanceByBanshee:" + chanceByBanshee +
                "\ncurrentStat.escapeChance:" + currentStat.escapeChance +
                "\nchanceEscapeByRound:" + chanceEscapeByRound +
                "\nchanceEscapeBySanity:" + chanceEscapeBySanity +
                "\nchanceByIratusItem:" + chanceByIratusItem +
                "\nchanceByHH:" + chanceByHH);
            }
            if (chanceEscape < 0) chanceEscape = 0;
            return chanceEscape;
        }

        public UnitMissToMe FindMissUnit(Unit _u)
        {
            // The entry for that caster, or null when it has not missed this unit.
            foreach(UnitMissToMe _m in listUnitMissToMe)
            {
                if (_m.unit == _u) return _m;
            }
            return null;
        }
    }
}
