/*
 * Two data holders for battles. BattleSounds loads its sound sets through SoundManager.LoadSet
 * when it is constructed, so each new instance loads them again. Each call passes a resource path
 * under battle/ or voice/, an integer, a group name and a mixer group. BattleStatistic is a set of
 * public result fields with no logic of its own.
 */
using UnityEngine;

namespace Garvador
{
	public class BattleSounds
	{
		public SoundSet fight_buff;
		public SoundSet fight_debuff;
		public SoundSet fight_ignition;
		public SoundSet fight_psych;
		public SoundSet fight_retreat;
		public SoundSet fight_armor;
		public SoundSet fight_ward;
		public SoundSet fight_stressdeath;
		public SoundSet fight_death;
		public SoundSet fight_move_forward;
		public SoundSet fight_move_backward;
		public SoundSet fight_spell_use;
		public SoundSet fight_skill_chose_player;
		public SoundSet fight_new_round;
		public SoundSet fight_new_turn;
		public SoundSet fight_start;
		public SoundSet fight_win;
		public SoundSet fight_loose;
		public SoundSet fight_stress;
		public SoundSet fight_damage;
		public SoundSet voiceCombat_Defeat;
        public SoundSet voiceCombat_Victory;
        public SoundSet voice_CriticalHit;
        public SoundSet voice_KillinganEnemy;
        public SoundSet voice_LosingaMinion;
        /// <summary>
        /// Combat sounds use the OtherSounds mixer group, except the skill choice, which goes to
        /// UISounds, and the voice lines, which go to Voice. Most combat effects share the group
        /// name "buff". New round and new turn each have their own name, start has its own, win and
        /// loose share "win", and stress and damage share "damageSound".
        /// </summary>
        public BattleSounds()
		{
			fight_buff			   = SoundManager.LoadSet("battle/fight_buff", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_debuff		   = SoundManager.LoadSet("battle/fight_debuff", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_ignition		   = SoundManager.LoadSet("battle/fight_ignition", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_psych			   = SoundManager.LoadSet("battle/fight_psych", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_retreat		   = SoundManager.LoadSet("battle/fight_retreat", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_armor			   = SoundManager.LoadSet("battle/fight_armor", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_ward			   = SoundManager.LoadSet("battle/fight_ward", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_stressdeath	   = SoundManager.LoadSet("battle/fight_stressdeath", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_death			   = SoundManager.LoadSet("battle/fight_death", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_move_forward     = SoundManager.LoadSet("battle/fight_move_forward", 0, "buff", Sound.MixerGroup.OtherSounds);
			// The path ends in fight_move_back, which is not the field's name, so search for that
			// path when looking for the asset.
			fight_move_backward    = SoundManager.LoadSet("battle/fight_move_back", 0, "buff", Sound.MixerGroup.OtherSounds);	
			fight_spell_use 	   = SoundManager.LoadSet("battle/fight_spell_use", 0, "buff", Sound.MixerGroup.OtherSounds);
			fight_skill_chose_player = SoundManager.LoadSet("battle/fight_skill_chose_player", 0, "buff", Sound.MixerGroup.UISounds);
			fight_new_round 	   = SoundManager.LoadSet("battle/fight_new_round", 0, "fight_new_round", Sound.MixerGroup.OtherSounds);
			fight_new_turn 		   = SoundManager.LoadSet("battle/fight_new_turn", 0, "fight_new_turn", Sound.MixerGroup.OtherSounds);
			fight_start 		   = SoundManager.LoadSet("battle/fight_start", 0, "start", Sound.MixerGroup.OtherSounds);
			fight_win 			   = SoundManager.LoadSet("battle/fight_win", 0, "win", Sound.MixerGroup.OtherSounds);
			fight_loose			   = SoundManager.LoadSet("battle/fight_loose", 0, "win", Sound.MixerGroup.OtherSounds);
			fight_stress		   = SoundManager.LoadSet("battle/fight_stress", 0, "damageSound", Sound.MixerGroup.OtherSounds);
			fight_damage		   = SoundManager.LoadSet("battle/fight_damage", 0, "damageSound", Sound.MixerGroup.OtherSounds);
			// The voice sets read from the "voice/iratus combat" folder. Their integer argument
			// differs per set, from 0 to 3, unlike the combat sounds, which all pass 0.
			voiceCombat_Victory = SoundManager.LoadSet("voice/iratus combat/combat Victory", 0, "voice", Sound.MixerGroup.Voice);
			voice_CriticalHit = SoundManager.LoadSet("voice/iratus combat/critical Hit", 1, "voice", Sound.MixerGroup.Voice);
			voice_KillinganEnemy = SoundManager.LoadSet("voice/iratus combat/killing an Enemy", 3, "voice", Sound.MixerGroup.Voice);
			voice_LosingaMinion = SoundManager.LoadSet("voice/iratus combat/losing a Minion", 2, "voice", Sound.MixerGroup.Voice);
		}
	}

	/// <summary>
	/// Holds one battle's outcome, elapsed time, round count, minion deaths, escaped enemies and
	/// three groups of drop counters numbered 0 to 3. Nothing here sets, checks or totals these
	/// fields.
	/// </summary>
	public class BattleStatistic
	{
		public bool		win;
		public float	gameTime;
		public int		round;
		public int		minionDie;
		public int		escapedEnemies;
		public int		dropPart0;
		public int		dropPart1;
		public int		dropPart2;
		public int		dropPart3;
		public int		dropArtefact0;
		public int		dropArtefact1;
		public int		dropArtefact2;
		public int		dropArtefact3;
		public int		dropIratusItem0;
		public int		dropIratusItem1;
		public int		dropIratusItem2;
		public int		dropIratusItem3;
	}
}
