/*
 * Loads a unit's sound sets once, at construction, and plays them at the unit's drawer transform.
 * The ability and prep-attack arrays run parallel to the config's abilities and have null slots
 * where no sound is named. Each Play method silently skips null slots and indexes past the end.
 */
using Garvador.System;
using UnityEngine;

namespace Garvador.Battle
{
	public class UnitSound
	{
		enum EStatus
		{
			ProcessLoad,
			Loaded,
		}

		EStatus status;

		Unit unit;
		SoundSet[] abilities;
		SoundSet[] prepAttack;
		SoundSet damage;
		public SoundSet critSet;

		public UnitSound( Unit _unit )
		{
			unit = _unit;

			UnitCSystem config = unit.GetConfigSystem();
			abilities = new SoundSet[config.abilities.Length];
			prepAttack = new SoundSet[config.abilities.Length];

			// When soundSid is set, it replaces the unit sid as the folder name for damage and
			// ability sounds; crit voices use their own folder.
			string pathBase = config.sid;

			if ( config.soundSid != string.Empty )
			{
				pathBase = config.soundSid;
			}

			if ( string.Empty != config.soundDamage )
			{
				damage = SoundManager.LoadSet( "units/" + pathBase + "/" + config.soundDamage, 0, "soundDamage", Sound.MixerGroup.GetDamage );
			}

			if ( string.Empty != config.soundSetCrit )
			{
				critSet = SoundManager.LoadSet( "VOICE/IRATUS COMBAT/Minion Specific Critical Hit/" + config.soundSetCrit + string.Empty, 2, "voice", Sound.MixerGroup.Voice );
			}

			for ( int i = 0; i < abilities.Length; i++ )
			{
				string s = config.abilities[i].sound;
				if ( string.Empty != s )
				{
					abilities[i] = SoundManager.LoadSet( "UNITS/" + pathBase + "/" + config.abilities[i].sound, 0, "sound", Sound.MixerGroup.OtherSounds );
				}
				s = config.abilities[i].soundPrepAttack;
				if ( string.Empty != s )
				{
					prepAttack[i] = SoundManager.LoadSet( "UNITS/" + pathBase + "/" + config.abilities[i].soundPrepAttack, 0, "soundPrepAttack", Sound.MixerGroup.OtherSounds );
				}
			}
		}

		/// <summary>
		/// Only the upper bound is checked, so _i must not be negative; the same holds for
		/// PlayPrepAttack.
		/// </summary>
		public void PlayAbility( int _i )
		{
			if ( _i >= abilities.Length )
			{
				return;
			}

			if ( abilities[_i] == null )
			{
				return;
			}
			SoundManager.PlaySet( unit.drawer.uTransform, abilities[_i] );
		}

		public void PlayPrepAttack( int _i )
		{
			if ( _i >= prepAttack.Length )
			{
				return;
			}

			if ( prepAttack[_i] == null )
			{
				return;
			}
			SoundManager.PlaySet( unit.drawer.uTransform, prepAttack[_i] );
		}

		public void PlayDamage()
		{
			if ( damage != null )
			{
				SoundManager.PlaySet( unit.drawer.uTransform, damage );
			}
		}
	}
}
