/*
 * Loads the game's JSON configuration from the streaming assets folder into one lazily created
 * instance and answers lookups by key. The constructor reads game.json first, because its file
 * lists drive both LoadFromFile, which merges each listed DB file into per-type dictionaries and
 * lists, and LoadDifDependedConfigs, which reads battles and the drop table from one difficulty's
 * folder. The static getters read the shared instance held in me. Key lookups return null on a
 * miss, mostly with a log line. List getters hand back either the stored collection or a fresh
 * copy. ReloadConfigs swaps in a new instance, rereading every file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Garvador
{

	/// <summary>
	/// Loading json configs
	/// </summary>
	public class Configs
	{
		/// <summary>
		/// After building game, change to "streaming"
		/// </summary>
		public const ELoadFrom loadFrom = ELoadFrom.StreamingFolder;
		/// <summary>
		/// json configs load Types
		/// </summary>
		public enum ELoadFrom
		{
			/// <summary>
			/// Configs are loaded from the Project Folder on the disc (when testing inside the Unity)
			/// </summary>
			DefFolder,
			/// <summary>
			/// Configs are loaded via Resource.Load()
			/// </summary>
			Resource,
			/// <summary>
			/// Configs are loaded from the Game data folder (after building the game)
			/// </summary>
			StreamingFolder,
		}

		/// <summary>
		/// Starts at the enum's default value, NONE, so the constructor's
		/// LoadDifDependedConfigs(Easy) call loads Easy's tables.
		/// </summary>
		private SaveData.GameDifficulty loadedDifficulty;

		/// <summary>
		/// The single shared instance; Instance creates it on first use and ReloadConfigs replaces
		/// it.
		/// </summary>
		private static Configs me;
		/// <summary>
		/// Read from DB/game.json in the constructor; its configFiles and difDependsConfigFiles
		/// arrays name the files the other loaders open, so it has to be set before them.
		/// </summary>
		public GameConfig gameConfig;
		public CameraConfig cameraConfig;
		/// <summary>
		/// Set only by LoadDifDependedConfigs, from the last difficulty file that has a dropConfig;
		/// loading a difficulty whose files lack one keeps the earlier table.
		/// </summary>
		public DropConfig dropConfig;
        public LevelsConfig levelsConfig;
        public ModesConfig modesConfig;
		public TalantsIncrements talIncrementsConfig;
		

		/// <summary>
		/// Tables that keep both a dictionary and a list diverge on a repeated sid: the dictionary
		/// keeps the later entry, while the list keeps every entry, so two units with sid x leave
		/// one dictionary entry and two list entries.
		/// </summary>
		private Dictionary<string, UnitCSystem> dictUnitsSystem = new Dictionary<string, UnitCSystem>();
		private Dictionary<string, UnitCBalance> dictUnitsBalance = new Dictionary<string, UnitCBalance>();
        private List<UnitCSystem> listUnitsSystem = new List<UnitCSystem>();

        private Dictionary<string, BuffConfig> dictBuffs = new Dictionary<string, BuffConfig>();
		private Dictionary<string, MagicConfig> dictMagic = new Dictionary<string, MagicConfig>();
		private Dictionary<string, ObjectInPlaceConfig> dictObjectInPlace = new Dictionary<string, ObjectInPlaceConfig>();
		private Dictionary<string, MapElementConfig> dictMapElements = new Dictionary<string, MapElementConfig>();
        private List<MapElementConfig> listMapElements = new List<MapElementConfig>();

		/// <summary>
		/// Rebuilt from scratch on each difficulty load, so only the current difficulty's battles
		/// are present.
		/// </summary>
		private Dictionary<string, BattleConfig> dictBattles = new Dictionary<string, BattleConfig>();
		private List<BattleConfig> listBattles = new List<BattleConfig>();
		private Dictionary<string, MapEventConfig> dictMapEvents = new Dictionary<string, MapEventConfig>();
		private Dictionary<string, TalantConfig> dictTalants = new Dictionary<string, TalantConfig>();
		private List<TalantConfig> listTalants = new List<TalantConfig>();

        private Dictionary<string, ArtefactsUpgradesConfig> artefacts = new Dictionary<string, ArtefactsUpgradesConfig>();

		private Dictionary<string, PhraseTypeConfig> dictPhraseTypeConfig = new Dictionary<string, PhraseTypeConfig>();

		public List<PerkConvetionCfg> listPerksConvention = new List<PerkConvetionCfg>();
		public List<PerkActionCfg> listPerksAction = new List<PerkActionCfg>();
		private Dictionary<string, PerkConvetionCfg> dictPerksConvention = new Dictionary<string, PerkConvetionCfg>();
		private Dictionary<string, PerkActionCfg> dictPerksAction = new Dictionary<string, PerkActionCfg>();

		private Dictionary<string, TutorialMsgConfig> dictTutrialMsg = new Dictionary<string, TutorialMsgConfig>();
		public List<TutorialMsgConfig> listTutorialMsg = new List<TutorialMsgConfig>();
        
        /// <summary>
        /// File names with their extension, e.g. forest.json, filled once by the constructor.
        /// </summary>
        private List<string> listMapNames = new List<string>();
        
		public Configs()
		{
			// The whole load runs synchronously here, so the first call to Instance pays for every
			// file read; a missing file makes File.ReadAllText throw out of the constructor.
			string path = Application.streamingAssetsPath + "/DB/game.json";
			
            string text = File.ReadAllText(path);
			gameConfig = JsonUtility.FromJson<GameConfig>(text);
            
            // Files are merged in the listed order, so a later file wins for a repeated sid; each
            // name is given relative to DB/ and without .json, e.g. units becomes DB/units.json.
            for (int i = 0; i < gameConfig.configFiles.Length; i++) 
            {
	            LoadFromFile("DB/" + gameConfig.configFiles[i]);
            }
            
            string str = File.ReadAllText(GetDataPath() + "DB/camera.json");
            cameraConfig = JsonUtility.FromJson<CameraConfig>(str);
            
            // GetFiles returns full paths, and splitting on either slash keeps just the file name
            // whichever separator the path uses; names keep .json, and any name starting with
            // tutorialMap1 is left out, which drops tutorialMap10.json too.
            listMapNames = 
	            Directory.GetFiles(GetDataPath() + "DB/maps/")
		            .Select(m => m.Split('/', '\\').Last())
		            .Where(mn => mn.EndsWith(".json") && !mn.StartsWith("tutorialMap1")).ToList();
            
            var str1 = File.ReadAllText(GetDataPath() + "DB/levels.json");
            levelsConfig = JsonUtility.FromJson<LevelsConfig>(str1);

            var str2 = File.ReadAllText(GetDataPath() + "DB/modeConfig.json");
            modesConfig = JsonUtility.FromJson<ModesConfig>(str2);

            var str3 = File.ReadAllText(GetDataPath() + "DB/talantsBuffs.json");
            talIncrementsConfig = JsonUtility.FromJson<TalantsIncrements>(str3);

            // Easy's battle and drop tables are loaded until a save asks for another difficulty.
            LoadDifDependedConfigs(SaveData.GameDifficulty.Easy);

        }
		
		

        /// <summary>
        /// Returns the stored list itself; since LoadDifDependedConfigs replaces listBattles with a
        /// new list, a list fetched earlier keeps the previous difficulty's battles.
        /// </summary>
        public static List<BattleConfig> ListBattles()
		{
			return Instance().listBattles;
		}

		public static List<string> ListMaps()
        {
	        return Instance().listMapNames;
        }
        
		/// <summary>
		/// The first call runs the full constructor load; later calls return the same object until
		/// ReloadConfigs replaces it.
		/// </summary>
		public static Configs Instance()
		{
			if (me == null)
			{
				me = new Configs();
			}
            
			return me;
		}

		/// <summary>
		/// Get all Buffs from json
		/// </summary>
		public static List<BuffConfig> ListBuffs()
		{
			// Builds a new list on each call, in the dictionary's enumeration order, so adding or
			// removing items does not touch the stored table.
			return Instance().dictBuffs.Select(p => p.Value).ToList();
		}

		public static TutorialMsgConfig TutorialMsg(string _sid)
		{
			// The return value is ignored; the call only makes sure me is built before the lookup
			// below.
			Instance();
			TutorialMsgConfig result;
			// A null sid makes TryGetValue throw ArgumentNullException; an unknown sid is logged
			// and gives null.
			if (me.dictTutrialMsg.TryGetValue(_sid, out result))
			{
				return result;
			}
			Debug.Log("TutorialMsg " + _sid + " dont found");
			return null;
		}

		public static PerkConvetionCfg PerkConvetion(string _sid)
		{
			Instance();
			PerkConvetionCfg result;
			if (me.dictPerksConvention.TryGetValue(_sid, out result))
			{
				return result;
			}
			Debug.Log("PerkConvetion " + _sid + " dont found");
			return null;
		}

		public static PerkActionCfg PerkAction(string _sid)
		{
			Instance();
			PerkActionCfg result;
			if (me.dictPerksAction.TryGetValue(_sid, out result))
			{
				return result;
			}
			Debug.Log("PerkAction " + _sid + " dont found");
			return null;
		}


		/// <summary>
		/// Get unit phrase priority from json
		/// </summary>
		public static PhraseTypeConfig PhraseType(string _type)
		{
			Instance();
			PhraseTypeConfig result;
			if (me.dictPhraseTypeConfig.TryGetValue(_type, out result))
			{
				return result;
			}
			Debug.Log("Phrase type config " + _type + " dont found");
			return null;
		}


		/// <summary>
		/// Get objects in place from Json
		/// </summary>
		public static ObjectInPlaceConfig GetObjectInPlace(string _sid)
		{
		  
			ObjectInPlaceConfig result = null;
			
			// On a miss TryGetValue leaves result null, so the final return also gives null.
			if ( me.dictObjectInPlace.TryGetValue(_sid, out result))
			{
			  
				return  result;
			}
			Debug.Log("ObjectInPlace config " + _sid + " dont found");
			return result;
		}


		/// <summary>
		/// Get talent data from json by sid
		/// </summary>
		public static TalantConfig Talant(string _sid)
		{
			Instance();
			TalantConfig result;
			if (me.dictTalants.TryGetValue(_sid, out result))
			{
				return result;
			}
			Debug.Log("Talant config " + _sid + " dont found");
			return null;
		}

		//получить по хардкодным деревьям
		public static TalantConfig[] TalantsByTree(string _tree)
		{
			// Scans listTalants in load order with an exact, case-sensitive match, so an unknown
			// tree gives an empty array and a talent repeated across files appears once per copy.
			Instance();
			List<TalantConfig> list = new List<TalantConfig>();
			foreach (var kvp in me.listTalants)
			{
				if (_tree == kvp.tree)
				{
					list.Add(kvp);
				}
			}
			return list.ToArray();
		}


		/// <summary>
		/// Get list of all talents from json
		/// </summary>
		public static List<TalantConfig> ListTalants()
		{
			return Instance().listTalants;
		}


		/// <summary>
		/// Get unit balance data by unit sid
		/// </summary>
		public static UnitCBalance UnitBalance(string _sid)
		{
			Instance();

			if (me.dictUnitsBalance.ContainsKey(_sid))
			{
				return me.dictUnitsBalance[_sid];
			}

			Debug.Log("Unit " + _sid + " balance config dont found");
			return null;
		}


		/// <summary>
		/// Get unit static data by unit sid
		/// </summary>
		public static UnitCSystem UnitSystem(string _sid)
		{
			Instance();

			if (me.dictUnitsSystem.ContainsKey(_sid))
			{
				return me.dictUnitsSystem[_sid];
			}
			Debug.Log("Unit " + _sid + " system config dont found");
			return null;
		}


		/// <summary>
		/// Get buff d data by name
		/// </summary>
		public static BuffConfig Buff(string _sid)
		{
			Instance();
			if (me.dictBuffs.ContainsKey(_sid))
			{
				return me.dictBuffs[_sid];
			}
			Debug.Log("Buff " + _sid + " config dont found");
			return null;
		}


		/// <summary>
		/// Get magic data by name
		/// </summary>
		public static MagicConfig Magic(string _sid)
		{
			Instance();
			if (me.dictMagic.ContainsKey(_sid))
			{
				return me.dictMagic[_sid];
			}

			Debug.Log("Magic " + _sid + " config dont found");
			return null;
		}


		/// <summary>
		///  Get battle data by sid from json
		/// </summary>
		public static BattleConfig Battle(string _sid)
		{
        
			BattleConfig result;
			if (me.dictBattles.TryGetValue(_sid, out result))
			{
				return result;
			}
			Debug.Log("BattleConfig " + _sid + " dont found");
			return null;
		}



        /// <summary>
		///  Get map element  data by sid from json
		/// </summary>
		public static MapElementConfig MapElement(string _sid)
		{
			Instance();
			if (me.dictMapElements.ContainsKey(_sid))
			{
				return me.dictMapElements[_sid];
			}
			Debug.Log("Map element " + _sid + " config dont found");
			return null;
		
		}

        /// <summary>
        ///  Get map event data by sid from json
        /// </summary>
        public static MapEventConfig MapEvent(string _sid)
        {
	     
			// Sids rejected by ArrayUtils.IsNullOrEmpty return null before the instance is touched
			// and without a log line.
			if (ArrayUtils.IsNullOrEmpty(_sid))
			{
				return  null;
			}
	        
			Instance();

			if (me.dictMapEvents.ContainsKey(_sid))
			{
			 
				return me.dictMapEvents[_sid];
			}
			Debug.Log("Map event " + _sid + " config dont found");
            return null;
        }

        public static List<MapEventConfig> ListEvents()
        {
	        // Copies the dictionary values into a new list, one entry per distinct sid.
	        return  Instance().dictMapEvents.Values.ToList();
        }

        public static List<MapElementConfig> GetMapElementsList()
        {
	        // Unlike ListEvents, this and GetUnitList return the stored list itself, repeated sids
	        // included, so changes a caller makes show up in later calls.
	        return Instance().listMapElements;
        }
        
        public static List<UnitCSystem> GetUnitList()
        {
	        return Instance().listUnitsSystem;
        }




        /// <summary>
        ///  Get Data path
        /// </summary>
        public static string GetDataPath()
		{
			// Ends with a slash so callers can append paths such as DB/levels.json directly.
			return Application.streamingAssetsPath + "/";
		}

        public static ArtefactsUpgradesConfig GetArtefactIncreaseConfig(string sid)
        {
            ArtefactsUpgradesConfig result;
            if (Instance().artefacts.TryGetValue(sid, out result))
            {
                return result;
            }
            Debug.Log("Artefact update data " + sid + " config dont found");
            return null;
        }


        public static Configs ReloadConfigs()
        {
            // The new instance rereads every file and starts on Easy again, whatever difficulty
            // the old one had; objects and lists taken from the old instance still hold the old
            // data.
            me = new Configs();
            return me;
        }
        
        public void LoadDifDependedConfigs(SaveData.GameDifficulty diff, bool forceReload = false)
        {
            // A difficulty that is already loaded is not read again unless forceReload is set.
            if (!forceReload && diff == loadedDifficulty)
                return;
            
            Debug.LogWarning("Loading difficulty: " + diff.ToString());
            // The enum name becomes the folder and each listed name gets .json appended, e.g. Easy
            // with battles gives DB/difficulties/Easy/battles.json.
            string diffPath = GetDataPath() + "DB/difficulties/" + diff + "/";
            // Battles are cleared before reading so nothing from the previous difficulty survives;
            // dropConfig is not cleared.
            dictBattles = new Dictionary<string, BattleConfig>();
            listBattles = new List<BattleConfig>();
			
            foreach (var confFileName in gameConfig.difDependsConfigFiles)
            {
                var wholeText = File.ReadAllText(diffPath + confFileName + ".json");
				
                // Only battleConfigs and dropConfig are taken from these files, and LoadFromFile
                // reads neither, so battles and drop tables come only from difficulty folders; a
                // parse error here is not caught.
                var dlc = JsonUtility.FromJson<JsonData>(wholeText);
				
				if (dlc.battleConfigs != null) {
					for (int i = 0; i < dlc.battleConfigs.Length; i++) {
						BattleConfig curr = dlc.battleConfigs[i];
						// Within one load a repeated sid keeps the later battle in the dictionary
						// while the list holds both.
						dictBattles[curr.sid] = curr;
						listBattles.Add(curr);
					}
				}
				
				if (dlc.dropConfig != null)
				{
					dropConfig = dlc.dropConfig;
				}
            }
			
			// Set last, so if a read above throws, the old value stays and a later call with this
			// difficulty reads again.
			loadedDifficulty = diff;
        }
		
		
		/// <summary>
		/// Loading configs of file
		/// </summary>
		public void LoadFromFile(string _fileName)
		{
			// _fileName carries its own folder prefix, e.g. DB/units, and gets .json appended.
			string path = Application.streamingAssetsPath + "/" + _fileName + ".json";

			string text = File.ReadAllText(path);

			JsonData jsonData = null;
			try
			{
				// Only parsing is guarded: a parse error is logged and the file skipped, keeping
				// what earlier files added, while a missing file still throws to the caller.
				jsonData = JsonUtility.FromJson<JsonData>(text);
			}
			catch (Exception e)
			{
				Debug.LogError("error in json " + _fileName + "\n" + e);
				return;
			}


			// Each section is checked for null before use, so one file may hold any mix of
			// sections.
			if (jsonData.unitsBalance != null)
			{
				for (int i = 0; i < jsonData.unitsBalance.Length; i++)
				{
					UnitCBalance current = jsonData.unitsBalance[i];
					dictUnitsBalance[current.sid] = current;
				}
			}

			if (jsonData.unitsSystem != null)
			{
				for (int i = 0; i < jsonData.unitsSystem.Length; i++)
				{
					UnitCSystem current = jsonData.unitsSystem[i];
					dictUnitsSystem[current.sid] = current;
				    listUnitsSystem.Add(current);
				}
			}

			if (jsonData.buffs != null)
			{
				for (int i = 0; i < jsonData.buffs.Length; i++)
				{
					BuffConfig current = jsonData.buffs[i];
					dictBuffs[current.sid] = current;
				}
			}

			if (jsonData.magics != null)
			{
				for (int i = 0; i < jsonData.magics.Length; i++)
				{
					MagicConfig current = jsonData.magics[i];
					dictMagic[current.sid] = current;
				}
			}

			if (jsonData.mapElements != null)
			{
				for (int i = 0; i < jsonData.mapElements.Length; i++)
				{
					MapElementConfig current = jsonData.mapElements[i];
					dictMapElements[current.sid] = current;
				    listMapElements.Add(current);
				}
			}

			if (jsonData.mapEvents != null)
			{
				for (int i = 0; i < jsonData.mapEvents.Length; i++)
				{
					MapEventConfig current = jsonData.mapEvents[i];
					dictMapEvents[current.sid] = current;
				}
			}
		
			if (jsonData.talants != null)
			{
				for (int i = 0; i < jsonData.talants.Length; i++)
				{
					TalantConfig current = jsonData.talants[i];
					dictTalants[current.sid] = current;
					listTalants.Add(current);
				}
			}

        
	        if (jsonData.objectInPlace != null)
	        {
		        for (int i = 0; i < jsonData.objectInPlace.Length; i++)
		        {
			        ObjectInPlaceConfig current = jsonData.objectInPlace[i];
			        dictObjectInPlace[current.sid] = current;
		        }
	        }


            if (jsonData.artefacts != null)
            {
                for (int i = 0; i < jsonData.artefacts.Length; i++)
                {
                    ArtefactsUpgradesConfig current = jsonData.artefacts[i];
                    artefacts[current.sid] = current;
                }
            }

	     
	        if (jsonData.phraseTypes != null)
	        {
		        for (int i = 0; i < jsonData.phraseTypes.Length; i++)
		        {
			        PhraseTypeConfig current = jsonData.phraseTypes[i];
			        dictPhraseTypeConfig[current.type] = current;
		        }
	        }

			
			if (jsonData.perksConvention != null)
			{
				for (int i = 0; i < jsonData.perksConvention.Length; i++)
				{
					PerkConvetionCfg current = jsonData.perksConvention[i];
					listPerksConvention.Add(current);
					dictPerksConvention[current.sid] = current;
				}
			}

			if (jsonData.perksAction != null)
			{
				for (int i = 0; i < jsonData.perksAction.Length; i++)
				{
					PerkActionCfg current = jsonData.perksAction[i];
					listPerksAction.Add(current);
					dictPerksAction[current.sid] = current;
				}
			}

			if (jsonData.tutorialMsg != null)
			{
				for (int i = 0; i < jsonData.tutorialMsg.Length; i++)
				{
					TutorialMsgConfig current = jsonData.tutorialMsg[i];

					listTutorialMsg.Add(current);
					dictTutrialMsg[current.sid] = current;
				}
			}
			

		}
	}
}
