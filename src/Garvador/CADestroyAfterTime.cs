using UnityEngine;

namespace Garvador {
	
	/// <summary>
	/// Destroys its object once timeLifeLeft, in seconds, runs out.
	/// </summary>
	public class CADestroyAfterTime : MonoBehaviour {
		
		public float timeLifeLeft = 3f;
		
		// Update is called once per frame
		void Update () {
			timeLifeLeft -= Time.smoothDeltaTime;
			if (timeLifeLeft <= 0f) {
				Object.Destroy( gameObject );
			}
		}
	}
}
