/*
 * Shows or hides the object by toggling the Renderer on the same GameObject.
 */
using UnityEngine;

namespace Garvador {
	public class CADispObject : MonoBehaviour {

		public CADispObject () {

		}
		
		public void Show () {
			GetComponent<Renderer>().enabled = true;
		}
		public void Hide () {
			GetComponent<Renderer>().enabled = false;
		}
	}
}
