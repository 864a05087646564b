// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: a slider. value is clamped to
// minValue..maxValue and fires onValueChanged when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float m_MinValue = 0;

		[SerializeField] private float m_MaxValue = 1;

		[SerializeField] protected float m_Value;

		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		// Changing a bound clamps the value again, with its callback, as in Unity.
		public float minValue
		{
			get { return m_MinValue; }
			set
			{
				if (m_MinValue == value)
					return;
				m_MinValue = value;
				Set(m_Value, true);
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set
			{
				if (m_MaxValue == value)
					return;
				m_MaxValue = value;
				Set(m_Value, true);
			}
		}

		public virtual float value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		protected virtual void Set(float input, bool sendCallback)
		{
			float newValue = Mathf.Clamp(input, minValue, maxValue);
			if (m_Value == newValue)
				return;
			m_Value = newValue;
			if (sendCallback)
				m_OnValueChanged.Invoke(newValue);
		}
	}
}
