/*
 * Declares the plain data shapes that UnityEngine.JsonUtility fills from the DB files, with field
 * names matching the JSON keys. GameConfig lists the files to load. JsonData is the shape shared
 * by every data file; Configs reads the arrays it finds non-null, taking battleConfigs and
 * dropConfig only from difficulty files. LevelsConfig, ModesConfig and TalantsIncrements are each
 * read whole from their own file, and the remaining classes are the entries the arrays hold.
 * MapEventConfig alone adds behaviour: a constructor that creates its lists and a Clone that
 * copies them.
 */
using System;

namespace Garvador
{
    /// <summary>
    /// classes for config loading
    /// </summary>

    public class GameConfig
    {
        /// <summary>
        /// Names are relative to DB/ and without .json; the Configs constructor adds the folder and
        /// LoadFromFile the extension.
        /// </summary>
        public string[] configFiles;
        /// <summary>
        /// Names relative to each difficulty's folder, read by LoadDifDependedConfigs for battles
        /// and the drop table.
        /// </summary>
        public string[] difDependsConfigFiles;
    }

    [Serializable]
    public class JsonData
    {
        /// <summary>
        /// Configs checks every array for null before reading it, so a file may omit any section.
        /// </summary>
        public UnitCBalance[] unitsBalance;
        public UnitCSystem[] unitsSystem;
        public BuffConfig[] buffs;
        public MagicConfig[] magics;
		public ObjectInPlaceConfig[] objectInPlace;
        public MapElementConfig[] mapElements;
        public MapEventConfig[] mapEvents;
        /// <summary>
        /// Read only by LoadDifDependedConfigs from difficulty files; LoadFromFile ignores this and
        /// dropConfig.
        /// </summary>
        public BattleConfig[] battleConfigs;
        public TalantConfig[] talants;
        public ArtefactsUpgradesConfig[] artefacts;
        /// <summary>
        /// Stored by Configs under their type field, not a sid.
        /// </summary>
        public PhraseTypeConfig[] phraseTypes;

        public PerkConvetionCfg[] perksConvention;
        public PerkActionCfg[] perksAction;

        public TutorialMsgConfig[] tutorialMsg;
        public DropConfig dropConfig;

    }

    [Serializable]
    public class LevelsConfig
    {
        [Serializable]
        public class LevelData
        {
            public string levelSkin;
            public string[] arena;
        }

        public LevelData[] levelData;

        public int battles;
        public int events;
        public int delta;
        public string firstTutorialBattleSid;
    }

    [Serializable]
    public class MagicConfig
    {
        /// <summary>
        /// The key Configs.Magic looks up; a later entry with the same sid replaces the earlier
        /// one.
        /// </summary>
        public string sid;
        public string name;
        public string desc;
        public string icon;
        public int cost;
        public string targetType = string.Empty;
        public string target;
        public float healPercent;
        public int dread;
        public string buff = string.Empty;
		public string buffBrideOfIratus = string.Empty;
        public int damage;
        public string[] mechanics = new string[0];
        public bool instance;
        public string soundSet = string.Empty;
    }


	[Serializable]
	public class ObjectInPlaceConfig
	{
		public string sid;
		public string mesh;
		/// <summary>
		/// "none, tower, trap"
		/// </summary>
		public string objectClass = string.Empty;
		public int roundsLeft = -1;
        public bool spineAnim;
        public int ownerTurn;
        public bool releaseIfCasterDie = true;
        public string[] overrideObjectClass;
        public bool dontApplyFirstUnit;
        public bool releaseInPrepOut;
        public float dreadOnNewUnit;
        public float dreadOnTurn;
        public float magicDamageBySelfAttack;
        public float magicDamageByHpPercent;
        public float physicDamage;
	}


    [Serializable]
    public class MapElementConfig
    {
        public string sid = string.Empty;
        public int sizeX = 1;
        public int sizeY = 1;
        public int[] nodes;
        public string[] arenas;
    }


