/*
 * Runs a single battle perk: a condition config (the convention) plus one or more action configs,
 * all looked up by sid in Init. Subscribe hooks OnEvent to the battle or owner events named in the
 * convention's triggers. Each event then passes through a one-shot gate, a skip counter and the
 * unit-count, position and HP conditions before ApplyToUnit runs the actions on the owner. Init
 * must run before Subscribe or OnEvent, since both read the resolved configs and the owner. useNum
 * counts successful triggers and caps each action through its maxUse.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Garvador.System;

namespace Garvador.Battle
{
	[global::System.Serializable]
	public class UnitPerk
	{
		/// <summary>
		/// Sid of the convention config, resolved into convetionCfg by Init; this and actions are
		/// public so Unity serializes them.
		/// </summary>
		public string convetion;
		public string[] actions;
		Unit owner;
		PerkConvetionCfg convetionCfg;
		PerkActionCfg[] actionsCfg;

		int callSkipLeft;
		bool bOneActionComplite;
		bool bInit;
		int useNum;

		bool bSubscribed;

		public UnitPerk()
		{
		}

		/// <summary>
		/// Resets the use count and resolves the sids to configs. callSkipLeft starts at skipCall,
		/// so the first skipCall events are ignored.
		/// </summary>
		public void Init( Unit _owner )
		{
			useNum = 0;
			bInit = true;
			owner = _owner;
			convetionCfg = Configs.PerkConvetion( convetion );
			actionsCfg = new PerkActionCfg[actions.Length];
			callSkipLeft = convetionCfg.skipCall;
			for ( int i = 0; i < actionsCfg.Length; i++ )
			{
				actionsCfg[i] = Configs.PerkAction( actions[i] );
			}
		}

		string sDesc = string.Empty;
		/// <summary>
		/// Builds the text once from the convention description, a line break and every action
		/// description, then returns the cached string. If Init has not run, it runs with a null
		/// owner just to resolve the configs.
		/// </summary>
		public string GenDescriotion()
		{
			if ( !bInit )
			{
				Init( null );
			}
			if ( string.Empty == sDesc )
			{
				sDesc += LocKit.Get( convetionCfg.desc ).text;
				sDesc += "\n";
				foreach ( PerkActionCfg action in actionsCfg )
				{
					sDesc += LocKit.Get( action.desc ).text;
				}
			}
			return sDesc;
		}

		/// <summary>
		/// Entry point for every subscribed event. The raising unit is not used: the actions always
		/// go to the owner.
		/// </summary>
		public void OnEvent( Unit _unit )
		{
			if ( owner == null )
			{
				Debug.Log( "Perk owner == null" );
				return;
			}

			// With the convention's one flag set, the perk fires at most once. The flag is set
			// after the first full pass, even if maxUse skipped every action.
			if ( convetionCfg.one && bOneActionComplite )
			{
				return;
			}

			// Skip example: with skipCall 2, two events are skipped (2→1, 1→0), and the third
			// resets the counter to 2 and goes on, so only every third event is checked. The reset
			// comes before the conditions, so an event that then fails a condition still starts a
			// new cycle.
			if ( callSkipLeft > 0 )
			{
				Debug.Log( "callSkipLeft " + callSkipLeft );
				callSkipLeft--;
				return;
			}
			else
			{
				callSkipLeft = convetionCfg.skipCall;
			}

			// проверка условий
			// monester
			if ( convetionCfg.monsterNumLess >= 0 )
			{
				Unit[] monesters = TorroRen.me.GetLifeUnitsByPos( TorroRen.indexesPosMonsters );
				// Goes on only while the living units at monster positions number at most
				// monsterNumLess. With a limit of 2, two units pass and three are rejected. A
				// negative limit skips this check, and the enemy check below works the same way.
				if ( monesters.Length > convetionCfg.monsterNumLess )
				{
					return;
				}
			}

			if ( convetionCfg.enemyNumLess >= 0 )
			{
				Unit[] enemies = TorroRen.me.GetLifeUnitsByPos( TorroRen.indexesPosEnemies );
				if ( enemies.Length > convetionCfg.enemyNumLess )
				{
					return;
				}
			}

			if ( convetionCfg.pos != null )
			{
				bool bFound = false;
				CAUnitPlace place = owner.GetPlace();
				if ( place == null )
				{
					Debug.Log( "Invalid place perk OnEvent" );
					return;
				}
				// Positions are mirrored before matching against pos: gamePos 0 becomes 3 and
				// gamePos 3 becomes 0.
				int convertPos = 3 - place.gamePos;

				for ( int a = 0; a < convetionCfg.pos.Length; a++ )
				{
					if ( convertPos == convetionCfg.pos[a] )
					{
						bFound = true;
						break;
					}
				}

				if ( !bFound )
				{
					return;
				}
			}

			// hpPercent is a 0–1 fraction and is compared with the thresholds directly; passing
			// either threshold is enough, and a zero threshold is ignored. Example: hp 30 of 100
			// gives 0.3, which passes hpPercentLess 0.5 even when hpPercentMore 0.8 fails.
			if ( convetionCfg.hpPercentLess > 0 || convetionCfg.hpPercentMore > 0 )
			{
				float hpPercent = (float)owner.GetHp() / (float)owner.GetMaxHp();
				bool hpCheck = false;
				if ( convetionCfg.hpPercentLess > 0 && hpPercent <= convetionCfg.hpPercentLess )
				{
					hpCheck = true;
				}
				if ( convetionCfg.hpPercentMore > 0 && hpPercent >= convetionCfg.hpPercentMore )
				{
					hpCheck = true;
				}
				if ( !hpCheck )
				{
					return;
				}
			}

            // apply
            ApplyToUnit(owner );

			// Counted after the actions, so maxUse 2 lets an action run on uses 0 and 1 and skips
			// it from the third trigger on.
			useNum++;
			bOneActionComplite = true;
		}

		public void ApplyToUnit( Unit _unit )
		{
			foreach ( PerkActionCfg action in actionsCfg )
			{
				if ( action.maxUse > 0 && useNum >= action.maxUse )
				{
					continue;
				}
				if ( string.Empty != action.buffTarget )
				{
					_unit.AddBuff( action.buffTarget, owner );
				}

				if ( action.damage != 0 )
				{
					// Fixed damage with min equal to max, full accuracy, no miss, defence stats
					// ignored and no redirection to another unit.
					UnitAffect affect = new UnitAffect();
					affect.caster = owner;
					affect.accuracy = 100;
					affect.ignoreDefStats = true;
					affect.damageMin = action.damage;
					affect.damageMax = action.damage;
					affect.dontRedirect = true;
					affect.animTarget = "none";
					affect.targetFx = "fire";
					affect.dontMiss = true;

					_unit.Affect( affect );
				}

				if ( action.dispelDebuff )
				{
					// Dispels all living units at monster positions, not just _unit.
					Unit[] allyUnits = TorroRen.me.GetLifeUnitsByPos( TorroRen.indexesPosMonsters );
					foreach ( Unit u in allyUnits )
					{
						u.Dispel( true );
					}
				}

				// Extends the finite Burn buffs on every living enemy. The flag on _unit, set
				// here, blocks a repeat from any perk while it stays set.
				if ( action.incBurnEnemy != 0 && !_unit.perkIncDebufThisTurn )
				{
					_unit.perkIncDebufThisTurn = true;
					Unit[] enemyUnits = TorroRen.me.GetLifeUnitsByPos( TorroRen.indexesPosEnemies );
					foreach ( Unit u in enemyUnits )
					{
						foreach ( UnitBuff buff in u.buffs )
						{
							if ( "Burn" == buff.config.type && !buff.config.infinite )
							{
								buff.turnLeft += action.incBurnEnemy;
							}
						}
					}
				}

				// Same extension for every finite non-positive buff on living enemies, but with no
				// per-turn guard.
				if ( action.incDebuffEnemy != 0 )
				{
					Unit[] enemyUnits = TorroRen.me.GetLifeUnitsByPos( TorroRen.indexesPosEnemies );
					foreach ( Unit u in enemyUnits )
					{
						foreach ( UnitBuff buff in u.buffs )
						{
							if ( !buff.config.IsPositive() && !buff.config.infinite )
							{
								buff.turnLeft += action.incDebuffEnemy;
							}
						}
					}
				}

				if ( action.incBuff != 0 )
				{
					foreach ( UnitBuff buff in _unit.buffs )
					{
						if ( buff.config.IsPositive() && !buff.config.infinite )
						{
							buff.turnLeft += action.incBuff;
						}
					}
				}

				if ( action.addMana != 0 )
				{
					TorroRen.me.ManaAdd( action.addMana );
				}
			}
		}

		/// <summary>
		/// Applies the actions to up to _num different living enemies. Each pick is removed so no
		/// enemy is hit twice, and the loop stops early when enemies run out.
		/// </summary>
		void EventToRandomEnemy( int _num )
		{
			List<Unit> enemies = new List<Unit>( TorroRen.me.GetLifeUnitsByPos( TorroRen.indexesPosEnemies ) );
			for ( int a = 0; a < _num; a++ )
			{
				if ( enemies.Count == 0 )
				{
					break;
				}
				int iRundom = UnityEngine.Random.Range( 0, enemies.Count );
				Unit rundomUnit = enemies[iRundom];
				enemies.RemoveAt( iRundom );
				ApplyToUnit( rundomUnit );
			}
		}

		/// <summary>
		/// A repeated call with the same flag does nothing, so this path never adds a handler
		/// twice.
		/// </summary>
		public void Subscribe( bool _b )
		{
			if ( bSubscribed == _b )
			{
				return;
			}
			foreach ( string trigger in convetionCfg.triggers )
			{
				SubscribeTrigger( trigger, _b );
			}
			bSubscribed = _b;
		}

		/// <summary>
		/// start, magicCast, monsterDie and enemyDie are events on TorroRen.me; turnStart and move
		/// are events on the owner. Unknown names are only logged.
		/// </summary>
		void SubscribeTrigger( string _t, bool _b )
		{
			Debug.Log( "SubscribeTrigger " + _t );
			switch ( _t )
			{
				case "start":
					if ( _b )
					{
						TorroRen.me.eventOnStartBattle += OnEvent;
					}
					else
					{
						TorroRen.me.eventOnStartBattle -= OnEvent;
					}
					break;

				case "turnStart":
					if ( _b )
					{
						owner.eventOnTurnStart += OnEvent;
					}
					else
					{
						owner.eventOnTurnStart -= OnEvent;
					}
					break;

				case "magicCast":
					Debug.Log( "SubscribeTrigger magicCast " + _b );
					if ( _b )
					{
						TorroRen.me.eventMagicCast += OnEvent;
					}
					else
					{
						TorroRen.me.eventMagicCast -= OnEvent;
					}
					break;

				case "monsterDie":
					if ( _b )
					{
						TorroRen.me.eventMonsterDie += OnEvent;
					}
					else
					{
						TorroRen.me.eventMonsterDie -= OnEvent;
					}
					break;
				case "enemyDie":
					if ( _b )
					{
						TorroRen.me.eventEnemyDie += OnEvent;
					}
					else
					{
						TorroRen.me.eventEnemyDie -= OnEvent;
					}
					break;

				case "move":
					if ( _b )
					{
						owner.eventMove += OnEvent;
					}
					else
					{
						owner.eventMove -= OnEvent;
					}
					break;

				default:
					Debug.Log( "unit trigger " + _t + " dont found" );
					break;
			}
		}
	}
}
