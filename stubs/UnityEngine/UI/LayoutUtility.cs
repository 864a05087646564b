// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: reads an object's layout sizes
// from its layout elements as Unity does (the highest priority wins; among equals, the largest value).
using System;

namespace UnityEngine.UI
{
	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis)
		{
			return axis == 0 ? GetLayoutProperty(rect, e => e.minWidth, 0) : GetLayoutProperty(rect, e => e.minHeight, 0);
		}

		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			if (axis == 0)
				return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0));
			return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));
		}

		private static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
		{
			if (rect == null)
				return 0;
			float min = defaultValue;
			int maxPriority = int.MinValue;
			foreach (ILayoutElement layoutComp in rect.GetComponents<ILayoutElement>())
			{
				Behaviour behaviour = layoutComp as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
					continue;
				int priority = layoutComp.layoutPriority;
				if (priority < maxPriority)
					continue;
				float prop = property(layoutComp);
				// A negative value means this element does not set the property.
				if (prop < 0)
					continue;
				if (priority > maxPriority)
				{
					min = prop;
					maxPriority = priority;
				}
				else if (prop > min)
				{
					min = prop;
				}
			}
			return min;
		}
	}
}
