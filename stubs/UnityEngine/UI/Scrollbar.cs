// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: a scrollbar. value is kept within
// 0..1; a change of it fires onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float m_Value;

		[SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

		public float value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		public ScrollEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		private void Set(float input, bool sendCallback)
		{
			float currentValue = m_Value;
			m_Value = Mathf.Clamp01(input);
			if (currentValue == m_Value)
				return;
			if (sendCallback)
				m_OnValueChanged.Invoke(m_Value);
		}
	}
}
