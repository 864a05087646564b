/*
 * Writes this object's Euler rotation into a TextMesh every frame and resets the text's world
 * rotation to zero so that it stays upright.
 */
using UnityEngine;

namespace Garvador.System {
	public class CADebugPos : MonoBehaviour {
		public TextMesh textMesh;
		private Transform uTransform;

		private Transform uTransformText;
		// Use this for initialization
		void Start () {
			uTransform = GetComponent<Transform>();
			// textMesh must be assigned before Start.
			uTransformText = textMesh.gameObject.GetComponent<Transform>();
		}
		
		// Update is called once per frame
		void Update () {
			Vector3 rotation = uTransform.eulerAngles;
			textMesh.text = "r: " + rotation.x + " " + rotation.y + " " + rotation.z;
			uTransformText.eulerAngles = Vector3.zero;
		}
	}
	
}
