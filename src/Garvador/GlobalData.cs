/*
 * Keeps progress across runs in one lazily created instance: the first Instance() call builds it
 * and loads the JSON save from the persistent data folder, if that file exists. It records the
 * highest finished difficulty and a stack of finished levels whose top is the latest one.
 * SetDataOnEndGame and ClearLastCompletedLevel write the file right after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
namespace Garvador
{
  [Serializable]
  public class SaveGlobalData
  {
    [Serializable]
    public class FinishedLevelsData : Stack<int>, ISerializationCallbackReceiver
    {
      // JsonUtility does not write a stack's items, so they are saved through this list, bottom first.
      [SerializeField] private List<int> levels = new List<int>();
      /// <summary>
      /// Example: pushing 3 then 5 enumerates as 5, 3; reversed, the list is [3, 5], and pushing it
      /// back in that order leaves 5 on top again.
      /// </summary>
      public void OnBeforeSerialize() { levels = new List<int>(this); levels.Reverse(); }
      public void OnAfterDeserialize() { Clear(); foreach (int level in levels) Push(level); }
    }
    public SaveData.GameDifficulty maxFinishedDifficulty;
    public FinishedLevelsData finishedLevels = new FinishedLevelsData();
  }

  public class GlobalData
  {
    static private GlobalData me;
    private string fileName = "/GlobalSave.svf";
    public SaveGlobalData data = new SaveGlobalData();
    private GlobalData()
    {
      Load();
    }

    string savePath
    {
      get
      {
        return Application.persistentDataPath;
      }
    }
    public static GlobalData Instance()
    {
      if (me== null)
      {
        me = new GlobalData();
      }
      return me;
    }
    /// <summary>
    /// Every call pushes level, or -1 if it is omitted, and then saves; difficulty only ever raises
    /// the stored maximum, compared by the enum's integer value.
    /// </summary>
    public static void SetDataOnEndGame(SaveData.GameDifficulty? difficulty, int level = -1)
    {
      if (difficulty is SaveData.GameDifficulty && (int)difficulty > (int)Instance().data.maxFinishedDifficulty)
      {
        // Here 'me' exists: the condition called Instance(). A null difficulty skips that call.
        me.data.maxFinishedDifficulty = (SaveData.GameDifficulty)difficulty;
      }
      Instance().data.finishedLevels.Push(level);
      me.Save();
    }

    public int GetLastComletedLevel()
    {
      if (data.finishedLevels.Count > 0)
      {
        return data.finishedLevels.Peek();
      }

      return 0;
    }

    public void ClearLastCompletedLevel()
    {
      // Needs at least one entry, since Stack.Pop throws InvalidOperationException on an empty
      // stack.
      data.finishedLevels.Pop();
      Save();
    }

    public void Load()
    {
      string path = savePath + fileName;
      if (File.Exists(path))
      {
        string jsonString = File.ReadAllText(path);
        data = JsonUtility.FromJson<SaveGlobalData>(jsonString);
      }
    }

    public void Save()
    {
      string jsonString = JsonUtility.ToJson(data);
      string path = savePath + fileName;
      File.WriteAllText(path, jsonString);
    }
  }
}
