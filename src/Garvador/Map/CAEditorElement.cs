/*
 * One palette entry of the map editor: Init sizes its image at 25 pixels per map cell, so a 3×2
 * config gives 75×50, and picks the sprite from the Cave or Prison folder by CAMapEditor.caveSkin;
 * a click hands its index back to the editor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Garvador.System;

namespace Garvador.Map
{
  public class CAEditorElement : MonoBehaviour, IPointerClickHandler
  {
    private int myNumber;
    public void Init(int _i, MapElementConfig _cfg, Transform _parent)
    {
      myNumber = _i;

      float pixelsPerUnit = 25.0f;
      Image image = gameObject.GetComponent<Image>();
      image.sprite = Res.Instance().GetSprite("map2d/elements/sprites/" + (CAMapEditor.caveSkin ? "Cave/" : "Prison/")
        + _cfg.sid);
      RectTransform rt = image.GetComponent<RectTransform>();
      rt.sizeDelta = new Vector2(_cfg.sizeX * pixelsPerUnit, _cfg.sizeY * pixelsPerUnit);
      rt.localEulerAngles = new Vector3(0, 0, 0);
      rt.SetParent(_parent);
      // Reset after SetParent, which keeps the world-space transform, so the entry is not rescaled
      // by its new parent.
      rt.localScale = Vector3.one;

      LayoutElement le = gameObject.GetComponent<LayoutElement>();
      le.preferredWidth = rt.sizeDelta.x;
      le.preferredHeight = rt.sizeDelta.y;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      CAMapEditor.me.SelectElementConfig(myNumber);
    }
  }
}
