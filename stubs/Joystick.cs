// Stand-in for the joystick asset's base class (Joystick): a finger on the background tilts the
// stick; a drag of HandleRange pixels from the background's centre is full tilt.
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public RectTransform background;
    public RectTransform handle;
    public float HandleRange = 100f;
    public Vector2 input = Vector2.zero;

    public float Horizontal { get { return input.x; } }
    public float Vertical { get { return input.y; } }

    protected virtual void Start()
    {
        input = Vector2.zero;
        handle.anchoredPosition = Vector2.zero;
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        input = (eventData.position - background.anchoredPosition) / HandleRange;
        if (input.magnitude > 1f)
        {
            input = input.normalized;
        }
        handle.anchoredPosition = input * HandleRange;
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        input = Vector2.zero;
        handle.anchoredPosition = Vector2.zero;
    }

    /// <summary>The stand-in's canvas space is the screen's, in pixels.</summary>
    protected Vector2 ScreenPointToAnchoredPosition(Vector2 screenPosition)
    {
        return screenPosition;
    }
}
