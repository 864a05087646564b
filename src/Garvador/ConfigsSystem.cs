using System;

namespace Garvador
{
    [Serializable]
    public class UnitCSystemAbility
    {

        public string animation;

        /// <summary>
        /// Из иммунного состояния выйти в этот абилити не получится!!! при юзе вырывает из иммунного
        /// </summary>
        public string prepareAttackAnimation;

        public string icon;

		/// <summary>
		/// range
		/// </summary>
		public string showType = "melee";

		public string animTarget = "none";

        public float addZoom;

        /// <summary>
        /// Только для боссов :D
        /// </summary>
        public string prepGlobalFx = string.Empty;

        /// <summary>
        /// bub... bubling - phrase
        /// </summary>
        public bool hiden;

        public string sound = string.Empty;
        public string soundPrepAttack = string.Empty;

        /// <summary>
        /// blood, debuff, baleJinn
        /// </summary>
        public string targetFx = "blood";

        /// <summary>
        /// If damage will be separated, set to true
        /// </summary>
        public bool oneTargetHit;

        /// <summary>
        /// To use common "Icon" animation set to None else set to 'damage'
        /// </summary>
        public string targetDamageColor = string.Empty;

        public bool cameraShake = true;

        public string name = string.Empty;
        public string desc = string.Empty;
        public string phraseSid = string.Empty;

        /// <summary>
        /// Hack FXs: reaver - sword, alchemist - spell, predator - teeth, misticalBoom
        /// </summary>
        public string[] fxOnBloodTarget;
        public string[] fxOnTarget;

        public bool hardAnimDamage;
    }


    [Serializable]
    public class UnitCPhrase
    {
        public string type;
        public string text;
        public string sid = string.Empty;
    }


    [Serializable]
    public class UnitCSystem
    {

        public string sid;
        public string mesh;
        public int statisticId;
		/// <summary>
		/// Error if there is no value
		/// </summary>
        public string avatar;
        public string mapAvatar = string.Empty;
        public string ai = string.Empty;
        /// <summary>
        /// Camera defaults used when the JSON leaves these values out.
        /// </summary>
        public float zoom = 14f;
        public float selfZoom = 15f;
        public bool flipMesh;
        public string quality = string.Empty;
        public float scale = 1.3f;
        public bool enemy;
        public bool female;
        public string soundSid = string.Empty;
        public string soundDamage = string.Empty;
        public string soundSetCrit = string.Empty;

        /// <summary>
        /// Only: physic, block
        /// </summary>
        public string[] features;

        /// <summary>
        /// Indexed by ability number, matching the UnitAbilityConfig number.
        /// </summary>
        public UnitCSystemAbility[] abilities;

        /// <summary>
        /// type: take_damage, hitted, encounter, cast_self_buff, help, attack, miss_target, cast_magic, take_cold_damage
        /// </summary>
        public UnitCPhrase[] phrases;
    }

}
