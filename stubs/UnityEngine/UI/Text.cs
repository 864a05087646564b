// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: a text label that keeps its
// string and draws nothing.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_Text = string.Empty;

		[SerializeField] private int m_FontSize = 14;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}

		public virtual void CalculateLayoutInputHorizontal()
		{
		}

		public virtual void CalculateLayoutInputVertical()
		{
		}

		public virtual float minWidth { get { return 0; } }

		// No font is measured: a character is taken as half the font size wide, a line as the font size
		// high; the text is laid on one line per line break.
		public virtual float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in m_Text.Split('\n'))
					longest = Mathf.Max(longest, line.Length);
				return longest * m_FontSize * 0.5f;
			}
		}

		public virtual float minHeight { get { return 0; } }

		public virtual float preferredHeight
		{
			get { return m_Text.Split('\n').Length * m_FontSize; }
		}

		public virtual int layoutPriority { get { return 0; } }
	}
}
