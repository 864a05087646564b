// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: sizes its own RectTransform to
// its minimum or preferred layout size on each fitted axis.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;

		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		public FitMode horizontalFit
		{
			get { return m_HorizontalFit; }
			set { m_HorizontalFit = value; }
		}

		public FitMode verticalFit
		{
			get { return m_VerticalFit; }
			set { m_VerticalFit = value; }
		}

		private void HandleSelfFittingAlongAxis(int axis)
		{
			FitMode fitting = axis == 0 ? horizontalFit : verticalFit;
			if (fitting == FitMode.Unconstrained)
				return;
			RectTransform rect = GetComponent<RectTransform>();
			if (fitting == FitMode.MinSize)
				rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetMinSize(rect, axis));
			else
				rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetPreferredSize(rect, axis));
		}

		public virtual void SetLayoutHorizontal()
		{
			HandleSelfFittingAlongAxis(0);
		}

		public virtual void SetLayoutVertical()
		{
			HandleSelfFittingAlongAxis(1);
		}
	}
}
