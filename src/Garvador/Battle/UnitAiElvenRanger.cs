/*
 * Elven Ranger AI that alternates. When a living unit with sid banshee, shade or lostSoul exists
 * and the flag is set, it uses ability 2 on a random one of them and clears the flag. Otherwise it
 * sets the flag and uses ability 0 at positions 4 or 5 and ability 1 elsewhere.
 */
using System.Collections.Generic;

namespace Garvador.Battle
{
	public class UnitAiElvenRanger : UnitAi
	{
		/// <summary>
		/// Starts false, so the first action never uses ability 2.
		/// </summary>
		bool nextFavoredFoeAttack;
		public override void OnStartAction()
		{
			int indexNaturesGrace = 0;
			int indexAimedShot = 1;
			int indexfavoredFoe = 2;

			List<Unit> favoredTarget = new List<Unit>();

			Unit[] arrayMonsters = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosMonsters);

			foreach (Unit m in arrayMonsters)
			{
				string sid = m.GetConfigBalance().sid;
				if(null != sid)
				{
				if ("banshee" == sid || "shade" == sid || "lostSoul" == sid)
					favoredTarget.Add(m);
				}
			}
			if (favoredTarget.Count > 0 && nextFavoredFoeAttack)
			{
				int iTargetNum = UnityEngine.Random.Range(0, favoredTarget.Count);
					UseAbility(indexfavoredFoe, favoredTarget[iTargetNum]);
					nextFavoredFoeAttack = false;
					return;
			}
			nextFavoredFoeAttack = true;
			
			int iPos = unit.GetPlace().gamePos;
			if (iPos == 4)
			{
					UseAbility(indexNaturesGrace);
			}
			else
			if (iPos == 5)
			{
					UseAbility(indexNaturesGrace);
			}
			else
			{
					UseAbility(indexAimedShot);
			}
			
		}
	}
}
