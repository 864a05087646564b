// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: the canvas raycaster, which the
// game only switches on and off; nothing is raycast here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : UIBehaviour
	{
	}
}
