// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: the layout interfaces.
namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();

		void CalculateLayoutInputVertical();

		float minWidth { get; }

		float preferredWidth { get; }

		float minHeight { get; }

		float preferredHeight { get; }

		int layoutPriority { get; }
	}

	public interface ILayoutController
	{
		void SetLayoutHorizontal();

		void SetLayoutVertical();
	}

	public interface ILayoutGroup : ILayoutController
	{
	}

	public interface ILayoutSelfController : ILayoutController
	{
	}
}
