/*
 * A ContentSizeFitter variant that can cap its size. Per axis, it sizes the RectTransform to the
 * min or preferred layout size. With needBorder set, it instead uses the preferred size limited by
 * prefferedSize on that axis. The layout system calls SetLayoutHorizontal and then
 * SetLayoutVertical. Changes to settings, enabling, or dimension changes mark the layout for
 * rebuild.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[AddComponentMenu("Layout/Custom Content Size Fitter", 141), ExecuteInEditMode, RequireComponent(typeof(RectTransform))]
	public class CustomContentSizeFitter : UIBehaviour, ILayoutSelfController, ILayoutController
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		[SerializeField] protected FitMode m_HorizontalFit;

		[SerializeField] protected FitMode m_VerticalFit;

		[NonSerialized] private RectTransform m_Rect;

		private DrivenRectTransformTracker m_Tracker;

		/// <summary>
		/// Per-axis cap used only with needBorder. A 0 on an axis means no cap there.
		/// </summary>
		public Vector2 prefferedSize;

		public bool needBorder;

		protected CustomContentSizeFitter()
		{
		}

		public FitMode horizontalFit
		{
			get { return this.m_HorizontalFit; }
			set
			{
				// The setters mark dirty only when the value actually changes.
				if (value != this.m_HorizontalFit)
				{
					this.m_HorizontalFit = value;
					this.SetDirty();
				}
			}
		}

		public FitMode verticalFit
		{
			get { return this.m_VerticalFit; }
			set
			{
				if (value != this.m_VerticalFit)
				{
					this.m_VerticalFit = value;
					this.SetDirty();
				}
			}
		}

		private RectTransform rectTransform
		{
			get
			{
				if (this.m_Rect == null)
				{
					this.m_Rect = base.GetComponent<RectTransform>();
				}

				return this.m_Rect;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.SetDirty();
		}

		protected override void OnDisable()
		{
			// Clearing the tracker frees the sizeDelta it drove, and the rebuild lets parent
			// layouts react.
			this.m_Tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(this.rectTransform);
			base.OnDisable();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			this.SetDirty();
		}
		private void HandleSelfFittingAlongAxis(int axis)
		{
			// Axis 0 is horizontal and 1 is vertical, matching the RectTransform.Axis cast used
			// below.
			FitMode fitting = (axis != 0) ? this.verticalFit : this.horizontalFit;
			if (fitting == FitMode.Unconstrained)
			{
				// Unconstrained drives nothing and leaves the current size.
				this.m_Tracker.Add(this, this.rectTransform, DrivenTransformProperties.None);
				return;
			}
			this.m_Tracker.Add(this, this.rectTransform, (axis != 0)
				? DrivenTransformProperties.SizeDeltaY
				: DrivenTransformProperties.SizeDeltaX);
			bool bySibilingUI = false;
			if (needBorder)
			{
				// m_Rect is read directly. The rectTransform getter used just above has already
				// filled it.
				float borderValue = LayoutUtility.GetPreferredSize(m_Rect, axis);
				float defaultValue = axis == 0 ? prefferedSize.x : prefferedSize.y;
				if (defaultValue == 0)
				{
					bySibilingUI = true;
				}
				else
				{
					// The capped size is the smaller of preferred and cap. This applies in MinSize
					// mode too. With a preferred width of 300 and a cap of 200, the result is 200.
					// With a preferred width of 150, it is 150.
					rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, borderValue > defaultValue ? defaultValue : borderValue);
				}
			}

			// Covers the normal case and the fallback when the cap on this axis is 0.
			if (!needBorder || bySibilingUI)
			{
				if (fitting == FitMode.MinSize)
				{
					rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis,
						LayoutUtility.GetMinSize(this.m_Rect, axis));
				}
				else
				{
					rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis,
						LayoutUtility.GetPreferredSize(this.m_Rect, axis));
				}
			}
		}

		public virtual void SetLayoutHorizontal()
		{
			// Clearing happens only here, before the vertical pass, so the driven properties of
			// both axes stay registered together.
			this.m_Tracker.Clear();
			this.HandleSelfFittingAlongAxis(0);
		}

		public virtual void SetLayoutVertical()
		{
			this.HandleSelfFittingAlongAxis(1);
		}

		protected void SetDirty()
		{
			// Inactive fitters skip the rebuild request. OnEnable marks them again.
			if (!this.IsActive())
			{
				return;
			}
			LayoutRebuilder.MarkLayoutForRebuild(this.rectTransform);
		}
	}
}
