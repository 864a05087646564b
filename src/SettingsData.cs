/*
 * Holds the persisted player settings and reads or writes them as JSON at
 * persistentDataPath/settings, returning defaults when no file exists. JsonUtility does not store
 * dictionaries, so the serialization callbacks flatten the volume map into saveArray before
 * writing and rebuild it, keyed by each entry's type, after reading.
 */
using Garvador;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[Serializable]
public class SettingsData : ISerializationCallbackReceiver {

    [NonSerialized]
    public Dictionary<CAMusicPlayer.MixerVolume, VolumeSaveData> volumeData = Enum.GetValues(typeof(CAMusicPlayer.MixerVolume)).Cast<CAMusicPlayer.MixerVolume>().ToDictionary(type => type, type => new VolumeSaveData { volume = 1f, type = type });

    [Serializable]
    public class VolumeSaveData {
        public float volume;
        public bool mute;
        public CAMusicPlayer.MixerVolume type;
    }

    [SerializeField] VolumeSaveData[] saveArray;
    static string path => Application.persistentDataPath + "/settings";
    public bool generateParty;
    public string locale;
    public bool switchSubtitlesOff;

    public static void Save (SettingsData data) {
        File.WriteAllText (path, JsonUtility.ToJson (data));
    }

    public static SettingsData Load () {
        if (File.Exists (path))
            return JsonUtility.FromJson<SettingsData> (File.ReadAllText (path));
        else return new SettingsData ();
    }

    public void OnBeforeSerialize () {
        saveArray = volumeData.Values.ToArray ();
    }

    /// <summary>
    /// Replaces the defaults with exactly the saved entries; each type may appear only once, as Add
    /// throws on a repeated key.
    /// </summary>
    public void OnAfterDeserialize () {
        volumeData.Clear ();
        foreach (var vs in saveArray)
            volumeData.Add (vs.type, vs);
    }
}
