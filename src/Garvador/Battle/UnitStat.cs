/*
 * Holds one set of unit combat stats and the arithmetic for stacking modifier sets onto it. Plus
 * adds flat values, multiplies the percent and multiplier fields and ORs the flags. Minus
 * subtracts and divides in the same way, with floors. Normalize clamps values to zero and applies
 * the hard-zero flags. GetRealDamage turns the current values into final damage and dread ranges.
 * The consumable fields hp, sanity, dodge and ward take part in copying and arithmetic only when
 * the caller's flag asks for it.
 */
namespace Garvador.Battle
{
	public class UnitStat
	{
		public int hp;
		public int initiative;
		public int attackMin;
		public int attackMax;
		public int dreadMin;
		public int dreadMax;
		public int sanity;
		public int accuracy;
		public int luck;
		public int armor;
		public int dodge;
		public int ward;

		public int iMaxHp;
		public int iMaxSanity;
		public int actionPoints;
		public int maxActionPoints;

		/// <summary>
		/// damagePersentPlus is added to damagePersent in GetRealDamage. The percent and multiplier
		/// fields below default to 1, so an untouched modifier set leaves them unchanged when
		/// multiplied in.
		/// </summary>
		public float damagePersentPlus;
		public float dreadPercent = 1f;
		public float damagePersent = 1f;
		public float accuracyPersent = 1f;
		public float damageToMeMultiplier = 1f;
		public int chanceAttackFriendly;
		public int escapeChance;

		public float critMultipler = 1f;
		public float critDreadMultipler = 1f;
		public float critPowerAdd;



		public int chanceKillOnDreadDamage;



		public bool roots;
		public bool blockMoveAbilityes;
		public bool critAnyway;
		public bool dodgeDontWork;
		public bool wardDontWork;


		public bool armorHardZero;
		public bool wardHardZero;
		public bool dodgeHardZero;

		public bool ignoreDefStats;
		public bool ignoreDodge;
		public bool ignoreWard;
		public bool ignoreArmor;

		/// <summary>
		/// -1 means no restriction; Plus copies any other value over.
		/// </summary>
		public int onlyAvailableAbility = -1;

		public int attackByLoseStress;

		public int chanceRedirectFromBackUnit = 0;

		public UnitStat()
		{
		}

