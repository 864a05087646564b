using UnityEngine;

/// <summary>
/// Класс подгоняет родительского дэлеката к зоне видимости
/// </summary>
public class CAFitToScreen : MonoBehaviour
{
    RectTransform transform;
    Rect canvasRect;

    void Start()
    {
        transform = base.transform as RectTransform;
        UpdateRect();
    }

    void LateUpdate()
    {
        FitDelay();
    }

    void OnTransformParentChanged()
    {
        UpdateRect();
    }

    /// <summary>
    /// The visible area is at most 1920x1080 and centred in a larger canvas. Example: a 2560x1440
    /// canvas gives the rect origin (320,180) with size 1920x1080.
    /// </summary>
    void UpdateRect()
    {
        RectTransform cr = GetComponentInParent<Canvas>().transform as RectTransform;
        canvasRect = new Rect(
            Vector2.Max(cr.sizeDelta - new Vector2(1920, 1080), Vector2.zero) / 2,
            new Vector2(Mathf.Min(1920, cr.sizeDelta.x), Mathf.Min(1080, cr.sizeDelta.y))
        );
    }

    void FitDelay()
    {
        Camera cam = Camera.main;

        // получаем дельту которую нужно пройти
        var rect = transform.rect;
        // The bounds are in parent space, assuming the parent's origin matches the canvas rect's
        // coordinates.
        Vector2 min = rect.min + transform.anchoredPosition;
        Vector2 max = rect.max + transform.anchoredPosition;

        bool outside = false;
        Vector2 delta = Vector2.zero;

        // проверяем выходит наверх за все координаты
        if (max.x > canvasRect.xMax)
        {
            delta.x = canvasRect.xMax - max.x;
            outside = true;
        }
        // проверяем выходит снизу за все координаты
        else if (min.x < canvasRect.xMin)
        {
            outside = true;
            delta.x = canvasRect.xMin - min.x;
        }

        // проверяем выход верхней грани
        if (max.y > canvasRect.yMax)
        {
            delta.y = canvasRect.yMax - max.y;
            outside = true;
        }
        // проверяем выход нижней грани
        else if (min.y < canvasRect.yMin)
        {
            outside = true;
            delta.y = canvasRect.yMin - min.y;
        }

        // выход за экран хоть по какой координате
        if (outside)
        {
            transform.anchoredPosition += delta;
        }
    }
}