    [Serializable]
    public class MapEventOption
    {
        public string text = string.Empty;
        public string rewardText = string.Empty;
        public string action = string.Empty;
        public string actionParam = string.Empty;
        public bool needCloseAfter;
        /// <summary>
        /// конкурс взял: "" раскрывать ивент - не нужно, перепрыгивать - не нужно
        /// </summary>
        public string condition = string.Empty;
        /// <summary>
        /// param - если в action для параметров нужно указать какое то одно действие/ точка NodeId/ количество hp/ mp
        /// </summary>
        public string conditionParam = string.Empty;
    }


    [Serializable]
    public class MapEventConfig
    {

	    /// <summary>
	    /// Copies the four lists into new lists, so adding or removing entries in the clone leaves
	    /// the original alone, but the MapEventOption objects are shared, so editing an option
	    /// changes both; every list must be non-null, since the List copy constructor throws
	    /// ArgumentNullException on null.
	    /// </summary>
	    public MapEventConfig Clone()
	    {
		    return new MapEventConfig
		    {
			    sid = sid,
			    text = text,
			    action = new global::System.Collections.Generic.List<string>(action),
			    actionParam = new global::System.Collections.Generic.List<string>(actionParam),
			    subEvents = new global::System.Collections.Generic.List<string>(subEvents),
			    options = new global::System.Collections.Generic.List<MapEventOption>(options),
			    status = status,
			    level = level
		    };
	    }

	    /// <summary>
	    /// Creating the lists here means an instance built in code starts with empty, non-null
	    /// lists, which Clone needs.
	    /// </summary>
	    public MapEventConfig()
        {
			action = new global::System.Collections.Generic.List<string>();
			actionParam = new global::System.Collections.Generic.List<string>();
			subEvents = new global::System.Collections.Generic.List<string>();
			options = new global::System.Collections.Generic.List<MapEventOption>();
        }
        
        public string sid = string.Empty;
        
        public string text = string.Empty;

		/// <summary>
		/// Defaults to NotMain, the enum's first value.
		/// </summary>
		public MapEventStatus status;
			
		public enum MapEventStatus
		{
			NotMain,
			Good,
			Bad,
			Random,
			Archived
		}

		public int level = -1;

        public global::System.Collections.Generic.List<string> action;
        public global::System.Collections.Generic.List<string> actionParam;
	    
	    public global::System.Collections.Generic.List<string> subEvents;
        public global::System.Collections.Generic.List<MapEventOption> options;

    }


	[Serializable]
	public class ModesConfig
	{
		public int manaPerTalant;
		public int manaPerAction;
        public int additionalParts;
	}
	

    [Serializable]
    public class PhraseTypeConfig
    {
        public string type;
        public int priority;
    }


    [Serializable]
    public class TalantConfig
    {

        /// <summary>
        /// Key for Configs.Talant; tree is matched exactly by Configs.TalantsByTree.
        /// </summary>
        public string sid;
        /// <summary>
        /// magic,fight, defend, buff
        /// </summary>
        public string tree;
        public string name;
        public string desc = "WRITE A DESCRIPTION IN JSON PLZ";
        public string icon = "distillation";
        public float pos;
        public int tier;
        public string[] request;
        public bool temporalyUnavalaible;
        public int statisticId;
    }


    /// <summary>
    /// Read whole from DB/talantsBuffs.json into Configs.talIncrementsConfig.
    /// </summary>
    public class TalantsIncrements
	{
		public int talantResurrectionChance;
		public int dropChanceInc;
		public float magicFindInc;
    }
    

    [Serializable]
    public class TuturialSubMsg
    {
        public string sprite;
        public string text;
    }


    [Serializable]
    public class TutorialMsgConfig
    {
        /// <summary>
        /// Key for Configs.TutorialMsg; entries also stay in listTutorialMsg in load order, repeats
        /// included.
        /// </summary>
        public string sid;
        public string caption;
        public TuturialSubMsg[] subMsg;
    }
}
