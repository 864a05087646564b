// Stand-in for Unity's EventSystems module (UnityEngine.EventSystems), written from the game's calls: the event system that
// holds the current selection. Nothing is drawn or raycast here, so no pointer is ever over a UI object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

		private GameObject m_CurrentSelected;

		// As in Unity: the first enabled event system.
		public static EventSystem current
		{
			get { m_EventSystems.RemoveAll(e => e == null); return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			m_CurrentSelected = selected;
		}

		public bool IsPointerOverGameObject()
		{
			return false;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			m_EventSystems.Remove(this);
			base.OnDisable();
		}
	}
}
