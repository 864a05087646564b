/*
 * Serializable description of one battle: enemy sids, difficulty, level, arena, icon and battle
 * type. Clone copies most fields and gives the copy its own enemies array.
 */
using System;

namespace Garvador
{
    [Serializable]
    public class BattleConfig
    {
        public string sid;

        public string[] enemies;

        public int difficulty;

        public int level = -1;

        public string arena;
		
		public string iconSid;

        public BattleType icon;

        public BattleType type;

        /// <summary>
        /// Array.Clone gives the copy a separate enemies array, so editing one list does not change
        /// the other. A null enemies array throws here.
        /// </summary>
        internal BattleConfig Clone()
        {
            return new BattleConfig()
            {
                sid = this.sid,
                enemies = this.enemies.Clone() as string[],
                difficulty = this.difficulty,
                level = this.level,
                icon = icon,
                type = type
            };
        }

        public enum BattleType
        {
            Normal,
            Elite,
            Boss,
            Event
        }
    }
}
