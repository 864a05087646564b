using Garvador.System;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador
{
	/// <summary>
	/// Subtitle line of a scene's canvas for voice clips. Show does nothing in a scene without one.
	/// </summary>
	public class CAUiSubtiles : MonoBehaviour
	{
		static CAUiSubtiles me;

		public Text text;
		public float showTime = 3f;

		void Awake()
		{
			me = this;
			text.enabled = false;
		}

		/// <summary>
		/// The subtitle's LocKit key is the clip's name, the last part of the sound sid. Clips
		/// with no token (laughs, cries) and the "subtitles off" setting show nothing.
		/// </summary>
		public static void Show(string soundSid)
		{
			if (me == null || SettingsData.Load().switchSubtitlesOff)
				return;

			string sid = soundSid.Substring(soundSid.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
			LocToken token = LocKit.Get(sid, true);
			if (token == null)
				return;

			me.text.text = token.text;
			me.text.enabled = true;
			// A new line restarts the time, so each line stays showTime seconds.
			me.CancelInvoke("Hide");
			me.Invoke("Hide", me.showTime);
		}

		void Hide()
		{
			text.enabled = false;
		}
	}
}
