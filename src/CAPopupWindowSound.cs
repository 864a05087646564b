/*
 * Plays openSoundSid's sound set each time the object is enabled and closeSoundSid's each time it
 * is disabled; an empty sid skips that sound.
 */
using Garvador;
using UnityEngine;

/// <summary>
/// CAPopupWindowSound class.
/// </summary>
public class CAPopupWindowSound : MonoBehaviour
{
	public string openSoundSid;
	public string closeSoundSid;
	
	void OnEnable()
	{
		if (ArrayUtils.IsNullOrEmpty(openSoundSid))
			return;
		
		SoundManager.PlaySet(transform, ISoundGiver.me.GetSound(openSoundSid));
	}
	
	void OnDisable()
	{
		if (ArrayUtils.IsNullOrEmpty(closeSoundSid))
			return;
		
		SoundManager.PlaySet(transform, ISoundGiver.me.GetSound(closeSoundSid));
	}

}
