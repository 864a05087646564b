// Stand-in for the standard assets' image effect UnityStandardAssets.ImageEffects.BlurOptimized,
// written from the game's calls: a camera component that keeps its blur settings and draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
		public float blurSize = 3.0f;
	}
}
