// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: runs the layout passes in
// Unity's order (sizes bottom-up, then controllers top-down; horizontal, then vertical). No canvas update runs
// here, so a layout marked for rebuild waits for a ForceRebuildLayoutImmediate.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputHorizontal());
			PerformLayoutControl(layoutRoot, e => e.SetLayoutHorizontal());
			PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputVertical());
			PerformLayoutControl(layoutRoot, e => e.SetLayoutVertical());
		}

		public static void MarkLayoutForRebuild(RectTransform rect)
		{
		}

		private static List<T> Enabled<T>(RectTransform rect)
		{
			List<T> list = new List<T>();
			foreach (T c in rect.GetComponents<T>())
			{
				Behaviour behaviour = c as Behaviour;
				if (behaviour == null || behaviour.isActiveAndEnabled)
					list.Add(c);
			}
			return list;
		}

		// Children before their parents, because the parents' sizes come from the children's.
		private static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
		{
			if (rect == null)
				return;
			List<ILayoutElement> components = Enabled<ILayoutElement>(rect);
			// Without a layout element or group here the whole subtree is skipped, as in Unity.
			if (components.Count > 0 || rect.GetComponent<ILayoutGroup>() != null)
			{
				for (int i = 0; i < rect.childCount; i++)
					PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
				for (int i = 0; i < components.Count; i++)
					action(components[i]);
			}
		}

		// Parents before their children; on each object the controllers of its own size go first.
		private static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
		{
			if (rect == null)
				return;
			List<ILayoutController> components = Enabled<ILayoutController>(rect);
			if (components.Count > 0)
			{
				for (int i = 0; i < components.Count; i++)
					if (components[i] is ILayoutSelfController)
						action(components[i]);
				for (int i = 0; i < components.Count; i++)
					if (!(components[i] is ILayoutSelfController))
						action(components[i]);
				for (int i = 0; i < rect.childCount; i++)
					PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
			}
		}
	}
}
