/*
 * Makes the joystick appear where a touch starts. Depending on the always-on setting, it either
 * hides the joystick on release or keeps it visible and returns it to its starting spot.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FloatingJoystick : Joystick
{
    public Vector2 StartTransform;
    protected override void Start()
    {
        base.Start();
        // Remembered so that an always-on joystick can be put back after each drag.
        StartTransform = background.anchoredPosition;
        background.gameObject.SetActive(Singleton<Settings>.Instance.Joystick_AlwaysOn);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        background.anchoredPosition = ScreenPointToAnchoredPosition(eventData.position);
        base.OnPointerDown(eventData);
        if (!Singleton<Settings>.Instance.Joystick_AlwaysOn)
        {
            background.gameObject.SetActive(true);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        background.gameObject.SetActive(Singleton<Settings>.Instance.Joystick_AlwaysOn);
        if (Singleton<Settings>.Instance.Joystick_AlwaysOn)
        {
            background.anchoredPosition = StartTransform;
        }
    }
}
