/*
 * Prepares and starts a battle: it picks the enemy units, copies persistent debuffs onto them, and
 * records the arena, room ids and event sid in the game data. It then saves and fades out before
 * loading the battle scene. The enemy list is not returned but handed over through
 * GLOBAL.Instance.EnemyUnitsForBattle.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using Iratus.GameMenu;

public static class BattleInit {

	private static Action aam;

    public static void Init( this Garvador.BattleConfig battleConfig, List<Garvador.EnemyUnit> enemyUnits, string arenaType,
		int idCurrentRoom = -1, int idBattleRoom = -1 ) {
			
			if ( battleConfig == null ) {
				Debug.LogError( "Try to init battle with empty config" );
			}
			var gd = Garvador.GameData.Instance();
			gd.data.partyUnitsEnemy			= battleConfig.enemies;
			
			var enemiesForBattle = new List<Garvador.EnemyUnit>();

			//Pass Persistent debuffs from previous battle to current one
			var parsistentDebuffs		= gd.data.enemiesParty_De_Buffs;
			var parsistentDebuffsToPass	= new List<BuffSave>();
			for ( int i = 0; i < parsistentDebuffs.Count; i++ ) {
				var buf = parsistentDebuffs[i];
				// Only the sid is kept and battlesLast is set to 1, so the debuff's previous
				// battlesLast value is dropped.
				var newBuf = new BuffSave{sid= buf.sid, battlesLast=1};
				parsistentDebuffsToPass.Add (newBuf);
			}

			// Fresh units are built from the config when no units are given or the battle is a
			// boss fight, so a boss battle ignores any enemyUnits passed in.
			if (enemyUnits == null || enemyUnits.Count == 0 || battleConfig.type == Garvador.BattleConfig.BattleType.Boss) {
				for ( int i = 0; i < battleConfig.enemies.Length; i++ ) {
					var unit = new Garvador.EnemyUnit( battleConfig.enemies[i] );
					enemiesForBattle.Add(unit);
				}
			}
			else {
				// The caller's list itself is used, so the debuffs added below also land on the
				// caller's unit objects.
				enemiesForBattle = enemyUnits;
			}
			//Transfer Persistent Debuffs from previous battle to current one
			foreach (var debuff in parsistentDebuffsToPass) {
				foreach (var unit in enemiesForBattle) {
					// Each unit gets its own BuffSave copy; for example, 2 debuffs and 3 units add
					// 6 entries.
					unit.buffs.Add(new BuffSave { sid=debuff.sid,battlesLast=debuff.battlesLast});
				}
			}

			Garvador.GLOBAL.Instance.EnemyUnitsForBattle = enemiesForBattle;

			if ( ArrayUtils.IsNullOrEmpty( battleConfig.arena ) ) {
				// arenaType acts as a prefix: a prefix of "x" becomes "xdefault" when the config
				// names no arena.
				arenaType	+= "default";
			} else {
				arenaType	+= battleConfig.arena;
			}


			gd.data.arena 					= arenaType;

			gd.data.idBattleRoom 			= idBattleRoom;
			gd.data.idPrevRoom 				= idCurrentRoom;
			
			gd.data.battleResultToMap		= 1;
			
			gd.data.currentEventSid			= battleConfig.sid;	

			// The save runs before the scene change, so the stored state holds all the battle
			// setup written above.
			gd.Save( "StartBattle" );

			var logStr = "Battle Start. Enemy Units: " ;
			for ( int i = 0; i < enemiesForBattle.Count; i++ ) {
				logStr += enemiesForBattle[i].sid + ", ";
			}
			logStr += ". Our units: ";

			var ourUnits = Garvador.GLOBAL.Instance.UnitsForBattle;
			for ( int i = 0; i < ourUnits.Count; i++ ) {
				logStr += ourUnits[i].sid + ", ";
			}

			Debug.LogWarning( logStr );


			// The scene loads only in the fade's callback, after the fade has finished.
			FadeScreen.Fade(true,() => {
				SceneManager.LoadScene("battle");
			});
		}
}
