// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: a one-line text field.
// Setting text runs the characters through the validator and the character limit, as Unity does, and fires
// onValueChanged when the text changes. TypeText is the one member Unity does not have: it stands in for a user
// typing into the field (see there).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		// Unity's values; the game uses these two.
		public enum ContentType
		{
			Standard = 0,
			IntegerNumber = 2
		}

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] private ContentType m_ContentType = ContentType.Standard;

		[SerializeField] private int m_CharacterLimit = 0;

		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		[NonSerialized] private OnValidateInput m_OnValidateInput;

		[SerializeField] protected string m_Text = string.Empty;

		public ContentType contentType
		{
			get { return m_ContentType; }
			set { m_ContentType = value; }
		}

		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set { m_CharacterLimit = Math.Max(0, value); }
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
			set { m_OnEndEdit = value; }
		}

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public OnValidateInput onValidateInput
		{
			get { return m_OnValidateInput; }
			set { m_OnValidateInput = value; }
		}

		public string text
		{
			get { return m_Text; }
			set { SetText(value, true); }
		}

		private void SetText(string value, bool sendCallback)
		{
			if (m_Text == value)
				return;
			if (value == null)
				value = string.Empty;
			value = value.Replace("\0", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty);
			if (m_OnValidateInput != null || m_ContentType != ContentType.Standard)
			{
				m_Text = string.Empty;
				int charactersToCheck = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
				for (int i = 0; i < charactersToCheck; ++i)
				{
					char c = ValidateChar(m_Text, m_Text.Length, value[i]);
					if (c != 0)
						m_Text += c;
				}
			}
			else
			{
				m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
			}
			if (sendCallback)
				m_OnValueChanged.Invoke(m_Text);
		}

		// onValidateInput when set, else the check of the content type; '\0' refuses the character.
		private char ValidateChar(string current, int pos, char ch)
		{
			if (m_OnValidateInput != null)
				return m_OnValidateInput(current, pos, ch);
			if (m_ContentType == ContentType.IntegerNumber)
			{
				if (pos == 0 && current.Length > 0 && current[0] == '-')
					return '\0';
				if (ch >= '0' && ch <= '9')
					return ch;
				if (ch == '-' && pos == 0)
					return ch;
				return '\0';
			}
			return ch;
		}

		/// <summary>
		/// Not a Unity member: stands in for a user who selects the field (which selects all its text, as Unity
		/// does), types s and leaves the field. Each character goes through onValidateInput (or the content
		/// type's check) and the character limit; the first one accepted replaces the old text, and each one
		/// accepted fires onValueChanged. Leaving the field fires onEndEdit with the final text. A field that is
		/// not active and interactable cannot be selected, so nothing happens.
		/// </summary>
		public void TypeText(string s)
		{
			if (!IsActive() || !IsInteractable())
				return;
			bool allSelected = true;
			foreach (char typed in s ?? string.Empty)
			{
				string current = allSelected ? string.Empty : m_Text;
				char c = ValidateChar(current, current.Length, typed);
				if (c == 0)
					continue;
				if (m_CharacterLimit > 0 && current.Length >= m_CharacterLimit)
					continue;
				allSelected = false;
				m_Text = current + c;
				m_OnValueChanged.Invoke(m_Text);
			}
			m_OnEndEdit.Invoke(m_Text);
		}
	}
}
