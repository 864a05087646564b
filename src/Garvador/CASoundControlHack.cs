using UnityEngine;

namespace Garvador {
	/// <summary>
	/// Only keeps its object alive across scenes.
	/// </summary>
	public class CASoundControlHack : MonoBehaviour  {

		public CASoundControlHack () {
		}

		void Start () {
			DontDestroyOnLoad(gameObject);
		}
		// Update is called once per frame
		void Update () {
		}
	}
}
