// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: the base of the controls a user
// can operate, with its interactable state and colour tints (kept, not shown).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		[SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

		[SerializeField] private bool m_Interactable = true;

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		// No CanvasGroup is used by the game, so only the control's own flag counts.
		public virtual bool IsInteractable()
		{
			return m_Interactable;
		}

		public virtual void Select()
		{
			if (EventSystem.current == null)
				return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	[System.Serializable]
	public struct ColorBlock
	{
		[SerializeField] private Color m_NormalColor;

		[SerializeField] private Color m_HighlightedColor;

		[SerializeField] private Color m_PressedColor;

		public Color normalColor
		{
			get { return m_NormalColor; }
			set { m_NormalColor = value; }
		}

		public Color highlightedColor
		{
			get { return m_HighlightedColor; }
			set { m_HighlightedColor = value; }
		}

		public Color pressedColor
		{
			get { return m_PressedColor; }
			set { m_PressedColor = value; }
		}

		// Unity's defaults.
		public static ColorBlock defaultColorBlock
		{
			get
			{
				ColorBlock c = new ColorBlock();
				c.m_NormalColor = new Color(1f, 1f, 1f, 1f);
				c.m_HighlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f);
				c.m_PressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f);
				return c;
			}
		}
	}
}
