/*
 * Conscript AI. At game position 5 or lower it always uses ability 0. At higher positions it uses
 * ability 0 on rolls below 70 and ability 1 on the rest.
 */
using UnityEngine;

namespace Garvador.Battle
{
	public class UnitAiConscript : UnitAi
	{
		public override void OnStartAction() 
		{
            int indexAssaultSquad = 0;
            int indexFocusedFirepower = 1;

            int w = Random.Range(0, 100);

            if (unit.GetPlace().gamePos <= 5)
            {
                UseAbility(indexAssaultSquad);
                return;
            }


            if (w < 70)
            {
                UseAbility(indexAssaultSquad);
            }
            else {
                UseAbility(indexFocusedFirepower);
            }
		}
	}
}
