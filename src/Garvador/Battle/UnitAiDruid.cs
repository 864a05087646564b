/*
 * Druid AI. With fewer than four living allies it uses ability 1. With a full side it checks ally
 * HP and the haveMetall flag of units at indexesPosMonsters, in this order of priority. If any
 * ally is at or below 30 percent HP, it uses ability 0 on the ally with the lowest HP. Next comes
 * ability 2 on a random flagged unit, then ability 0 if any ally is below full HP, and ability 3
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garvador.Battle
{
	public class UnitAiDruid : UnitAi
	{
		public override void OnStartAction() 
		{
			int indexTrippleSpikes = 0;
			int indexClawSwipe = 1;
			int indexPyrotechnic = 3;
			int indexElfHook = 2;

			Unit[] arrayHeroes = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);

			int iHeroesNum = arrayHeroes.Length;

			if (iHeroesNum < 4)
			{
				UseAbility(indexClawSwipe);
				return;
			}
			
			Unit needHeal = null;
			bool haveManyDamagedAllies = false;
			bool haveDamagedAllies = false;
			
			foreach (Unit h in arrayHeroes)
			{
				float fHpPercent = ((float)h.currentStat.hp / (float)h.currentStat.iMaxHp);
				// needHeal ends as the ally with the lowest absolute HP, not the lowest
				// percentage, and the first found wins ties.
				if (needHeal == null || needHeal.currentStat.hp > h.currentStat.hp)
				{
					needHeal = h;
				}
				if (fHpPercent < 1.0f)
				{
					haveDamagedAllies = true;
				}
				
				// For example, 30 of 100 HP is exactly 0.3 and counts.
				if (fHpPercent <= 0.3f)
				{
					haveManyDamagedAllies = true;
				}
				
			}
				
			Unit[] arrayMonsters = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);
			List<Unit> listMonsterWithMetall = new List<Unit>();
			
			foreach (Unit m in arrayMonsters)
			{
				if (m.GetConfigBalance().haveMetall == true)
					listMonsterWithMetall.Add(m);
			}
			
			Debug.Log("listMonsterWithMetall.Count = " + listMonsterWithMetall.Count);
			
			
			
			
			if (haveManyDamagedAllies)
			{
                UseAbility(indexTrippleSpikes, needHeal);
			}
			else if (listMonsterWithMetall.Count > 0)
			{
				UseAbility(indexElfHook, listMonsterWithMetall[UnityEngine.Random.Range(0, listMonsterWithMetall.Count)]);
			}
			else if (haveDamagedAllies)
			{
                UseAbility(indexTrippleSpikes, needHeal);
			}
			else
			{
				UseAbility(indexPyrotechnic);
			}
		}
	}
}
