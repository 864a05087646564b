/*
 * Picks the spellthief's action. The constructor sets throwNow on a 49 in 100 roll. The unit uses
 * slot 0 when mana is at or below zero, when its game position is 5 or lower, or when throwNow is
 * set, and that action clears throwNow. Otherwise it sets throwNow, so a slot 1 or slot 2 action
 * is always followed by a slot 0 action. Every fourth such action becomes slot 2 when NumLifeAlly
 * returns more than 1.
 */
using System;
using UnityEngine;

namespace Garvador.Battle
{
    public class UnitAiSpellthief : UnitAi
    {
        public bool throwNow;
        public int theftNum;
        public UnitAiSpellthief() : base()
        {
            int percent = UnityEngine.Random.Range(0, 100);
            if (percent > 50)
            {
                throwNow = true;
            }
        }


        public override void OnStartAction()
        {
            int abSpellThefBash = 0;
            int abSpellThefCard = 1;
            int abSpellThefBerserk = 2;
            if ((TorroRen.me.mana <= 0 || unit.GetPlace().gamePos <= 5) || throwNow)
            {
                UseAbility(abSpellThefBash);
                throwNow = false;
            }
            else
            {
                throwNow = true;

                // theftNum counts only the non-slot-0 actions. It resets to 0 on the fourth,
                // whichever ability that action ends up using.
                ++this.theftNum;
                if (this.theftNum >= 4)
                {
                    this.theftNum = 0;
                    if (this.NumLifeAlly() > 1)
                    {
                        UseAbility(abSpellThefBerserk);
                    }
                    else
                    {
                        UseAbility(abSpellThefCard);
                    }
                }
                else
                {
                    UseAbility(abSpellThefCard);
                }
            }
        }

    }

}
