/*
 * Lists the active profile's autosave folders as buttons, newest first, and loads the one chosen.
 * CAAutoSaveMenu.Start scans savePath/profile/Autosave and sorts its subfolders by last write
 * time. It clones btnPrototype for each folder and passes the folder's short name and full path to
 * CAAutoSaveBtn.Setup. Pressing the button loads that path into GLOBAL and opens the main scene.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Garvador
{
	public class CAAutoSaveBtn : MonoBehaviour
	{
		public Text						text;
		public string					file;
		public void Setup(Transform _parent, string _name, string _file)
		{
			this.gameObject.SetActive(true);
			transform.SetParent(_parent);
			transform.localEulerAngles = Vector3.zero;
			transform.localPosition = Vector3.one;
			this.text.text = _name;
			file = _file;
		}
		public void OnBtn()
		{
			// The player is loaded before the scene switch, and autoSaveOff is set so its saves
			// go to the loaded folder only, with no new autosaves.
			GLOBAL.Instance.LoadPlayer(file);
			GameData.autoSaveOff = true;
			SceneManager.LoadScene ("main");
		}
	}

	public class CAAutoSaveMenu : MonoBehaviour
	{
		public static CAAutoSaveMenu me;
		public GameObject			btnPrototype;
		public Toggle				toggleDontSaveNow;
		public Transform			content;
		void Start()
		{
			me = this;
			string activeProfileName = ProfilesData.Instance().GetActiveProfileName();
			string savePath = ProfilesData.Instance().savePath;
			string path = savePath + "/" + activeProfileName + "/Autosave";
			Debug.Log("Active Profile " + activeProfileName);
			List<KeyValuePair<string, DateTime>> tempList = new List<KeyValuePair<string, DateTime>>();
			// Directory.GetDirectories throws if the Autosave folder does not exist, so the
			// profile folder layout must already be there.
			string[] dirList = Directory.GetDirectories(path);
			for (int i = 0; i < dirList.Length; i++)
			{
				tempList.Add(new KeyValuePair<string,DateTime>(dirList[i], Directory.GetLastWriteTime(dirList[i])));
			}
			// The comparer compares pair2 against pair1, which sorts newest first.
			tempList.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));
			foreach (KeyValuePair<string, DateTime> dir in tempList)
			{
				// The base path plus one separator is cut off to leave the folder name, so path +
				// "/slot" becomes "slot".
				string fileName = dir.Key.Substring(path.Length + 1);
				GameObject btn = Instantiate(btnPrototype);
				CAAutoSaveBtn btnScript = btn.GetComponent<CAAutoSaveBtn>();
				btnScript.Setup(content, fileName, dir.Key);
			}
		}
		public void OnBtnExit()
		{
			SceneManager.LoadScene ("LoadingMenu");
		}
	}
}
