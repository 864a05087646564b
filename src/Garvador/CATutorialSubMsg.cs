/*
 * Holds references to an Image and a Text; it has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garvador
{
	public class CATutorialSubMsg : MonoBehaviour
	{
		public Image image;
		public Text text;
	}
}
