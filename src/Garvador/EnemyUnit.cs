/*
 * Snapshot of a unit's health, sanity and defensive stats, keyed by sid. alreadyUsed is true only
 * for snapshots taken from a live battle unit, not for ones built from a sid alone.
 */
using System;
using System.Collections.Generic;
using Garvador.Battle;

namespace Garvador
{
	[Serializable]
	public class EnemyUnit
	{
		public string sid;
		public int ward;
		public int dodge;
		public int armor;
		public int hp;
		public int sanity;
		internal int accuracy;
		internal int luck;
		public List<BuffSave> buffs = new List<BuffSave>();

		public bool alreadyUsed;

		public EnemyUnit(string sid)
		{
			alreadyUsed = false;
			this.sid = sid;
		}

		/// <summary>
		/// Copies current stat values rather than base ones, so changes made during battle carry
		/// over.
		/// </summary>
		public EnemyUnit(Unit unit)
		{
			hp = unit.GetHp();
			sanity = unit.GetSanity();
			ward = unit.currentStat.ward;
			dodge = unit.currentStat.dodge;
			armor = unit.currentStat.armor;
			this.accuracy = unit.currentStat.accuracy;
			luck = unit.currentStat.luck;
			sid = unit.GetConfigSystem().sid;
			alreadyUsed = true;
		}
	}
}
