// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: a drop-down list. No list is
// shown; value selects an option (clamped to the options), fires onValueChanged when it changes and shows the
// option's text in captionText.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;

			public OptionData()
			{
			}

			public OptionData(string text)
			{
				this.text = text;
			}

			public string text
			{
				get { return m_Text; }
				set { m_Text = value; }
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField] private Text m_CaptionText;

		[SerializeField] private int m_Value;

		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();

		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public Text captionText
		{
			get { return m_CaptionText; }
			set { m_CaptionText = value; RefreshShownValue(); }
		}

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; RefreshShownValue(); }
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public int value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		// As in Unity: a set to the same value or on an empty list does nothing.
		private void Set(int value, bool sendCallback)
		{
			if (value == m_Value || options.Count == 0)
				return;
			m_Value = Mathf.Clamp(value, 0, options.Count - 1);
			RefreshShownValue();
			if (sendCallback)
				m_OnValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue()
		{
			if (m_CaptionText == null)
				return;
			if (options.Count > 0 && m_Value >= 0 && m_Value < options.Count)
				m_CaptionText.text = options[m_Value].text ?? string.Empty;
			else
				m_CaptionText.text = string.Empty;
		}

		public void AddOptions(List<OptionData> options)
		{
			this.options.AddRange(options);
			RefreshShownValue();
		}

		public void AddOptions(List<string> options)
		{
			for (int i = 0; i < options.Count; i++)
				this.options.Add(new OptionData(options[i]));
			RefreshShownValue();
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}
	}
}
