/*
 * On hover, moves the highlight image to this object's position plus offset and shows it, but only
 * while the object's Button is interactable. Leaving always hides the image.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuSelectItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Image test;
	public Vector2 offset;

	public void OnPointerEnter(PointerEventData eventData)
	{

		if (GetComponent<Button>().interactable)
		{
			test.transform.position = transform.position + (Vector3)offset;
			test.enabled = true;
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		test.enabled = false;
	}
}
