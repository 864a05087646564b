/*
 * Letterboxes or pillarboxes the camera so that its viewport keeps targetAspect. It recomputes
 * only when the screen aspect changes; the initial -1 forces a setup on the first Update.
 */
using UnityEngine;

namespace Garvador.System {
	public class CACameraViewportToTargetAspect : MonoBehaviour {

		public Camera uCamera;
		public float targetAspect = 1.7777778f;

		private float setupForAspect = -1.0f;
		// Use this for initialization
		void Start () {
			if (null == uCamera) {
				uCamera = GetComponent<Camera> ();
			}
		}

		void Setup (float _screenAspect) {

			// On a 4:3 screen, 1.333/1.778 = 0.75, so the viewport is 0.75 high with y = 0.125. On
			// a 2.333 screen, the width is 0.762 with x = 0.119.
			float aspectPower = _screenAspect / targetAspect;

			if (aspectPower <= 1.0f) {
				Rect r = new Rect ( 0.0f, (1.0f - aspectPower) * 0.5f, 1.0f, aspectPower);
				uCamera.rect = r;
			}else {
				float tileSizeX = targetAspect / _screenAspect; 
				Rect r = new Rect ((1.0f - tileSizeX) * 0.5f, 0.0f, tileSizeX, 1.0f);
				uCamera.rect = r;
			}
		}

		void Update () {
			float screenAspect = (float)Screen.width / (float)Screen.height;
			if (screenAspect != setupForAspect) {
				setupForAspect = screenAspect;
				Setup(screenAspect);
			}
		}
	}
	
}
