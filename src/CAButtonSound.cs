/*
 * Plays the sound set named by soundSid when a pointer presses this object, unless soundSid is
 * empty or the Button found in Start is not interactable.
 */
using Garvador;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CAButtonSound : MonoBehaviour, IPointerDownHandler
{
    public string soundSid = "ui_button_click_generic";
	
	Button button;

	void Start()
	{
		button = GetComponent<Button>();
		
		// With no Button on this object, the first one among its children is used; if there is
		// none, button stays null and the interactable check is skipped.
		if (!button)
			button = GetComponentInChildren<Button>();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (ArrayUtils.IsNullOrEmpty(soundSid))
			return;
		
		if (button && !button.interactable)
			return;
		
		SoundManager.PlaySet(transform, ISoundGiver.me.GetSound(soundSid));
	}
	
	// OnPointerClick не срабатывает при выключении потока
	public void OnPointerDown()
	{
		if (ArrayUtils.IsNullOrEmpty(soundSid))
			return;
		
		if (button && !button.interactable)
			return;
		
		SoundManager.PlaySet(transform, ISoundGiver.me.GetSound(soundSid));
	}
}
