// Stand-in for Unity's EventSystems module (UnityEngine.EventSystems), written from the game's calls: the data handed to event handlers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		private readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		// The objects under the pointer, as Unity's input module fills it from its raycasts; here whoever
		// sends the event fills it.
		public List<GameObject> hovered = new List<GameObject>();

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }

		public int clickCount { get; set; }

		public bool dragging { get; set; }

		public Vector2 scrollDelta { get; set; }
	}
}
