// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: a scroll view; it only holds its
// scrollbar, nothing scrolls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] private Scrollbar m_VerticalScrollbar;

		public Scrollbar verticalScrollbar
		{
			get { return m_VerticalScrollbar; }
			set { m_VerticalScrollbar = value; }
		}
	}
}
