/*
 * Persists across scene loads and pumps GameStatistic's send queue once per frame.
 */
using UnityEngine;

namespace Garvador {
	public class TorroRenStatistic : MonoBehaviour {

		public TorroRenStatistic () {
		}
		
		void Start () {
			DontDestroyOnLoad(gameObject);
		}

		void Update () {
			GameStatistic.Instance().Update();
		}
	}
}