		/// <summary>
		/// Copies every field shown here except actionPoints. The consumables are copied only when
		/// copyСonsumable is true, which is the default.
		/// </summary>
		public void CopyFrom( UnitStat _s, bool copyСonsumable = true )
		{
			chanceRedirectFromBackUnit = _s.chanceRedirectFromBackUnit;
			attackByLoseStress = _s.attackByLoseStress;
			initiative = _s.initiative;
			attackMin = _s.attackMin;
			attackMax = _s.attackMax;
			dreadMin = _s.dreadMin;
			dreadMax = _s.dreadMax;
			if ( copyСonsumable )
			{
				hp = _s.hp;
				sanity = _s.sanity;
				dodge = _s.dodge;
				ward = _s.ward;
			}
			armor = _s.armor;
			accuracy = _s.accuracy;
			luck = _s.luck;
			damagePersentPlus = _s.damagePersentPlus;
			damagePersent = _s.damagePersent;
			dreadPercent = _s.dreadPercent;
			accuracyPersent = _s.accuracyPersent;
			damageToMeMultiplier = _s.damageToMeMultiplier;
			chanceAttackFriendly = _s.chanceAttackFriendly;
			escapeChance = _s.escapeChance;
			roots = _s.roots;
			blockMoveAbilityes = _s.blockMoveAbilityes;
			critAnyway = _s.critAnyway;
			dodgeDontWork = _s.dodgeDontWork;
			wardDontWork = _s.wardDontWork;

			critMultipler = _s.critMultipler;
			critDreadMultipler = _s.critDreadMultipler;
			chanceKillOnDreadDamage = _s.chanceKillOnDreadDamage;
			critPowerAdd = _s.critPowerAdd;
			iMaxHp = _s.iMaxHp;
			iMaxSanity = _s.iMaxSanity;
			maxActionPoints = _s.maxActionPoints;
			armorHardZero = _s.armorHardZero;
			wardHardZero = _s.wardHardZero;
			dodgeHardZero = _s.dodgeHardZero;

			ignoreDefStats = _s.ignoreDefStats;
			ignoreDodge = _s.ignoreDodge;
			ignoreWard = _s.ignoreWard;
			ignoreArmor = _s.ignoreArmor;
			onlyAvailableAbility = _s.onlyAvailableAbility;
		}
		/// <summary>
		/// Example: damagePersent 1.2 stacked with 1.5 gives 1.8, while attackMin 3 plus 2 gives 5.
		/// Flags are only ever turned on here, never off.
		/// </summary>
		public void Plus( UnitStat _s, bool copyСonsumable = false )
		{
			if ( copyСonsumable )
			{
				hp += _s.hp;
				sanity += _s.sanity;
				dodge += _s.dodge;
				ward += _s.ward;
			}
			armor += _s.armor;

			initiative += _s.initiative;
			attackMin += _s.attackMin;
			attackMax += _s.attackMax;
			dreadMin += _s.dreadMin;
			dreadMax += _s.dreadMax;
			accuracy += _s.accuracy;
			luck += _s.luck;

			accuracyPersent *= _s.accuracyPersent;
			damagePersent *= _s.damagePersent;
			dreadPercent *= _s.dreadPercent;
			damageToMeMultiplier *= _s.damageToMeMultiplier;
			chanceAttackFriendly += _s.chanceAttackFriendly;
			escapeChance += _s.escapeChance;
			damagePersentPlus += _s.damagePersentPlus;
			maxActionPoints += _s.maxActionPoints;
			iMaxHp += _s.iMaxHp;
			iMaxSanity += _s.iMaxSanity;
			critMultipler *= _s.critMultipler;
			critDreadMultipler *= _s.critDreadMultipler;
			critPowerAdd += _s.critPowerAdd;
			chanceKillOnDreadDamage += _s.chanceKillOnDreadDamage;

			if ( _s.roots ) { roots = true; }
			if ( _s.blockMoveAbilityes ) { blockMoveAbilityes = true; }
			if ( _s.critAnyway ) { critAnyway = true; }
			if ( _s.dodgeDontWork ) { dodgeDontWork = true; }
			if ( _s.wardDontWork ) { wardDontWork = true; }
			if ( _s.armorHardZero ) { armorHardZero = true; }
			if ( _s.wardHardZero ) { wardHardZero = true; }
			if ( _s.dodgeHardZero ) { dodgeHardZero = true; }

			if ( _s.ignoreDefStats ) { ignoreDefStats = true; }
			if ( _s.ignoreDodge ) { ignoreDodge = true; }
			if ( _s.ignoreWard ) { ignoreWard = true; }
			if ( _s.ignoreArmor ) { ignoreArmor = true; }

			if ( _s.onlyAvailableAbility != -1 ) { onlyAvailableAbility = _s.onlyAvailableAbility; }

			attackByLoseStress += _s.attackByLoseStress;
			chanceRedirectFromBackUnit += _s.chanceRedirectFromBackUnit;
		}

