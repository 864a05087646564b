// Stand-in for the Unity engine's video module (UnityEngine.Video.VideoPlayer), written from the
// game's calls. Nothing is decoded or shown: there are no video files, so a video started with
// Play runs for a fixed length of real time, then stops and raises loopPointReached, as the end
// of a video does.
namespace UnityEngine.Video
{
	public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

	public class VideoPlayer : MonoBehaviour
	{
		/// <summary>The length, in seconds, of every video.</summary>
		public const float DefaultVideoLength = 3f;

		public delegate void EventHandler(VideoPlayer source);
		public event EventHandler loopPointReached;

		public string url { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; }

		AudioSource m_TargetAudioSource;
		bool m_Playing;
		float m_Time;

		public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
		{
			m_TargetAudioSource = source;
		}

		/// <summary>Goes on from where it was, or from the start after the video ended or stopped.</summary>
		public void Play()
		{
			m_Playing = true;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Time = 0f;
		}

		void Update()
		{
			if (!m_Playing)
			{
				return;
			}
			m_Time += Time.unscaledDeltaTime;
			if (m_Time >= DefaultVideoLength)
			{
				m_Playing = false;
				m_Time = 0f;
				loopPointReached?.Invoke(this);
			}
		}
	}
}
