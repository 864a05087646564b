/*
 * Turns a global buff sid into a sprite from the ui/buffs/global folder. Several sids share one
 * icon, and some file names differ from the sid: for example, magicCostMore loads
 * global_plusManacost.
 */
using Garvador.System;
using UnityEngine;

namespace Iratus.GameMenu
{
    public static class GlobalBuffIcons
    {
        public static Sprite GetIcon(string sid)
        {
            string resourcePath = "ui/buffs/global/";

            // An sid that is not listed leaves the path as the bare folder, and that path is still
            // passed to Res.GetSprite.
            switch (sid)
            {
                case "global_minusAttack": resourcePath += "global_minusAttack"; break;
                case "magicCostMore": resourcePath += "global_plusManacost"; break;
                case "global_plusAttack": resourcePath += "global_plusAttack"; break;
                case "global_minusHP": resourcePath += "global_minusHP"; break;
                case "magicCostMegaMore": resourcePath += "global_noCast"; break;
                case "global_minusArmor": resourcePath += "global_minusArmor"; break;
                case "global_plusDreadAttack": resourcePath += "global_dreadAttack"; break;
                case "bonesMinBlue": resourcePath += "global_blueBones"; break;
                case "manaAfterBattleMore": resourcePath += "global_plusMana"; break;
                // The numbered variants reuse the icon file of their unnumbered sid.
                case "global_minusHP1": resourcePath += "global_minusHP"; break;
                case "global_minusHP2": resourcePath += "global_minusHP"; break;
                case "global_plusAttack2": resourcePath += "global_plusAttack"; break;
                case "global_plusInit": resourcePath += "global_plusInit"; break;
                case "global_minusInit": resourcePath += "global_minusInit"; break;
                case "global_plusAttack1": resourcePath += "global_plusAttack"; break;
                case "global_plusNonPercentageAttack": resourcePath += "global_plusAttack"; break;

            }


            return Res.Instance().GetSprite(resourcePath);
        }
    }
}
