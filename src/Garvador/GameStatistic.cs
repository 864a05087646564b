/*
 * Queues gameplay statistics as POST forms for a stats server and sends them one at a time.
 * Creating the singleton also spawns a GameObject with TorroRenStatistic, whose per-frame Update
 * drives Update here. Update polls the request in flight and then starts the next queued one. Each
 * Send method builds a form with shared fields: play mode, one-based level and devVersion.
 * UpdateGameProgressInfo refreshes the mode and level from the saved game. statisticOff is true
 * and is not changed in this class, so every Send method and Update return at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Garvador.Battle;

namespace Garvador {

	/// <summary>
	/// One pending request: the target script URL and its form fields.
	/// </summary>
	public class GameStatisticQueueElement {
		public string url;
		public WWWForm form;
	}

	public class GameStatistic {

		public enum EPlayMode {
			Unknown,
			Tutorial,
			Easy,
			Normal,
			Hard
		}
		public const int devVersion = 1;
		static bool statisticOff = true;
		static string urlServer = "http://stats-server.example/";
		/// <summary>
		/// Created lazily by Instance.
		/// </summary>
		static GameStatistic me;


		EPlayMode playMode;
		int level;
		/// <summary>
		/// The request in flight, or null when no request is active.
		/// </summary>
		WWW wwwSend;

		List<GameStatisticQueueElement> listSendQueue = new List<GameStatisticQueueElement>();

		/// <summary>
		/// Creating the instance also creates the scene object that calls Update every frame.
		/// </summary>
		public GameStatistic () {
			GameObject go = new GameObject("Game Statistic");
			go.AddComponent<TorroRenStatistic>();
		}

		public static GameStatistic Instance () {
			if (me == null) {
				me = new GameStatistic ();
			}
			return me;
		}
		/// <summary>
		/// Copies the map index and difficulty from the saved game data. A difficulty not listed in
		/// the switch leaves playMode unchanged.
		/// </summary>
		public void UpdateGameProgressInfo () {
			Level = GameData.Instance().data.mapIndex;
			switch (GameData.Instance().data.gameDifficulty) {
				case SaveData.GameDifficulty.NONE: {
					playMode = EPlayMode.Unknown;
					break;
				}
				case SaveData.GameDifficulty.Tutorial: {
					playMode = EPlayMode.Tutorial;
					break;
				}
				case SaveData.GameDifficulty.Easy: {
					playMode = EPlayMode.Easy;
					break;
				}
				case SaveData.GameDifficulty.Normal: {
					playMode = EPlayMode.Normal;
					break;
				}
				case SaveData.GameDifficulty.Hard: {
					playMode = EPlayMode.Hard;
					break;
				}
			}
		}

		public EPlayMode PlayMode {
			get {
				return playMode;
			}
			set {
				playMode = value;
			}
		}
		public int Level {
			set {
				// Stored one-based, so map index 0 is sent as gameLevel 1.
				level = value + 1;
			}
		}

		public void Update () {
			if (statisticOff) {
				return;
			}

			bool isLastSendDone = false;

			if (null == wwwSend) {
				isLastSendDone = true;
			}else {
				if (wwwSend.isDone) {

					Debug.Log(wwwSend.url + "\n" + wwwSend.text);
					isLastSendDone = true;


					// An error is logged only when it is both non-null and non-empty.
					if ((wwwSend.error != string.Empty) && (null != wwwSend.error)) {
						Debug.Log("wwwSend.error:" + wwwSend.error);
					}

					wwwSend = null;
				}
			}

			if (isLastSendDone) {
				// Queued requests are sent in FIFO order, oldest first, and at most one is in
				// flight at a time.
				if (listSendQueue.Count > 0) {
					var element = listSendQueue[0];
					listSendQueue.Remove(element);
					wwwSend = new WWW (element.url, element.form);
				}
			}
		}
		public void SendBattleStatistic (BattleStatistic _stat) {
			if (statisticOff) {
				return;
			}
			WWWForm form = new WWWForm ();
			form.AddField ("gameType", (int)playMode);
			form.AddField ("gameLevel", level);
			form.AddField ("devVersion", devVersion);
			form.AddField ("round", _stat.round);
			// Both the win and lose flags are always sent. The game time goes to the field that
			// matches the outcome, and the other field gets 0.
			if (_stat.win) {
				form.AddField ("win", 1);
				form.AddField ("lose", 0);
				form.AddField ("winTime", "" + _stat.gameTime);
				form.AddField ("loseTime", 0);
			}else {
				form.AddField ("win", 0);
				form.AddField ("lose", 1);
				form.AddField ("winTime", 0);
				form.AddField ("loseTime", "" + _stat.gameTime);
			}
			
			form.AddField ("minionDie", _stat.minionDie);
			form.AddField ("escapedEnemies", _stat.escapedEnemies);
			form.AddField ("dropPart0", _stat.dropPart0);
			form.AddField ("dropPart1", _stat.dropPart1);
			form.AddField ("dropPart2", _stat.dropPart2);
			form.AddField ("dropPart3", _stat.dropPart3);
			form.AddField ("dropArtefact0", _stat.dropArtefact0);
			form.AddField ("dropArtefact1", _stat.dropArtefact1);
			form.AddField ("dropArtefact2", _stat.dropArtefact2);
			form.AddField ("dropArtefact3", _stat.dropArtefact3);
			form.AddField ("dropIratusItem0", _stat.dropIratusItem0);
			form.AddField ("dropIratusItem1", _stat.dropIratusItem1);
			form.AddField ("dropIratusItem2", _stat.dropIratusItem2);
			form.AddField ("dropIratusItem3", _stat.dropIratusItem3);

			listSendQueue.Add (new GameStatisticQueueElement{url = urlServer + "battleResult.php", form = form});
		}
		public void SendMinionsCraft (int statId) {
			if (statisticOff) {
				return;
			}
			WWWForm form = new WWWForm ();
			form.AddField ("gameType", (int)playMode);
			form.AddField ("gameLevel", level);
			form.AddField ("devVersion", devVersion);
			form.AddField ("id", statId);

			listSendQueue.Add (new GameStatisticQueueElement{url = urlServer + "minionsCraft.php", form = form});
		}
		/// <summary>
		/// Unlike the other sends, this form has no gameLevel field.
		/// </summary>
		public void SendTalantTaked (int statId) {
			if (statisticOff) {
				return;
			}
			WWWForm form = new WWWForm ();
			form.AddField ("gameType", (int)playMode);
			form.AddField ("devVersion", devVersion);
			form.AddField ("id", statId);

			listSendQueue.Add (new GameStatisticQueueElement{url = urlServer + "talantTaked.php", form = form});
		}
		public void SendTalantsAfterBattle () {
			if (statisticOff) {
				return;
			}
			var data = GameData.Instance ().data;

			WWWForm form = new WWWForm ();
			form.AddField ("gameType", (int)playMode);
			form.AddField ("devVersion", devVersion);
			form.AddField ("numUsed", data.openTalants.Length);
			// Open talents are sent as u0, u1, … with numUsed giving their count, for example
			// three talents give u0–u2 and numUsed 3.
			int i = 0;
			foreach (var sid in data.openTalants) {
				var tal = Configs.Talant(sid);
				form.AddField ("u" + i, tal.statisticId);
				i++;
			}
			listSendQueue.Add (new GameStatisticQueueElement{url = urlServer + "talantAfrerBattle.php", form = form});
		}
		public void SendMinionsStatistic (List<Unit> listUnit) {
			if (statisticOff) {
				return;
			}
			Dictionary<string, UnitStatistic> minionStat = new Dictionary<string, UnitStatistic> ();
			List<UnitStatistic> listStats = new List<UnitStatistic>();

			// Aggregates one statistic per minion config sid. Units with an id of 0 or less,
			// summons and enemies are skipped.
			foreach (var unit in listUnit) {
				if (0 >= unit.unitStatistic.id) {
					continue;
				}
				if (unit.isSummon || unit.IsEnemy()) {
					continue;
				}
				// A dead or released unit is marked with dies = 1 before merging, so the merged
				// value counts the dead units of that type.
				if (unit.GetHp() <= 0 || unit.IsReleased()) {
					unit.unitStatistic.dies = 1;
				}
				UnitStatistic stat;
				// The first unit of a type is copied into a new record, and later units of the
				// same sid are added to it with Plus.
				if (minionStat.TryGetValue( unit.GetConfigBalance().sid, out stat)) {
					stat.Plus(unit.unitStatistic);
				}else {
					stat = new UnitStatistic ();
					stat.CopyFrom (unit.unitStatistic);
					minionStat[unit.GetConfigBalance().sid] = stat;
					listStats.Add(stat);
				}
			}
			// Sends one request per minion type; abilityUse must have at least six entries.
			foreach (var stat in listStats) {
				WWWForm form = new WWWForm ();
				form.AddField ("gameType", (int)playMode);
				form.AddField ("gameLevel", level);
				form.AddField ("devVersion", devVersion);
				form.AddField ("id", stat.id);
				form.AddField ("battles", stat.battles);
				form.AddField ("damageDread", stat.damageDread);
				form.AddField ("damageMagic", stat.damageMagic);
				form.AddField ("damagePhysic", stat.damagePhysic);
				form.AddField ("dies", stat.dies);
				form.AddField ("a0", stat.abilityUse[0]);
				form.AddField ("a1", stat.abilityUse[1]);
				form.AddField ("a2", stat.abilityUse[2]);
				form.AddField ("a3", stat.abilityUse[3]);
				form.AddField ("a4", stat.abilityUse[4]);
				form.AddField ("a5", stat.abilityUse[5]);

				listSendQueue.Add (new GameStatisticQueueElement{url = urlServer + "minionsStatistic.php", form = form});
			}
		}
	}
}
