// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: the group that keeps at most one
// of its toggles on (exactly one unless allowSwitchOff).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff = false;

		[System.NonSerialized] private List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff
		{
			get { return m_AllowSwitchOff; }
			set { m_AllowSwitchOff = value; }
		}

		private List<Toggle> toggles
		{
			get
			{
				if (m_Toggles == null)
					m_Toggles = new List<Toggle>();
				return m_Toggles;
			}
		}

		// As in Unity: a group that may not be all off turns its first toggle on when it starts.
		protected override void Start()
		{
			EnsureValidState();
			base.Start();
		}

		private void EnsureValidState()
		{
			if (!allowSwitchOff && !AnyTogglesOn() && toggles.Count != 0)
			{
				toggles[0].isOn = true;
				NotifyToggleOn(toggles[0]);
			}
		}

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			for (int i = 0; i < toggles.Count; i++)
			{
				if (toggles[i] == toggle)
					continue;
				if (sendCallback)
					toggles[i].isOn = false;
				else
					toggles[i].SetIsOnWithoutNotify(false);
			}
		}

		public void UnregisterToggle(Toggle toggle)
		{
			toggles.Remove(toggle);
		}

		public void RegisterToggle(Toggle toggle)
		{
			if (!toggles.Contains(toggle))
				toggles.Add(toggle);
		}

		public bool AnyTogglesOn()
		{
			return toggles.Find(x => x.isOn) != null;
		}

		public IEnumerable<Toggle> ActiveToggles()
		{
			return toggles.Where(x => x.isOn);
		}

		public void SetAllTogglesOff(bool sendCallback = true)
		{
			bool oldAllowSwitchOff = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			for (int i = 0; i < toggles.Count; i++)
			{
				if (sendCallback)
					toggles[i].isOn = false;
				else
					toggles[i].SetIsOnWithoutNotify(false);
			}
			m_AllowSwitchOff = oldAllowSwitchOff;
		}
	}
}
