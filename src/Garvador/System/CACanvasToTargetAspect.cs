/*
 * Sets the canvas scaleFactor from the screen size relative to targetWidth by targetHeight, and
 * runs in edit mode too. Any CanvasScaler on the same object is disabled so that it cannot
 * override the factor. A screen narrower than the target aspect scales by width, a wider one by
 * height, so the whole reference area stays visible.
 */
using UnityEngine;


namespace Garvador.System {
	[ExecuteInEditMode]
	public class CACanvasToTargetAspect : MonoBehaviour {

		public Canvas canvas;

		private float targetAspect;

		public float targetWidth = 1920;

		public float targetHeight = 1080;

		public float pixelPerUnit = 100;

		private float setupForAspect = -1.0f;
		// Use this for initialization
		void Start () { 
			// targetAspect is computed once here; later edits to targetWidth or targetHeight do
			// not change it.
			targetAspect = targetWidth/ targetHeight;
			
			if (null == canvas) {
				canvas = GetComponent<Canvas> ();
			}

			var cs = GetComponent<UnityEngine.UI.CanvasScaler>();
			if (null != cs) {
				cs.enabled = false;
			}
		}

		void Setup (float _screenAspect) {

			Vector2 curSize = new Vector2(Screen.width, Screen.height);

			float portionWidth = curSize.x / targetWidth;
			float protionHeight = curSize.y / targetHeight;

			float aspectPower = _screenAspect / targetAspect;
			float s = 1.0f;
			if (aspectPower <= 1.0f) {
				
				// Log base 2 followed by Pow base 2 gives back the plain ratio, so a screen 1280
				// wide gives 1280/1920 = 0.667.
				float k = Mathf.Log (portionWidth, 2.0f);
				s = Mathf.Pow(2.0f, k);
			}else {
				float k = Mathf.Log (protionHeight, 2.0f);
				s = Mathf.Pow(2.0f, k);
			}
			canvas.scaleFactor = s;
			canvas.referencePixelsPerUnit = pixelPerUnit;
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
