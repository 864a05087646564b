/*
 * Holds tutorial progress, a game-over flag and the sids of messages already shown in a single
 * lazily created instance. It is read from TutorialSave.svf under GameData's save path on first
 * access and written back as JSON by Save.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Garvador
{
	[global::System.Serializable]
	public class SaveTutorialData
	{
		public ETutorialProgress progress;
		public bool gameOver;
		public List<string> showedMsg = new List<string>();
	}
	
	// информация о туториале сохраняется независимо от всего
	public class TutorialData
	{
		public SaveTutorialData data = new SaveTutorialData();
		static TutorialData me;
		const string FILENAME = "TutorialSave.svf";

		TutorialData()
		{
            Load();
		}

		string savePath
        {
            get
            {
                return GameData.Instance().savePath;
            }
        }

		public static TutorialData Instance()
		{
			if (me == null)
			{
				me = new TutorialData();
			}
			return me;
		}

		public void Load()
		{
			string path = savePath + FILENAME;

            // When the file is missing, the default empty data stays in place.
            if (File.Exists(path))
            {
                string source = File.ReadAllText(path);
                data = JsonUtility.FromJson<SaveTutorialData>(source);
            }
        }

		public void Save(string type)
		{
			string source = JsonUtility.ToJson(data);
			string savepath = savePath + FILENAME;
			// The whole data object is written out, replacing the file each time.
			File.WriteAllText(savepath, source);
		}

		public bool IsMsgShowed(string _sid)
        {
            // A linear search over the sids recorded in showedMsg.
            return data.showedMsg.Contains(_sid);
        }

		public void Create()
		{
		}
	}
}
