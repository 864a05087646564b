using System;
using System.Collections.Generic;

namespace Garvador
{
    [Serializable]
    /// <summary>
    /// Class for json craft config
    /// </summary>
    public class CraftConfigH
    {
        /// <summary>
        /// Parsed through JsonUtility; the Serializable attribute lets the list of Blueprint be
        /// filled in.
        /// </summary>
        public List<Iratus.GameMenu.Blueprint> craft;
		public static CraftConfigH CreateFromJSON(string jsonStr) 
		{
			return UnityEngine.JsonUtility.FromJson<CraftConfigH>(jsonStr);
		}
    }

    /// <summary>
    /// Class for defines hide parts in UI after craft
    /// </summary>
    [Serializable]
    public class UnitUIRecipe
    {

        /// <summary>
        /// hide parts
        /// </summary>
        public List<string> parts;

        /// <summary>
        /// animal             
        /// </summary>
        public string sid;
    }
    
    [Serializable]
    public class DropChance
    {
      
        public int chanceDrop;
        /// <summary>
        /// One entry per quality tier, read in the same order as the tiers.
        /// </summary>
        public int[] chanceQuality;
        public int chanceDropSpecial;
        public int maxSpecItemRare;
        public int minSpecItemRare;
        public int itemDropChance;
    }
    
    [Serializable]
    public class DropConfig
    {
      
        /// <summary>
        /// One entry per level, indexed by level.
        /// </summary>
        public DropChance[] chanceByLevel;
        public int vampireChance;
        public float banTrash;
        public float banOp;
        public float blueMax;
        public float greenMax;
        public int manaRessurection;
        public float hpRessurection;
        /// <summary>
        /// Увеличение шанса на rare и legentary для элементов после победы над боссом
        /// </summary>
        public int incrementByBoss;
    }
}
