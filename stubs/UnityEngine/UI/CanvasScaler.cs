// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: the canvas scaler, which the game
// only switches off.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
	}
}
