/*
 * Keeps one GameObject per name alive across scene loads. In Start, any later object whose name is
 * already recorded destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garvador {

	public class CADontDestroy : MonoBehaviour {

		/// <summary>
		/// The static list lasts for the whole process, and names are never removed from it.
		/// </summary>
		static List<string> list = new List<string>();
		public CADontDestroy () {
		}

		// Use this for initialization
		void Start () { 
			if (list.Contains(name)) {
				Object.Destroy(gameObject);
			}else {
				Object.DontDestroyOnLoad(gameObject);
				list.Add(name);
			}
		}
	}
}
