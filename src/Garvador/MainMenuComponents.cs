/*
 * Keeps the list of save profiles, where each profile is a subdirectory of Unity's persistent data
 * folder. One shared ProfilesData instance is created on first request and scans the folder on
 * construction and on every Load. Load sorts the directory names by last write time, newest first,
 * skips "Crashes" and "Unity", and then chooses an active profile. SetActiveProfile writes the
 * data as JSON to a "profiles" file, and DeleteProfile removes a profile's directory and scans
 * again.
 */
using UnityEngine;

namespace Garvador
{
#region Profiles
    [global::System.Serializable]
    public class Profiles
    {
        [global::System.NonSerialized]
        public string activeProfile;
        [global::System.NonSerialized]
        public global::System.Collections.Generic.List<string> name = new global::System.Collections.Generic.List<string>(); 
    }

    public class ProfilesData
    {
        /// <summary>
        /// Persistent data path with a trailing slash. Profile paths are built by appending a name
        /// to it, and names are recovered by cutting off its length.
        /// </summary>
        public string savePath;
        static ProfilesData me;
        public Profiles data;

        ProfilesData()
        {
            savePath = Application.persistentDataPath + "/";
            Load();
        }

        /// <summary>
        /// The first call builds the instance, and the constructor already runs Load, so later
        /// calls only rescan when Load is called explicitly.
        /// </summary>
        public static ProfilesData Instance()
        {
            if(me == null)
            {
                me = new ProfilesData();
            }
            return me;
        }

        public void Load()
        {
            data = new Profiles();
            data.activeProfile = string.Empty;
            data.name = new global::System.Collections.Generic.List<string>();
            global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, global::System.DateTime>> keyValuePairs = new global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, global::System.DateTime>>();
            foreach (string saveDirPath in global::System.IO.Directory.GetDirectories(savePath))
            {
                keyValuePairs.Add(new global::System.Collections.Generic.KeyValuePair<string, global::System.DateTime>(saveDirPath, global::System.IO.Directory.GetLastWriteTime(saveDirPath)));
            }
            // Comparing pair2 to pair1 reverses the ascending order, so a directory written more
            // recently sorts ahead of an older one.
            keyValuePairs.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));
            foreach (var saveDir in keyValuePairs)
            {
                // GetDirectories returns full paths, so removing the savePath prefix leaves the
                // bare directory name.
                string parsedDirectory = saveDir.Key.Substring(savePath.Length);
                if(!string.IsNullOrEmpty(parsedDirectory) && parsedDirectory != "Crashes" && parsedDirectory != "Unity")
                    data.name.Add(parsedDirectory);
            }

            // activeProfile was just reset to empty, so this normally falls through to the newest
            // profile and writes it as active, or gives null when no profiles exist.
            data.activeProfile = GetActiveProfileName();
        }

        /// <summary>
        /// Creates the directory if it is absent and returns its full path. Callers pass this path
        /// on when loading or creating a player.
        /// </summary>
        public string SaveProfile(string new_name)
        {
            string newName = savePath + new_name;
            global::System.IO.Directory.CreateDirectory(newName);
            return newName;
        }

        public void SetActiveProfile(string name)
        {
            data.activeProfile = name;
            global::System.IO.File.WriteAllText(savePath + "profiles", JsonUtility.ToJson(data));
        }

        public string GetActiveProfileName()
        {
            // A stored name that no longer matches a directory falls through to the first (newest)
            // profile.
            if(data.name.Contains(data.activeProfile))
            {
                return data.activeProfile;
            }
            if(data.name.Count > 0)
            {
                SetActiveProfile(data.name[0]);
                return data.name[0];
            }
            return null;
        }

        public void DeleteProfile(string name)
        {
            string path = savePath + name;
            // An empty name would make the path savePath itself. Deletion therefore also requires
            // ArrayUtils.IsNullOrEmpty(name) to be false, and it is recursive.
            if(global::System.IO.Directory.Exists(path) && !ArrayUtils.IsNullOrEmpty(name))
            {
                global::System.IO.Directory.Delete(path, true);
            } else
            {
                Debug.Log("Player was not deleted");
            }
            // Rescans in both branches, so the name list and the active profile match the disk
            // afterwards.
            Load();
        }

    }
    #endregion
}
