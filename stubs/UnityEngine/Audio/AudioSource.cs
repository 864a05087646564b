// Stand-in for the Unity engine's audio source (UnityEngine.AudioSource), written from the game's
// calls: it keeps what is set on it and plays nothing. A clip started with Play counts as playing
// for its length in real time (the engine's audio ignores Time.timeScale), or until stopped when
// it loops.
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		bool m_Playing;
		float m_PlayedAt;

		public bool isPlaying
		{
			get
			{
				if (!m_Playing)
				{
					return false;
				}
				if (clip == null || !loop && Time.unscaledTime >= m_PlayedAt + clip.length)
				{
					m_Playing = false;
				}
				return m_Playing;
			}
		}

		/// <summary>Plays the clip from its start; with no clip nothing plays.</summary>
		public void Play()
		{
			m_Playing = clip != null;
			m_PlayedAt = Time.unscaledTime;
		}

		/// <summary>Plays over whatever is playing; it does not change <see cref="isPlaying"/>.</summary>
		public void PlayOneShot(AudioClip clip)
		{
			if (clip == null)
			{
				Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
			}
		}
	}
}