		/// <summary>
		/// Divides by the modifier's percent fields, so after Plus with damagePersent 1.5, Minus
		/// returns 1.8 to 1.2. hp and sanity are floored at 1, and armor, dodge and ward at 0.
		/// Flags, crit values, max hp, max sanity, max action points and onlyAvailableAbility are
		/// left as they are.
		/// </summary>
		public void Minus( UnitStat _s, bool copyСonsumable = false )
		{
			if ( copyСonsumable )
			{
				hp -= _s.hp;
				if ( hp <= 1 )
				{
					hp = 1;
				}
				sanity -= _s.sanity;
				if ( sanity <= 1 )
				{
					sanity = 1;
				}
				dodge -= _s.dodge;
				if ( dodge < 0 )
				{
					dodge = 0;
				}
				ward -= _s.ward;
				if ( ward < 0 )
				{
					ward = 0;
				}
			}
			armor -= _s.armor;
			if ( armor < 0 )
			{
				armor = 0;
			}

			initiative -= _s.initiative;
			attackMin -= _s.attackMin;
			attackMax -= _s.attackMax;
			dreadMin -= _s.dreadMin;
			dreadMax -= _s.dreadMax;
			accuracy -= _s.accuracy;
			luck -= _s.luck;

			accuracyPersent /= _s.accuracyPersent;
			damagePersent /= _s.damagePersent;
			dreadPercent /= _s.dreadPercent;
			damageToMeMultiplier /= _s.damageToMeMultiplier;
			chanceAttackFriendly -= _s.chanceAttackFriendly;
			escapeChance -= _s.escapeChance;
			damagePersentPlus -= _s.damagePersentPlus;
			chanceKillOnDreadDamage -= _s.chanceKillOnDreadDamage;
			attackByLoseStress -= _s.attackByLoseStress;

			chanceRedirectFromBackUnit -= _s.chanceRedirectFromBackUnit;
		}

		/// <summary>
		/// Clamps negative values to zero; afterwards the hard-zero flags force armor, ward or
		/// dodge to 0 whatever their value.
		/// </summary>
		public void Normalize()
		{
			if ( hp < 0 )
			{
				hp = 0;
			}
			if ( sanity < 0 )
			{
				sanity = 0;
			}
			if ( armor < 0 )
			{
				armor = 0;
			}
			if ( dodge < 0 )
			{
				dodge = 0;
			}
			if ( ward < 0 )
			{
				ward = 0;
			}
			if ( attackMin < 0 )
			{
				attackMin = 0;
			}
			if ( attackMax < 0 )
			{
				attackMax = 0;
			}
			if ( dreadMin < 0 )
			{
				dreadMin = 0;
			}
			if ( dreadMax < 0 )
			{
				dreadMax = 0;
			}
			if ( damagePersentPlus < 0 )
			{
				damagePersentPlus = 0;
			}

			if ( armorHardZero )
			{
				armor = 0;
			}
			if ( wardHardZero )
			{
				ward = 0;
			}
			if ( dodgeHardZero )
			{
				dodge = 0;
			}
		}

		/// <summary>
		/// Example: attackMin 4, attackMax 8, damagePersent 1 and damagePersentPlus 0.5 give a
		/// factor of 1.5. attackByLoseStress 10 with sanity 40 of 100 adds round(0.6×10) = 6, so
		/// damage runs from 15 to 21. Dread is scaled by the same factor and then by dreadPercent:
		/// dreadMin 2 with dreadPercent 1 gives 3.
		/// </summary>
		public void GetRealDamage( out int _damageMin, out int _damageMax, out int _dreadMin, out int _dreadMax )
		{
			float newDamagePersent = damagePersent;
			newDamagePersent += damagePersentPlus;

			int minDmg = attackMin;
			int maxDmg = attackMax;
			int minDr = dreadMin;
			int maxDr = dreadMax;

			if ( attackByLoseStress != 0 )
			{
				// Lower sanity means a bigger bonus: full sanity adds 0, and zero sanity adds the
				// whole attackByLoseStress.
				float percentStress = 1 - ( (float)sanity / (float)iMaxSanity );
				int bonusDamage = UnityEngine.Mathf.RoundToInt( percentStress * attackByLoseStress );
				minDmg += bonusDamage;
				maxDmg += bonusDamage;
			}

			_damageMin = UnityEngine.Mathf.RoundToInt( minDmg * newDamagePersent );
			_damageMax = UnityEngine.Mathf.RoundToInt( maxDmg * newDamagePersent );
			_dreadMin = UnityEngine.Mathf.RoundToInt( minDr * newDamagePersent * dreadPercent );
			_dreadMax = UnityEngine.Mathf.RoundToInt( maxDr * newDamagePersent * dreadPercent );
		}
	}
}
