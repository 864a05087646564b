/*
 * The counter starts at 5 and drops on every action. Ability 0 is used until the counter reaches
 * zero on the fifth action, or whenever the unit stands at game position 4; in either case ability
 * 1 is used instead.
 */
using UnityEngine;

namespace Garvador.Battle
{
	public class UnitAiEliteDemolitionExpert : UnitAi
	{
		int turnToBoom = 5;
		public override void OnStartAction() 
		{
			int indexDemoExplosion = 0;
			int indexBasketLunch = 1;
			turnToBoom--;
			if (unit.GetPlace().gamePos == 4 || turnToBoom <= 0)
				UseAbility(indexBasketLunch);
			else
				UseAbility(indexDemoExplosion);
		}
	}
}
