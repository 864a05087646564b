/*
 * Conjuress AI. Each action first rolls for failure; a failed roll prints a localized message and
 * passes the turn. With one living ally it uses ability 2, and with two it does so on rolls above
 * 50. Otherwise, at position 4 it uses ability 0. At any other position it uses ability 1 up to
 * three actions in a row, then switches to ability 0 once.
 */
using UnityEngine;
using Garvador.System;

namespace Garvador.Battle
{
    public class UnitAiConjuress : UnitAi
    {
        /// <summary>
        /// Count of consecutive uses of ability 1. It is reset whenever ability 0 is chosen in the
        /// position branch.
        /// </summary>
        int numBoldCast = 0;

        public override void OnStartAction()
        {

            int indexSlipperyOil = 0;
            int indexAcidBolt = 1;
            int indexTeleport = 2;

            const int failCastChance = 20;
            int iRandom = UnityEngine.Random.Range(0, 100);
            // Rolls 0 to 20 fail, which is 21 of the 100 possible values.
            bool isFailCast = (iRandom <= failCastChance);
            if (isFailCast)
            {
                Debug.Log("UnitAiConjuress fail cast");
                this.unit.PrintText(LocKit.Get("global_ability_failed_cast").text, UnitInfoText.EType.Damage);
                TorroRen.me.NextUnitTurn();
                return;
            }

            int iCountAllyHeroes = this.NumLifeAlly();
            if (1 == iCountAllyHeroes)
            {
                Debug.Log("UnitAiConjuress  UseAbility indexTeleport");
                UseAbility(indexTeleport);
            }
            else if (2 == iCountAllyHeroes && UnityEngine.Random.Range(0,100)>50) {
                Debug.Log("UnitAiConjuress  UseAbility indexTeleport");
                UseAbility(indexTeleport);
            }
            else
            {

            if (unit.GetPlace().gamePos == 4)
            {
                Debug.Log("UnitAiConjuress  UseAbility indexSlipperyOil");
                UseAbility(indexSlipperyOil);
                numBoldCast = 0;
            }
            else
            {
                // The sequence away from position 4 runs 1, 1, 1, 0, 1, 1, 1, 0 and so on.
                if (numBoldCast < 3)
                {
                    Debug.Log("UnitAiConjuress  UseAbility indexAcidBolt");
                    UseAbility(indexAcidBolt);
                    numBoldCast++;
                }
                else
                {
                    numBoldCast = 0;
                    Debug.Log("UnitAiConjuress  UseAbility indexSlipperyOil");
                    UseAbility(indexSlipperyOil);
                }
            }
            }
        }
    }
}
