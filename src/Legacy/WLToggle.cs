/*
 * A clickable on/off toggle that shows its target image only while on and raises OnStateChange on
 * every assignment, even an unchanged one. When a group owns it, a click cannot turn it off, and
 * the group sets its initial state instead of the default.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WLToggle : MonoBehaviour, IPointerDownHandler
{
    [SerializeField]
    private Image _targetImage;
    [SerializeField]
    private bool _defaultState;
    private bool _isOn;

    public bool interactable = true;
    public WLToggleGroup group;

    public event Action<WLToggle, bool> OnStateChange;

    public bool IsOn
    {
        get { return _isOn; }
        set
        {
            _isOn = value;

            if (_targetImage)
            {
                _targetImage.enabled = _isOn;
            }

            if (OnStateChange != null)
            {
                OnStateChange(this, _isOn);
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }

        // Inside a group, an already-on toggle ignores clicks, so a click cannot deselect it.
        if (group && _isOn)
        {
            return;
        }

        this.IsOn = !this.IsOn;
    }

    protected void Awake()
    {
        if (group)
        {
            return;
        }

        IsOn = _defaultState;
    }
}
