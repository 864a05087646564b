// Stand-in for the Unity engine core (UnityEngine), kept with the UI stand-ins because only layout code uses it:
// the record of which RectTransform properties a layout component drives. Unity uses it for its editor only, so
// it keeps nothing here.
namespace UnityEngine
{
	[System.Flags]
	public enum DrivenTransformProperties
	{
		None = 0,
		SizeDeltaX = 1 << 12,
		SizeDeltaY = 1 << 13
	}

	public struct DrivenRectTransformTracker
	{
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
		{
		}

		public void Clear()
		{
		}
	}
}
