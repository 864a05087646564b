/*
 * Adds a hover highlight and a click action to a sprite: pointer enter fades the toShows renderers
 * in toward 0.6 alpha, pointer exit fades them out and disables each renderer once it reaches
 * zero, and a left click plays an optional sound and invokes onClick. Setting BLOCKED keeps the
 * highlight shown whatever the pointer does until it is cleared. Update does the fading every
 * frame from needToShow.
 */
using Garvador;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class SpriteMouseOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    [Space]
    public string hoverSound;
    public string clickSound;

    [Space]
    public UnityEvent onClick;
    public SpriteRenderer[] toShows;

    public bool active = true;

    private bool blocked;
    /// <summary>
    /// Whether Update fades in (true) or out (false); set by hover and by BLOCKED.
    /// </summary>
    private bool needToShow = false;

    /// <summary>
    /// Alpha change per second, so a fade from 0 to 0.6 takes about 0.2 seconds.
    /// </summary>
    private float speed = 3;

    /// <summary>
    /// Setting true shows the highlight from zero alpha if it was hidden; setting false starts the
    /// fade-out even while the pointer is still over the sprite.
    /// </summary>
    public bool BLOCKED
    {
        get
        {
            return blocked;
        }
        set
        {
            blocked = value;

            if (!blocked)
            {
                if (needToShow)
                {
                    needToShow = false;
                }
            }
            else
            {
                if (!needToShow)
                {
                    foreach (var item in toShows)
                    {
                        item.enabled = true;
                        var c = item.color;
                        c.a = 0;
                        item.color = c;
                    }
                    needToShow = true;
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!ArrayUtils.IsNullOrEmpty(hoverSound))
            SoundManager.PlaySet(null, ISoundGiver.me.GetSound(hoverSound));

        foreach (var item in toShows)
        {
            if (!needToShow)
            {
                item.enabled = true;
                var c = item.color;
                c.a = 0;
                item.color = c;
            }
        }
        if (!needToShow)
            needToShow = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // While blocked, leaving the sprite keeps the highlight on.
        if (!blocked)
        {
            if (needToShow)
                needToShow = false;
        }
    }

    private void Update()
    {
        foreach (var item in toShows)
        {
            if (needToShow)
            {
                if (item.color.a < 0.6f)
                {
                    item.color += new Color(0, 0, 0, Time.deltaTime * speed);
                }
            }
            else
            {
                // Alpha keeps decreasing every frame while hidden, and the renderer is switched
                // off once it reaches zero.
                item.color -= new Color(0, 0, 0, Time.deltaTime * speed);
                if (item.color.a <= 0)
                    item.enabled = false;
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only a left-button release registered this frame triggers the sound and onClick.
        if (Input.GetMouseButtonUp(0))
        {

            if (!ArrayUtils.IsNullOrEmpty(clickSound))
                SoundManager.PlaySet(null, ISoundGiver.me.GetSound(clickSound));

            onClick.Invoke();
        }

    }

    public void OnPointerUp(PointerEventData eventData)
    {

    }

    public void OnPointerDown(PointerEventData eventData)
    {

    }
}
