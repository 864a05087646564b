/*
 * Base menu panel that fills a unit's name, attack and dread ranges, six stats and ability icons
 * straight from a balance config. ReadyUnitStatWindow extends its fields and overrides SetUnit.
 */
using Garvador;
using Garvador.System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
    /// <summary>
    /// Stat unit representation in the game menu
    /// </summary>
    public class StatWindow : MonoBehaviour
    {
        /// <summary>
        /// Name
        /// </summary>
        public InputField unitName;

        [Header("Stats")]
        public Text phyAttack;
        /// <summary>
        /// Shows the dread range, from dreadMin to dreadMax.
        /// </summary>
        public Text strAttack;
        public Text accuracy;
        public Text luck;
        public Text armor;
        public Text dodge;
        public Text ward;
        public Text initiative;

        [Header("Skills")]
        /// <summary>
        /// Skill images
        /// </summary>
        public Image[] skills;
        /// <summary>
        /// Indexed in parallel with skills, so it needs at least as many entries as the slots that
        /// get filled.
        /// </summary>
        public CARoomUiAbilityHint[] abilityHints;

        #region Unit setting

        public virtual void SetUnit(UnitCBalance balanceConfig, List<Sprite> abilityIcons, UnitAppearScript unitAppear)
        {
            // An empty sid leaves every label and the model untouched.
            if (string.IsNullOrEmpty(balanceConfig.sid)) return;

            // unitAppear must not be null here.
            unitAppear.CreateUnit(Garvador.Configs.UnitSystem(balanceConfig.sid));
            unitName.text = LocKit.Get(balanceConfig.sid).text;
            phyAttack.text = string.Format("{0} - {1}", balanceConfig.attackMin, balanceConfig.attackMax);
            strAttack.text = string.Format("{0} - {1}", balanceConfig.dreadMin, balanceConfig.dreadMax);

            accuracy.text = balanceConfig.accuracy + "";
            luck.text = balanceConfig.luck + "";
            armor.text = balanceConfig.armor + "";
            dodge.text = balanceConfig.dodge + "";
            ward.text = balanceConfig.ward + "";
            initiative.text = balanceConfig.initiative + "";

            // The loop is bounded by both the icon list and the skill slots, so extra icons or
            // extra slots are ignored.
            for (int i = 0; i < abilityIcons.Count && i < skills.Length; i++)
            {
                abilityHints[i].unitSid = balanceConfig.sid;
                // The balance config itself is passed as the hint's stat.
                abilityHints[i].stat = balanceConfig;
                skills[i].sprite = abilityIcons[i];
            }
        }
        #endregion
    }
}
