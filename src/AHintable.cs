/*
 * Base for Unity components that show a hover hint in the shared CAUiPopupInfo popup. Subclasses
 * supply the header, the description and the shouldHint gate, and may supply a sprite. UI pointer
 * events and collider mouse events both show the popup on enter and hide it on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Garvador;
using UnityEngine.UI;

public abstract class AHintable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    protected abstract string GetHintHeader();
    protected abstract string GetHintDesc();
    public abstract bool shouldHint { get; }

    protected CAUiPopupInfo popupWindow;

    /// <summary>
    /// When false, OnPointerEnter shows the sprite from GetSpriteData instead of text, so a
    /// subclass returning false must also override GetSpriteData.
    /// </summary>
    public virtual bool isText => true;

    protected virtual SpriteWithSize GetSpriteData()
    {
        return null;
    }

    protected virtual void Start()
    {
        popupWindow = CAUiPopupInfo.me;
    }

    /// <summary>
    /// Hides unconditionally, even when shouldHint kept the popup from showing.
    /// </summary>
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        popupWindow.Hide();
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (shouldHint)
        {
            if (isText)
                popupWindow.Show(GetHintDesc(), GetHintHeader());
            else
            {
                var spriteData = GetSpriteData();
                popupWindow.Show(spriteData.sprite, spriteData.size);
            }
        }
    }

    /// <summary>
    /// Collider-driven path; it always shows the text form, whatever isText returns.
    /// </summary>
    public virtual void OnMouseEnter()
    {
        if (shouldHint)
            popupWindow.Show(GetHintDesc(), GetHintHeader());
    }

    public virtual void OnMouseExit()
    {
        popupWindow.Hide();
    }

    protected class SpriteWithSize
    {
        public Sprite sprite;
        public Vector2 size;
    }
}
