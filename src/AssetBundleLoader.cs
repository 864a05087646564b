/*
 * Loads the sound asset bundle from the streaming assets folder and turns every asset path into a
 * tree of Element nodes under rootElement. Each node is also indexed in mapElements by its
 * slash-joined path, so GetElements can find any folder or asset directly. Start keeps the first
 * instance as the static singleton and destroys any later copy. GetElements only finds anything
 * after LoadSoundAssetBundle has run.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class AssetBundleLoader : MonoBehaviour {

	public class Element {
		public string name;
		public string fullName;
		public List<Element> childs = new List<Element>();
		public Dictionary<string, Element> maps = new Dictionary<string, Element>();
	}

	public static AssetBundleLoader me;
	public AssetBundle assetBundle;
	public Element rootElement = new Element();

	public Dictionary<string, Element> mapElements = new Dictionary<string, Element>();

	void Start () {

		if (!me) {
			me = this;
			DontDestroyOnLoad(gameObject);
		}else {
			Destroy(gameObject);
		}
	}

	public void LoadSoundAssetBundle () {

		string path = Application.streamingAssetsPath + "/AssetBundles/soundsbundle";

		assetBundle = AssetBundle.LoadFromFile(path);

		var paths = assetBundle.GetAllAssetNames();
		for (int i = 0; i < paths.Length; i++) {
			var splitedpath = paths[i].Split('/');
			// Starting at level 1 skips the first path segment, so "assets/sounds/hit.wav"
			// produces the nodes "sounds" and "sounds/hit.wav".
			RecourcePushElement(splitedpath, 1, string.Empty, rootElement);
		}
	}

	public Element GetElements(string _fullPath) {
		Element res = null;
		// The lookup key is lowercased first; a missing path is logged and returns null.
		_fullPath = _fullPath.ToLower();
		if (!mapElements.TryGetValue(_fullPath, out res)) {
			Debug.Log("dont found " + _fullPath);
		}
		return res;
	}
	void RecourcePushElement (string[] _splitedPath, int _level, string _currentPath, Element _parent) {
		string currentName = _splitedPath[_level];
		Element createdElement;

		// An existing child is reused, so paths that share a prefix share one branch and each full
		// path is registered once.
		if (!_parent.maps.TryGetValue(currentName, out createdElement)) {
			
			createdElement = new Element ();

			_parent.childs.Add(createdElement);
			_parent.maps[currentName] = createdElement;
			createdElement.name = currentName;
			if (string.Empty == _currentPath) {
				createdElement.fullName = _splitedPath[_level];
			}else {
				createdElement.fullName = _currentPath + "/" + _splitedPath[_level];
			}
			mapElements[createdElement.fullName] = createdElement;
		}
		_level++;

		// Recursion stops after the last segment, so the deepest node of each path is the asset
		// itself.
		if (_level < _splitedPath.Length) {
			RecourcePushElement(_splitedPath, _level, createdElement.fullName, createdElement);
		}
	}
}
