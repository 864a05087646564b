/*
 * Key Master AI, choosing by the number of living allies. With 4 it chooses between abilities 2
 * and 0. With 3 it summons on rolls below 25, uses ability 2 on rolls 25 to 49, and uses ability 0
 * otherwise. With fewer allies it summons on rolls below 50 and uses ability 0 otherwise.
 */
using UnityEngine;

namespace Garvador.Battle
{
	public class UnitAiKeyMaster : UnitAi
	{
		int lastSummonRound = -1;

		/// <summary>
		/// Summons at most once per round, keyed by GetCurrentRound, and only activates ability 1
		/// without starting an attack. A repeat in the same round returns without using any
		/// ability.
		/// </summary>
		void Summon()
		{
			int iSummon = 1;
			if (TorroRen.me.GetCurrentRound() == lastSummonRound)
			{
				return;
			}
			lastSummonRound = TorroRen.me.GetCurrentRound();
			this.UseAbility(iSummon, startAttack: false);
		}

		public override void OnStartAction() 
		{
			int iMasterKey = 0;
			int iSummon = 1;
			int iShackleChains = 2;

			int iHeroesNum = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies).Length;

			int randomPercentPart = UnityEngine.Random.Range(0, 100);
			if (iHeroesNum == 4)
			{
				if (randomPercentPart > 50)
					UseAbility(iShackleChains);
				else
					UseAbility(iMasterKey);
			}
			else
			if (iHeroesNum == 3)
			{
				if (randomPercentPart < 25)
					Summon();
				else
				if (randomPercentPart < 50)
					UseAbility(iShackleChains);
				else
					UseAbility(iMasterKey);
			}
			else
			{
				if (randomPercentPart < 50)
					Summon();
				else
					UseAbility(iMasterKey);
			}

		}
	}
}
