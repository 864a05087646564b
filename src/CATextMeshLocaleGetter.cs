/*
 * At Start, treats the TextMesh text as a localization key and replaces it with the localized
 * text, optionally sets the renderer's sorting layer and order, then removes this component.
 */
using UnityEngine;

/// <summary>
/// CATextMeshLocaleGetter class.
/// </summary>
[RequireComponent(typeof(TextMesh))]
public class CATextMeshLocaleGetter : MonoBehaviour
{
	public bool needSetSort;
	public string sortLevel;
	public int sortOrder;

	void Start()
	{
		TextMesh text = GetComponent<TextMesh>();
		text.text = Garvador.System.LocKit.Get(text.text).text;
		if (needSetSort)
		{
			Renderer r = GetComponent<Renderer>();
			r.sortingLayerName = sortLevel;
			r.sortingOrder = sortOrder;
		}
		Destroy(this);
	}
}
