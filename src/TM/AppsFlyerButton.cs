/*
 * Reports pointer-down presses on a Button as a static OnPress event carrying the configured name,
 * through an EventTrigger component added in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AppsFlyerButton : MonoBehaviour
{
    public static event Action<string> OnPress;

    private Button _button;

    [SerializeField]
    private string _eventName = string.Empty;

    private void Awake()
    {
        _button = GetComponent<Button>();

        EventTrigger.Entry entryDown = new EventTrigger.Entry();

        entryDown.eventID = EventTriggerType.PointerDown;

        entryDown.callback.AddListener((e) => {
            SendEvent();
        });

        _button.gameObject.AddComponent<EventTrigger>().triggers.Add(entryDown);
    }

    private void SendEvent()
    {
        // The trigger fires even on a disabled button, so interactable is checked here; with no
        // subscribers nothing is sent.
        if (_button.interactable && OnPress != null)
        {
            OnPress(_eventName);
        }
    }
}
