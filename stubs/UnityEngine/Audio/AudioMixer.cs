// Stand-in for the Unity engine's audio mixer module (UnityEngine.Audio: AudioMixer,
// AudioMixerGroup, AudioMixerSnapshot), written from the game's calls. Nothing is mixed: a mixer
// keeps the parameter values set on it; there is no mixer asset, so a snapshot or group is made
// the first time it is asked for by name.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, AudioMixerSnapshot> m_Snapshots = new Dictionary<string, AudioMixerSnapshot>();
		readonly Dictionary<string, AudioMixerGroup> m_Groups = new Dictionary<string, AudioMixerGroup>();

		public bool SetFloat(string name, float value)
		{
			m_Floats[name] = value;
			return true;
		}

		/// <summary>False, and 0, for a parameter that was never set.</summary>
		public bool GetFloat(string name, out float value)
		{
			return m_Floats.TryGetValue(name, out value);
		}

		public AudioMixerSnapshot FindSnapshot(string name)
		{
			if (!m_Snapshots.TryGetValue(name, out var snapshot))
			{
				snapshot = new AudioMixerSnapshot(this) { name = name };
				m_Snapshots[name] = snapshot;
			}
			return snapshot;
		}

		/// <summary>The group at that path (its name is the last part), the way the game's objects
		/// are given their output group.</summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			if (!m_Groups.TryGetValue(subPath, out var group))
			{
				group = new AudioMixerGroup(this) { name = subPath.Substring(subPath.LastIndexOf('/') + 1) };
				m_Groups[subPath] = group;
			}
			return new[] { group };
		}
	}

	public class AudioMixerGroup : Object
	{
		readonly AudioMixer m_Mixer;

		internal AudioMixerGroup(AudioMixer mixer)
		{
			m_Mixer = mixer;
		}

		public AudioMixer audioMixer => m_Mixer;
	}

	public class AudioMixerSnapshot : Object
	{
		readonly AudioMixer m_Mixer;

		internal AudioMixerSnapshot(AudioMixer mixer)
		{
			m_Mixer = mixer;
		}

		public AudioMixer audioMixer => m_Mixer;

		/// <summary>Nothing is mixed, so there is nothing to blend.</summary>
		public void TransitionTo(float timeToReach)
		{
		}
	}
}
