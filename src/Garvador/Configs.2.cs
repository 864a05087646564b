using Garvador;
using Garvador.Battle;
using Garvador.Map;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Garvador
{
    [Serializable]
    public class UnitCBalanceAbility
    {
        #region  const
        public int costAp = 1;
        public float accuracy = 1;
        public float critPower = 1.5f;
        public float dmgMultiplerIfStressHalf = 1;
        #endregion
        public UnitCBalanceAbilityUpdate[] updates = new UnitCBalanceAbilityUpdate[0];
        public bool upgradeFromArtefact;// deprecated
        public int upgradeItemIndex;    // deprecated
        public int costMana;            // проклятый итарус
        public int costMegaRes;         // мегаресурс для усиления Итаруса
        public bool eatAllAp;           // Если кастуеться то пожирает все ап, остатся 0 (в перспективе ограничение по(Макс ап/кол-во скилов))
        public bool magic;              // Магический юнит, дамаг не зависит от урона персонажей на локации. Выставлять на итарусе и мобах

        public string buffSelf = string.Empty;          // Бафф себе баффы через ';'
        public string buffTarget = string.Empty;        // Бафф цели бафы через ';'
        public string buffTargetFemaly = string.Empty;  // Бафф цели бафы через ';'
        public string buffTargetMale = string.Empty;    // Бафф цели бафы через ';'

        public string[] instMechanics = new string[0];
        public string[] mechanics = new string[0];

        public bool dontRedirect;       // Не редиректить атаку в сторону
        public bool critNever;          // Никогда не крит
        public bool onBackPlane;        // На дальнем рубеже, работает очень слабо

        public float damage;            // Сила атаки, дайс 6, равен +- 50%

        public float dread;             // устрашение
        public float dreadByDebuffNumCaster;
        public float dreadByDebuffNumTarget;
        public float damageByDebuffNumTarget;
        public float damageByDebuffNumCaster;
        public float damageIfHaveDebuffCaster;
        public int damageSelf;          // урон себе
        public float damageSelfPercent; // урон себе
        public float damageHpPercent;   // Урон от процента своего здоровья

        public int addAccuracy;         // прибавка к меткости
        public bool ignoreDefStats;     // Чистый урон, игнорируется набронь, поглощение, доспех и защита от уворота
        public bool ignoreDodge;        // Игнорирует уклонение
        public bool ignoreWard;         // Игнорируется поглощение
        public bool ignoreArmor;        // игнорируется доспех
        public int constDamageMin;      // Добавляется рандомное значение урона от 0 до constDamageRange, каждая атака, меняется диапазон и мин урон
        public int constDamageMax;      // Добавляется рандомное значение урона от 0 до constDamageRange, каждая атака, меняется диапазон и мин урон
        public float lifeSteal;         // Вампиризм
        public int luck;                // Удача
        public bool enabledIfDontMoved;     //  Может быть использована, только если не было перемещения
        public bool buffSelfOnHit;          //  Бафф себя на попадание, для блаз стаффа

        public string[] buffTargetRnd;    //  Рандомный бафф
        public int buffTargetIfSanityLose;    //  бафф при потере здравия или нет
        public float stressToHeroMana;        //  Преоброзует стресс в Ману
        public int manaDamage;      // Дамаг напрямую мана, без рассчетов статов Харизмы и Пить, Харизма если отрицательная, бонус множителем. Если положительная - прибавка маны. Пить - прирост процента урона от из за жажды крови

        public bool strongPrepare;      // Эта подготовка нельзя удалить
        public bool prepWithAttack;      // Подготовка при совершении атаки, возможно ее уже кто-то запустил (Ларри+Кастор)
        public bool attackNumByBuffsTargets;            // Число атак = бафов на таргете. Мин 1 атака
        public bool attackTrapOnStartTurn;

        public bool useHHMark;          // У признака выбрано(Бей ближайщих целей)
        public int[] targets;           // Цели позиции, через ';'
        public int[] from;              // Позиции с которых можно бить, через ';'

        public string postPrepare = string.Empty;   // Делает подготовку после этой подготовки, если подготовку удалили, подремонтируем
        public bool goShowSummon;                // Призыв юнита, вью может не работать

        public bool breakTargetPrepare;           // Ломает подготовку цели
        public bool dontClearAttackBuffs;     // Не очищать баффы на атаку после срабатывания

        public string objectInPlace = string.Empty;               // препятсвие в позиции, Идола или Ловушку.
        public string targetSide = "enemy";          // для какой стороны эффект

        public float damageAddIfHpTargetFull;   // если у цели полное ХП - прибавка к урону

        public float plusDamagePerArmor;        //  за каждое очко доспеха увеличивается атака
        public string targetType = string.Empty;        // может отдельно и комбо, поддерживает группы через ';': undead, humaniod, all, string, holy, magic, nerd, mechanism
        public float damageByTargetStat;        //  урон зависит от характеристики цели
        public float dreadByTargetStat;         //  урон зависит от характеристики цели

        public float damageByLoseSanity;        //  Урон на число потерянных Sanity цели
        public string pushPhraseEvent = string.Empty;   // Вызов фразы
        public float dreadByTargetInflictedDamage;

        public float[] damageByPosScale;    // множитель урона от положения
        public float damageByNumBuffValue;  // множитель на конкретный buff
        public string damageByNumBuff = string.Empty; // от какого бафа множить
        public UnitCBalanceAbility()
        {
        }



        /// <summary>
        /// Copies only part of the fields. The update list, crit flag, the armor and ward ignores,
        /// cost fields, random buff, range, stat and position damage fields keep their current
        /// values. targets is left unchanged when the source is null, and a null from,
        /// instMechanics or mechanics in the source throws.
        /// </summary>
        public void CopyFrom(UnitCBalanceAbility _a)
        {
            costAp = _a.costAp;
            eatAllAp = _a.eatAllAp;
            magic = _a.magic;
            dontRedirect = _a.dontRedirect;
            onBackPlane = _a.onBackPlane;
            damage = _a.damage;
            dread = _a.dread;
            dreadByDebuffNumCaster = _a.dreadByDebuffNumCaster;
            dreadByDebuffNumTarget = _a.dreadByDebuffNumTarget;
            damageByDebuffNumTarget = _a.damageByDebuffNumTarget;
            damageSelf = _a.damageSelf;
            damageHpPercent = _a.damageHpPercent;
            accuracy = _a.accuracy;
            addAccuracy = _a.addAccuracy;
            ignoreDefStats = _a.ignoreDefStats;
            ignoreDodge = _a.ignoreDodge;
            ignoreWard = _a.ignoreWard;
            luck = _a.luck;
            enabledIfDontMoved = _a.enabledIfDontMoved;
            buffSelf = _a.buffSelf;
            buffSelfOnHit = _a.buffSelfOnHit;
            buffTarget = _a.buffTarget;
            buffTargetFemaly = _a.buffTargetFemaly;
            buffTargetMale = _a.buffTargetMale;
            buffTargetIfSanityLose = _a.buffTargetIfSanityLose;
            critPower = _a.critPower;
            stressToHeroMana = _a.stressToHeroMana;
            dmgMultiplerIfStressHalf = _a.dmgMultiplerIfStressHalf;
            manaDamage = _a.manaDamage;

            instMechanics = new string[_a.instMechanics.Length];
            for (int i = 0; i < instMechanics.Length; i++)
                instMechanics[i] = _a.instMechanics[i];
            mechanics = new string[_a.mechanics.Length];
            for (int i = 0; i < mechanics.Length; i++)
                mechanics[i] = _a.mechanics[i];
            postPrepare = _a.postPrepare;
            strongPrepare = _a.strongPrepare;
            prepWithAttack = _a.prepWithAttack;
            attackNumByBuffsTargets = _a.attackNumByBuffsTargets;
            attackTrapOnStartTurn = _a.attackTrapOnStartTurn;
            useHHMark = _a.useHHMark;
            objectInPlace = _a.objectInPlace;
            targetSide = _a.targetSide;
            targetType = _a.targetType;
            if (_a.targets != null)
            {
                targets = new int[_a.targets.Length];
                for (int i = 0; i < targets.Length; i++)
                    targets[i] = _a.targets[i];
            }
            from = new int[_a.from.Length];
            for (int i = 0; i < from.Length; i++)
                from[i] = _a.from[i];
            goShowSummon = _a.goShowSummon;
            breakTargetPrepare = _a.breakTargetPrepare;
            dontClearAttackBuffs = _a.dontClearAttackBuffs;
            pushPhraseEvent = _a.pushPhraseEvent;
            damageAddIfHpTargetFull = _a.damageAddIfHpTargetFull;
            plusDamagePerArmor = _a.plusDamagePerArmor;
        }
    }

    [Serializable]
    public class UnitCBalance : UnitStat
    {
        public string sid;              // идентификатор
        public string name;             // Имя
        public string desc = string.Empty;             // Описание
        public string startSelfBuff = string.Empty;     // Бафф при создании в игре для врагов, дропнутых из призванного юнита( дайте саване потанцевать)
        public string buffOnAttackMe = string.Empty;    // За атакованных
        public int nodeSize = 1;                    // Число позиций в ряду занимает
        public bool dontEscape;                     // нельзя удрать, босс чаще всего
        public bool immuneBuff;                     // Иммунитет к бафам

        public int counterMissAbility = -1;              // если игнорируется способность
        public string buffOnMove = string.Empty;        // за перемещение

        public bool boss;                               // Босс (это важно)
        public bool elite;                              // Сложный\вожак 
        public bool haveMetall;                         // Есть нам во что погреться, не замерзает

        public UnitCBalanceAbility[] abilities;         // Абилки

        [NonSerialized] private UnitAbilityConfig[] abilityWithUpdates;
        /// <summary>
        /// Built once, on first read, from abilities, and then cached and not serialized. Later
        /// changes to abilities are not reflected, and a null abilities array throws here.
        /// </summary>
        public UnitAbilityConfig[] AbilityWithUpdates
        {
            get
            {
                if (abilityWithUpdates == null)
                {
                    abilityWithUpdates = new UnitAbilityConfig[abilities.Length];
                    for (int i = 0; i < abilities.Length; i++)
                    {
                        abilityWithUpdates[i] = new UnitAbilityConfig(this, i, abilities[i]);
                    }
                }
                return abilityWithUpdates;
            }
        }

        public string insanityBuff ;                     // Бафф в лесу Инсейна
        /// <summary>
        /// -1 marks the difficulty as not set.
        /// </summary>
        public int unitDifficulty = -1;                     // Сложность монстра (Сумма атакуемых + количество скилов * 5 + количество статусов = сложность. Сложность определяет силу врага.) идет в R и CR при спавне


        /// <summary>
        /// drop and dropChance are matched by index, so both arrays must stay the same length.
        /// </summary>
        public string[] drop = new string[] { "armor", "blood", "heart", "rags", "skull", "ash", "weapon", "bones" };
        public int[] dropChance = new int[] { 5, 5, 5, 5, 5, 5, 5, 5 };
    }


    [Serializable]
    public class PerkConvetionCfg
    {
        public string sid = string.Empty;               // какая-то строка, используется для контроля из других файлов

        public string[] actionTypes;                    // какие действия запускать, тип действия обязательно есть в PerkActionCfg.type
        public int chance = 4;                          // базовый шанс срабатывания скилла, +/- зависит от карточек Итаруса
        public string[] triggers;                       // на какие тригеры просыпаются эти перки
        public int[] pos;                               // нахождение монстра в бою, если пуст - то без разницы

        public string desc = string.Empty;              // описание для человека
        public float quality;                           // только для formation, множитель позиционирования, взависимости от шанса типа есть разница в смещении, если 0 - пуст, будут попытки найти подходящие перки
        public float qMultipler = 1f;                   // множитель на перк, аля бонус, например больший урон, если другие перки допили

        /// <summary>
        /// -1 turns off this HP condition, and the same holds for the limits below.
        /// </summary>
        public float hpPercentMore = -1;                 // если хп монстра больше указанногоого в процентах, например > 50%
        public float hpPercentLess = -1;
        public int monsterNumLess = -1;                 // например, тут 3 монстра или меньше осталось
        public int enemyNumLess = -1;

        public bool one;                                // skipCall = 1 && one, пропуск обхода остальных вариантов, если перк сработал
        public int skipCall;                            // количество раз, которое не участвует - пропуск, в остальных случаях =false
    }

    [Serializable]
    public class PerkActionCfg
    {
        public string sid;
        public string type;
        public string desc;
        public string target = "self";
        public float quality;
        public string[] banConv;        // невозможные шансы срабатывания с другими перками через |, вернее для монстра (prepEnemy.lastCheckPr)
        public int damage;              // нанести на дамага цели
        public bool dispelDebuff;       // снять дебаффы с цели (1 дебафф)        
        public int incBurnEnemy;        // нанести дамага от огня на цель (по количеству бафа, тот же дамаг который наносит extburn)
        public int incDebuffEnemy;      // добавить дебаффов  цели (поймите все правильно)
        public int incBuff;             // добавить бафф на цель
        public int addMana;             // добавить маны Итарусу при вызове действия
        public string buffTarget = string.Empty;        // бафы для таргета (кандидата)
        /// <summary>
        /// -1 means there is no limit per round.
        /// </summary>
        public int maxUse = -1;          // максимальное срабатывание в течении раунда
    }



    [Serializable]
    public class SaveData : ISerializationCallbackReceiver
    {
        public enum GameDifficulty
        {
            NONE,
            Tutorial,
            Easy,
            Normal,
            Hard
        }

        public enum GameType
        {
            NONE,
            NoManaMode,
            NoDropMode,
        }

        [SerializeField] private GameDifficulty _gameDifficulty;
        public GameDifficulty gameDifficulty
        {
            get { return _gameDifficulty; }
            // Setting the difficulty also reloads the configs that depend on it. That includes
            // JsonUtility filling the backing field on load, which does not go through this
            // setter, so Load reloads those configs itself.
            set { _gameDifficulty = value; Configs.Instance().LoadDifDependedConfigs(value, false); }
        }

        public GameType gameType;

        #region Prefs
        public string arena = "Mine";                                       // Арена
        public bool startWithSquad = true;
        public bool fromGLOBAL = true;

        public bool cheatNoMiss;                                            // Читы
        public bool cheatMoreCrit;
        public bool showDebugInfo;
        public float cheatDmgMultipler = 1;

        public string[] partyUnitsPlayer = new string[]                     // Пати Итаруса
        {
            "zombie",
            "zombie",
            "darkKnight",
            "darkKnight",
        };

        public string[] partyUnitsEnemy = new string[]                      // Пати врагов ( пока не исп )
        {
            "miner",
            "conscript",
            "miner",
            "conscript"
        };
        #endregion

        #region FreeParameters
        public int idPrevRoom = -1;
        public int mapIndex = 0;                                             // ID карты
        public int eventsPassedThisFloor;

        public List<BuffSave> enemiesParty_De_Buffs = new List<BuffSave>(); //для переходов между боями (ранятся взбешенные монстры) В тюрьму сохраняем +

        //! Это обновляется при старте арены и запоминается в местном файле прохождения рана
        public int manaItarus;                                              // текущее состояние маны Итаруса
        public int maximumManaIratus;                                       // Ограничение по Мане Итаруса
        public int megaResourceIratus;                                      // мегаресурс для улучшения Итаруса
        public UIUnit[] allUnits;                                           // Юниты игрока
        public List<Item> allItems;                                         // Предметы, после боя переливаются в сейв на остановке.
        public List<BuffSave> iratusBuffs = new List<BuffSave>();           //Использовать - other/core/allGameIratusBuffs.txt
        public List<IratusItem> equipedItems = new List<IratusItem>();      // Артефакты Итаруса
        #endregion

        #region Talants
        public int talantsPoint;                                            // таланты
        public string[] openTalants = new string[0];                        // Какие таланты открыты
        #endregion

        #region BattleParameters
        public int idBattleRoom;                                            // Текущая комната, для какаого боя переход
        public int battleResultToMap = 0;
        public string currentEventSid;
        public int squad;                                                   // С какого отряда начать бой(0 или 4)
        #endregion
        public SaveData OnLoad()
        {
            foreach (var u in allUnits) u.OnLoad();
            return this;
        }

        #region SaveWithBuff
        [SerializeField] private List<IratusItem> iratusItems;              // Сериализуемые предметы из списка с предметами
        /// <summary>
        /// Unity calls this before writing the save. Items that are IratusItem are moved out of
        /// allItems into iratusItems, so JsonUtility writes them with their own type's fields and
        /// not only as the base Item. After this runs allItems no longer holds them until
        /// OnAfterDeserialize puts them back.
        /// </summary>
        public void OnBeforeSerialize()                     // Сохраняем Предметы игрока, которые наследуются от класса IratusItem.
        {
            if (allItems != null)
            {
                iratusItems = new List<IratusItem>(
                    allItems.Where(it => it is IratusItem).Cast<IratusItem>());
                allItems.RemoveAll(it => it is IratusItem);
            }
        }

        /// <summary>
        /// Not a Unity callback. Save calls it by hand after writing, because OnBeforeSerialize
        /// emptied IratusItem entries out of the live allItems list and they have to be restored.
        /// </summary>
        public void OnAfterSerialize() { OnAfterDeserialize(); }

        /// <summary>
        /// Moves the stashed IratusItem entries back onto the end of allItems and clears the stash.
        /// The second call then does nothing, because iratusItems is null. After this, IratusItem
        /// entries sit after the plain items, so list order is not kept across a save.
        /// </summary>
        public void OnAfterDeserialize()                    // После запуска игры возвращаем предметы в список предметов
        {
            if (iratusItems != null)
            {
                allItems.AddRange(iratusItems.Cast<Item>());
                iratusItems = null;
            }
        }
        #endregion
    }

    public class GameData
    {
        #region Talants
        public const int ALLIES_IN_PACK = 4;
        public const int ALLIES_PACKS = 4;

        private class Talant
        {
            public TalantConfig config;
            public bool open  ;
            public Talant(TalantConfig _config)
            {
                config = _config;
                open = false;
            }
        }
        Dictionary<string, Talant> dictTalants = new Dictionary<string, Talant>();
        List<Talant> listTalants = new List<Talant>();
        #endregion

        public const int BATTLE_RESULT_WAIT = 1;
        public const int BATTLE_RESULT_VICTORY = 2;
        public const int BATTLE_RESULT_DEFEAT = 3;

        static GameData me;
        public string savePath;
        public SaveData data = new SaveData();

        GameData()
        {
            ResetTalants();
        }

        public static GameData Instance()
        {
            if (me == null) me = new GameData();
            return me;
        }

        void ResetTalants()
        {
            dictTalants = new Dictionary<string, Talant>();
            listTalants = new List<Talant>();
            List<TalantConfig> cfgs = Configs.ListTalants();
            foreach (var c in cfgs)
            {
                var t = new Talant(c);
                dictTalants[c.sid] = t;
                listTalants.Add(t);
            }
            data.openTalants = new string[0];
        }

        public void Load()
        {
            string fp = savePath + FILENAME;

            if (File.Exists(fp))
            {
                // Talent flags are cleared before the file is applied, so talents open in memory
                // but not in the save do not carry over. If the file is missing, nothing is reset
                // and the current data stays.
                ResetTalants();
                string json = File.ReadAllText(fp);
                // OnLoad walks allUnits, so a save with a null allUnits array would throw here.
                data = JsonUtility.FromJson<SaveData>(json).OnLoad();
                // Needed because JsonUtility writes _gameDifficulty directly and skips the
                // property setter.
                Configs.Instance().LoadDifDependedConfigs(data.gameDifficulty, false);
                foreach (var tsid in data.openTalants)
                {
                    Talant t; if (dictTalants.TryGetValue(tsid, out t)) t.open = true;
                }
            }
        }

        public static bool autoSaveOff = false;

        /// <summary>
        /// "end" resets the floor counter. Null, empty and "start" triggers are not counted, and
        /// every other trigger adds one. This uses the static instance, so it throws if Instance()
        /// was never called.
        /// </summary>
        public static void OnMapEventPassed(string trigger)
        {
            if (trigger == "end")
            {
                me.data.eventsPassedThisFloor = 0;
            }
            else if (!(ArrayUtils.IsNullOrEmpty(trigger)|| trigger == "start"))
            {
                me.data.eventsPassedThisFloor++;
                Debug.Log("OnMapEventPassed: " + me.data.eventsPassedThisFloor);
            }
        }

        internal void SaveEnemyUnits(List<EnemyUnit> listEnemyUnits)
        {
            // Tutorial runs never write enemy units to the map save.
            if(data.gameDifficulty == SaveData.GameDifficulty.Tutorial) return;

            var fp = savePath + "save_level" + data.mapIndex + "map.mapsave";
            var json = File.ReadAllText(fp);
            MapData mapData = JsonUtility.FromJson<MapData>(json);
            // Replaces the units of the map element at the player's position. First throws if no
            // element is there, and ReadAllText throws if the map save file is missing.
            var enemyElement = mapData.elements
                .First(el => el.x == mapData.playerX && el.y == mapData.playerY);
            enemyElement.units = listEnemyUnits;
            File.WriteAllText(fp, JsonUtility.ToJson(mapData));
        }

        /// <summary>Пишем с сейв без изменения пути </summary>
        public void Save(string type)
        {
            // Without a save folder that already exists nothing is written. The folder is never
            // created here.
            if (ArrayUtils.IsNullOrEmpty(savePath) || !Directory.Exists(savePath))
                return;


            // ** Запись информации в файл
            string fp = savePath + FILENAME;
            // Mana is taken from the running GLOBAL state at save time, so whatever manaItarus
            // held before is overwritten.
            data.manaItarus = GLOBAL.Instance.currentItarusMana;
            List<string> tl = new List<string>();
            // openTalants is rebuilt from the live talent table on every save. Any sid in the
            // array that has no TalantConfig is dropped.
            foreach (var t in listTalants)
                if (t.open)
                    tl.Add(t.config.sid);
            data.openTalants = tl.ToArray();

            // ** Сохраняем SaveData вместе с предметами Item игрока
            string json = JsonUtility.ToJson(data);
            File.WriteAllText(fp, json); // ! Пишем все однородно в один файл
            // A copy goes to Autosave/<time>-<type>/, which CAAutoSaveMenu lists, unless the game was loaded from there.
            if (!autoSaveOff)
            {
                string autoSavePath = GetAdditionalSavePath(savePath, type);
                Directory.CreateDirectory(autoSavePath);
                File.WriteAllText(autoSavePath + FILENAME, json);
            }
            // Must run after ToJson. Without it the IratusItem entries removed during
            // serialization would stay missing from the live item list for the rest of the
            // session.
            data.OnAfterSerialize();
        }

        #region Путь до папки для сейвов по пути пользователя
        /// <summary>
        /// Builds prevPath/Autosave/&lt;local timestamp&gt;-&lt;type&gt;/ ending in a separator, so
        /// FILENAME can be appended directly. Two saves of the same type within one second get the
        /// same folder.
        /// </summary>
        public static string GetAdditionalSavePath(string prevPath, string type)
        {
            return Path.Combine(prevPath,
                "Autosave" + Path.DirectorySeparatorChar +
                DateTime.Now.ToString("yyyy'.'MM'.'dd'-'HH'.'mm'.'ss") + "-" + type + Path.DirectorySeparatorChar); // save category is here
        }
        #endregion


        /// <summary>
        /// Создает данные для новой игры, устанавливает сложность и тип игры ( Возможно устарело, использовать для старта новой игры ) 
        /// </summary>
        public void InitNewPlayerSave(SaveData.GameDifficulty difficulty, SaveData.GameType type, bool withStartParty)
        {
            // Переменные игрока, которые запоминаются и переходят после боя на локацию
            data = new SaveData();
            // 16 slots, 4 packs of 4. Only the first three or four are filled here and the rest
            // stay null.
            data.allUnits = new UIUnit[ALLIES_IN_PACK * ALLIES_PACKS];
            data.startWithSquad = withStartParty;
            // This goes through the property setter, so the difficulty-dependent configs are
            // reloaded right away.
            data.gameDifficulty = difficulty;
            data.gameType = type;
            data.maximumManaIratus = GLOBAL.Instance.maximumItarusMana;
            if (difficulty == SaveData.GameDifficulty.Tutorial)
            {
                data.allUnits[0] = Garvador.UIUnit.CreateUnit("skeleton", false, true);
                data.allUnits[1] = Garvador.UIUnit.CreateUnit("skeleton", false, true);
                data.allUnits[2] = Garvador.UIUnit.CreateUnit("zombie", false, true);
            }
            else
            {
                if (withStartParty)
                {
                    data.allUnits[0] = Garvador.UIUnit.CreateUnit("brideOfIratus", false, true);
                    data.allUnits[1] = Garvador.UIUnit.CreateUnit("skeleton", false, true);
                    data.allUnits[2] = Garvador.UIUnit.CreateUnit("zombie", false, true);
                    data.allUnits[3] = Garvador.UIUnit.CreateUnit("darkKnight", false, true);
                }
            }
            data.allItems = new List<Item>();

            ResetTalants();

            if (difficulty != SaveData.GameDifficulty.Tutorial)
            {
                // With the starting party each of the 8 item kinds is given twice, 16 items in
                // total. Without it each kind is given 4 times, 32 items.
                int copiesPerKind = withStartParty ? 2 : 4;
                // Добавляем в данные всех доступных предметов
                string[] generatedItems = { "weapon", "bones", "armor", "rags", "ash", "blood", "heart", "skull" };
                for (int t = 0; t < generatedItems.Length; t++)
                {
                    for (int l = 0; l < copiesPerKind; l++)
                        data.allItems.Add(ItemGenerator.Generate(generatedItems[t], 1));
                }

                if (type == SaveData.GameType.NoDropMode)
                {
                    // сколько случайных предметов всегда будет
                    for (int extraItems = Configs.Instance().modesConfig.additionalParts * Configs.Instance().levelsConfig.levelData.Length, n = 0; n < extraItems; n++)
                    {
                        data.allItems.Add(ItemGenerator.Generate(ArrayUtils.GetRandom(generatedItems), 1));
                    }
                }
                data.megaResourceIratus = 3;

                if (data.gameType != SaveData.GameType.NoManaMode)
                {
                    data.talantsPoint = 3;
                }
            }
            // Writes the fresh save and reads it back, so talents and configs come from the file
            // just as on a normal load. If the save folder is missing, Save writes nothing and
            // Load keeps the in-memory data.
            Save("NewSave");
            Load();
        }

        const string FILENAME = "PlayerSave.svf";


        #region Talants
        /// <summary> Data dependent</summary>
        public bool TalantOpen(string _sid)
        {
            if (!IsTalantOpen(_sid))
            {
                Talant t;
                if (dictTalants.TryGetValue(_sid, out t))
                {
                    // Opening needs more points than the tier, and it costs tier + 1. For example,
                    // a tier 2 talent needs at least 3 points and spends 3, leaving 0.
                    if (t.config.tier >= data.talantsPoint)
                        return false;
                    t.open = true;
                    data.talantsPoint -= (t.config.tier + 1);
                    ALog.SendTalLog(t.config);

                    GameStatistic.Instance().UpdateGameProgressInfo();
                    GameStatistic.Instance().SendTalantTaked(t.config.statisticId);
                }
                // This also saves and returns true when the sid is unknown to the talent table,
                // even though nothing was opened.
                Save("TalantOpen");
                return true;
            }
            return false;
        }

        /// <summary>
        /// A buff counts only while battlesLast is above zero. Entries with the same sid but
        /// expired do not count.
        /// </summary>
        public bool IsBuffHave(string _sid)
        {
            if (data.iratusBuffs != null)
            {
                foreach (var b in data.iratusBuffs)
                {
                    if (b.sid == _sid)
                    {
                        if (b.battlesLast > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool IsTalantOpen(string _sid)
        {
            Talant t;
            if (dictTalants.TryGetValue(_sid, out t))
            {
                return t.open;
            }
            return false;
        }

        public bool IsTalantCanBeOpen(string _sid)
        {
            Talant t;
            if (dictTalants.TryGetValue(_sid, out t))
            {
                // A talent with no request list can always be opened. An unknown sid never can.
                if (t.config.request == null) return true;
                foreach (var requiredSid in t.config.request)
                {
                    Talant required;
                    if (dictTalants.TryGetValue(requiredSid, out required))
                    {
                        // A required talent that is marked temporalyUnavalaible does not block,
                        // even if it is closed. A requirement sid with no entry is only logged and
                        // is skipped.
                        if (!required.open && !required.config.temporalyUnavalaible) return false;
                    }
                    else Debug.Log("talant request " + requiredSid + " dont found for " + _sid);
                }
                return true;
            }
            return false;
        }

        public int GetTalantOpenTier(string _tree)
        {
            int maxTier = -1;
            foreach (var talant in listTalants)
            {
                if (_tree != talant.config.tree) continue;
                if (!talant.open) continue;
                if (talant.config.tier > maxTier) maxTier = talant.config.tier;
            }
            // The result is clamped to the range 0..4. 0 means nothing is open in the tree, and a
            // highest open tier of 1 gives 2.
            if (maxTier > 3) maxTier = 3;
            return maxTier + 1;
        }

        #endregion

        #region Shop
        /// <summary>
        /// Returns the first equipped artefact whose sid matches, or null if none does.
        /// </summary>
        public IratusItem FindIratusItem(string _sid)
        {
            foreach (IratusItem item in data.equipedItems)
            {
                if (_sid == item.sid) return item;
            }
            return null;
        }
        public void EquipIratusItem(IratusItem item)
        {
            if (item == null || item.type == IratusItem.Type.Null) return;
            // Only one artefact is kept per item type. Equipping a new one removes the one of the
            // same type already held. Items with type Null are ignored.
            IratusItem curItem = data.equipedItems.Find(it => it.type == item.type);
            if (curItem != null) data.equipedItems.Remove(curItem);
            data.equipedItems.Add(item);
        }
        #endregion

    }
}
