using UnityEngine;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
    /// <summary>
    /// A source and target of drag-and-drop, driven by DragAndDropController.
    /// </summary>
    public interface IDragAndDropable
    {
        /// <summary>
        /// Size of the drag window while this object's item is dragged.
        /// </summary>
        Vector2 dragWindowSize { get; }

        /// <summary>
        /// Takes the item out for dragging and shows it in dragImage; null means nothing to drag.
        /// forAnim tells a scripted move from a mouse drag.
        /// </summary>
        object GetItemForDrag(Image[] dragImage, bool forAnim);

        /// <summary>
        /// Takes the dragged object; a false return refuses it and it goes back to the source.
        /// </summary>
        bool SetItemByDrag(ref object dragObject, bool fromAnim);
    }
}
