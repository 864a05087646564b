// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: layout groups. A group works out
// its own minimum and preferred size from its active children and its padding (and spacing), so fitters can size
// it; it does not move or resize its children.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();

		[System.NonSerialized] private List<RectTransform> m_RectChildren = new List<RectTransform>();

		private Vector2 m_TotalMinSize = Vector2.zero;

		private Vector2 m_TotalPreferredSize = Vector2.zero;

		public RectOffset padding
		{
			get { return m_Padding; }
			set { m_Padding = value; }
		}

		protected List<RectTransform> rectChildren
		{
			get
			{
				if (m_RectChildren == null)
					m_RectChildren = new List<RectTransform>();
				return m_RectChildren;
			}
		}

		public virtual void CalculateLayoutInputHorizontal()
		{
			rectChildren.Clear();
			RectTransform rect = transform as RectTransform;
			if (rect == null)
				return;
			for (int i = 0; i < rect.childCount; i++)
			{
				RectTransform child = rect.GetChild(i) as RectTransform;
				// Every active RectTransform child counts here; Unity also leaves out children
				// whose layout ignorer asks to be ignored.
				if (child != null && child.gameObject.activeInHierarchy)
					rectChildren.Add(child);
			}
		}

		public abstract void CalculateLayoutInputVertical();

		public virtual float minWidth { get { return m_TotalMinSize.x; } }

		public virtual float preferredWidth { get { return m_TotalPreferredSize.x; } }

		public virtual float minHeight { get { return m_TotalMinSize.y; } }

		public virtual float preferredHeight { get { return m_TotalPreferredSize.y; } }

		public virtual int layoutPriority { get { return 0; } }

		public abstract void SetLayoutHorizontal();

		public abstract void SetLayoutVertical();

		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, int axis)
		{
			if (axis == 0)
			{
				m_TotalMinSize.x = totalMin;
				m_TotalPreferredSize.x = totalPreferred;
			}
			else
			{
				m_TotalMinSize.y = totalMin;
				m_TotalPreferredSize.y = totalPreferred;
			}
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing = 0;

		// Along the group's own direction the children's sizes and the spacing add up; across it the largest
		// child counts.
		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			float combinedPadding = axis == 0 ? padding.left + padding.right : padding.top + padding.bottom;
			bool alongOtherAxis = isVertical ^ (axis == 1);
			float totalMin = combinedPadding;
			float totalPreferred = combinedPadding;
			for (int i = 0; i < rectChildren.Count; i++)
			{
				float min = LayoutUtility.GetMinSize(rectChildren[i], axis);
				float preferred = LayoutUtility.GetPreferredSize(rectChildren[i], axis);
				if (alongOtherAxis)
				{
					totalMin = Mathf.Max(min + combinedPadding, totalMin);
					totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
				}
				else
				{
					totalMin += min + m_Spacing;
					totalPreferred += preferred + m_Spacing;
				}
			}
			if (!alongOtherAxis && rectChildren.Count > 0)
			{
				totalMin -= m_Spacing;
				totalPreferred -= m_Spacing;
			}
			// Only the minimum and preferred totals are kept; Unity also sums the children's
			// flexible sizes here.
			SetLayoutInputForAxis(totalMin, Mathf.Max(totalMin, totalPreferred), axis);
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, true);
		}

		public override void CalculateLayoutInputVertical()
		{
			CalcAlongAxis(1, true);
		}

		/// <summary>
		/// Unity places and sizes the children along each axis in these two methods; here both
		/// bodies are empty.
		/// </summary>
		public override void SetLayoutHorizontal()
		{
		}

		public override void SetLayoutVertical()
		{
		}
	}
}
