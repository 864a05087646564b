/*
 * Plays a Sound's clip at the parent's position, waiting for the sound's load event if it is not
 * loaded yet. Update destroys the GameObject once playback has started and the source has stopped.
 */
using UnityEngine;

namespace Garvador {
	public class CASoundReleaseOnStop : MonoBehaviour  {

		public AudioSource audioSource;
		bool startPlaySound;

		private Sound sound;

		public CASoundReleaseOnStop () {
		}

		public void Play (Transform _parent, Sound _sound) {
			sound = _sound;
			transform.position = _parent.position;
			if (_sound.loaded) {
				StartPlay ();
			}else {
				_sound.EventOnLoad += OnSoundLoaded;
			}
		}
		void StartPlay () {
			// The flag is set only here, so Update does not destroy the object while it is still
			// waiting for the sound to load.
			startPlaySound = true;
			audioSource.clip = sound.audioClip;
			audioSource.Play ();
		}
		public void OnSoundLoaded (Sound _sound) {

			StartPlay ();
		}

		void Update () {
			if (startPlaySound) {
				if (!audioSource.isPlaying) {
					UnityEngine.Object.Destroy(gameObject);
				}
			}
		}
	}
}
