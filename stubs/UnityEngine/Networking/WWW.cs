// Stand-in for the Unity engine's legacy web requests (UnityEngine.WWW, WWWForm), written from the
// game's calls. No socket is ever opened: a file:// address reads the file; any other address fails
// with an error, as an unreachable server does. The request is done as soon as it is made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		readonly string m_Url;
		readonly byte[] m_Bytes;
		readonly string m_Error;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			m_Url = url;
			if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				m_Error = "Cannot resolve destination host";
				return;
			}
			string path = LocalPath(url);
			try
			{
				m_Bytes = File.ReadAllBytes(path);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
			{
				m_Error = "Cannot read file " + path;
			}
		}

		/// <summary>The path of a file:// address: "file:///" + an absolute path gives that path,
		/// on Windows a drive path too.</summary>
		static string LocalPath(string url)
		{
			string path = Uri.UnescapeDataString(url.Substring("file://".Length));
			string rest = path.TrimStart('/');
			if (rest.Length > 1 && rest[1] == ':')
			{
				return rest;
			}
			return "/" + rest;
		}

		public string url => m_Url;
		public bool isDone => true;
		public override bool keepWaiting => !isDone;
		/// <summary>Null when the request succeeded.</summary>
		public string error => m_Error;
		public string text => m_Bytes == null ? "" : Encoding.UTF8.GetString(m_Bytes);

		/// <summary>A clip named after the file; a WAV file gives its length. Null when the request failed.</summary>
		public AudioClip GetAudioClip()
		{
			if (m_Bytes == null)
			{
				return null;
			}
			AudioClip clip = new AudioClip { name = Path.GetFileNameWithoutExtension(LocalPath(m_Url)) };
			ReadWavHeader(clip);
			return clip;
		}

		/// <summary>Reads channels, frequency and length from a RIFF/WAVE header; anything else keeps the clip's defaults.</summary>
		void ReadWavHeader(AudioClip clip)
		{
			if (m_Bytes.Length < 12 || Encoding.ASCII.GetString(m_Bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(m_Bytes, 8, 4) != "WAVE")
			{
				return;
			}
			int byteRate = 0;
			for (int at = 12; at + 8 <= m_Bytes.Length; )
			{
				string id = Encoding.ASCII.GetString(m_Bytes, at, 4);
				int size = BitConverter.ToInt32(m_Bytes, at + 4);
				if (size < 0)
				{
					return;
				}
				if (id == "fmt " && at + 24 <= m_Bytes.Length)
				{
					clip.channels = BitConverter.ToInt16(m_Bytes, at + 10);
					clip.frequency = BitConverter.ToInt32(m_Bytes, at + 12);
					byteRate = BitConverter.ToInt32(m_Bytes, at + 16);
				}
				else if (id == "data" && byteRate > 0)
				{
					clip.length = (float)Math.Min(size, m_Bytes.Length - at - 8) / byteRate;
					return;
				}
				at += 8 + size + (size & 1);
			}
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}
	}
}
