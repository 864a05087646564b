/*
 * Drives one slot in a scrolling unit list: SetTarget fills it with a unit sprite, optionally over
 * a background, and enables clicking, hover and the hint, while SetPlace turns it into an inert
 * placeholder. The stored header and description are returned through the GetHintHeader and
 * GetHintDesc overrides, and shouldHint reports whether a hint is wanted.
 */
using UnityEngine;
using UnityEngine.UI;

using Iratus.GameMenu;

namespace Garvador
{
public class UnitInScroll : AHintable
{
  public Image bg;
  public Image mainImage;
  public Image hightlightedImage;
  public MouseOverScript mouseOverScript;
  public Button button;

  string header;
  string desc;
  private bool _shouldHint;
  public override bool shouldHint => _shouldHint;

  public void ChangeHint(bool need, string desc, string header)
  {
    _shouldHint = need; this.desc = desc; this.header = header;
  }

  public void SetPlace(Sprite sprite)
  {
    bg.sprite = sprite;
    hightlightedImage.enabled = false;
    button.interactable = false;
    mouseOverScript.enabled = false;
    mainImage.enabled = false;
    _shouldHint = false;
    GetComponent<LockCell>().CheckLock(false);
  }

  public void SetTarget(Sprite sprite, bool needHint, Sprite bgSprite = null, string header = "", string desc = "", bool needChains = false) {
    if (sprite == null)
    {
      // When no background sprite is given the placeholder sprite is taken from another UnitInScroll found in
      // the scene.
      Sprite tempSprite = bgSprite == null ? FindObjectOfType<UnitInScroll>().mainImage.sprite : bgSprite;
      SetPlace(tempSprite);
      return;
    }
    // Without a background, the unit sprite itself is drawn as the background and the separate
    // main image is hidden.
    if (bgSprite == null)            
    {
      bg.sprite = sprite;
      mainImage.enabled = false;
    } else
    {
      mainImage.enabled = true;
      bg.sprite = bgSprite;
      mainImage.sprite = sprite;
    }

    hightlightedImage.sprite = sprite;
    button.interactable = true;
    mouseOverScript.enabled = true;
    SetCraftable(true);
    _shouldHint = needHint;
    this.header = header;
    this.desc = desc;
    // needChains is passed on to LockCell, which SetPlace always calls with false.
    GetComponent<LockCell>().CheckLock(needChains);
  }

  public void SetCraftable(bool isCraftable)
  {
    // Slots that are not craftable are tinted dark grey (0.2) on all three images.
    Color c = isCraftable ? Color.white : new Color(0.2f, 0.2f, 0.2f);
    hightlightedImage.color = mainImage.color = bg.color = c;
  }

  protected override string GetHintHeader()
  {
    return header;
  }

  protected override string GetHintDesc()
  {
    return desc;
  }
}
}
