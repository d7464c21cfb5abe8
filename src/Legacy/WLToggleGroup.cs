/*
 * Makes a list of toggles act as radio buttons, with Value holding the selected index. Setting
 * Value turns on only the matching toggle, and a toggle's state change becomes a new Value. A
 * shared suppress flag stops each path from re-entering the other while toggles change, so
 * OnValueChanged fires once per change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WLToggleGroup : MonoBehaviour
{
    [SerializeField]
    private int _value;
    private bool _suppressToggleChanges;

    [SerializeField]
    private List<WLToggle> _toggles = new List<WLToggle>();

    public event Action<int> OnValueChanged;

    public int Value
    {
        get
        {
            return _value;
        }

        set
        {
            _value = value;

            // This is reached when the toggle handler assigns Value: only the index is stored, and
            // the handler updates the toggles itself.
            if (_suppressToggleChanges)
            {
                return;
            }

            _suppressToggleChanges = true;

            try
            {
                for (int i = 0; i < _toggles.Count; i++)
                {
                    WLToggle toggle = _toggles[i];
                    // An out-of-range index, such as 5 with three toggles, leaves every toggle
                    // off.
                    toggle.IsOn = _value == i;
                }

                if (OnValueChanged != null)
                {
                    OnValueChanged.Invoke(this.Value);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                _suppressToggleChanges = false;
            }
        }
    }

    protected virtual void Awake()
    {
        _suppressToggleChanges = true;
        for (int i = 0; i < _toggles.Count; i++)
        {
            WLToggle toggle = _toggles[i];

            toggle.group = this;
            // Initial states are set before subscribing and with suppression on, so Awake raises
            // no OnValueChanged.
            toggle.IsOn = i == this.Value;
            toggle.OnStateChange += Toggle_OnStateChange;
        }
        _suppressToggleChanges = false;
    }

    protected virtual void Toggle_OnStateChange(WLToggle arg1, bool arg2)
    {
        if (_suppressToggleChanges)
        {
            return;
        }

        _suppressToggleChanges = true;

        try
        {
            for (int i = 0; i < _toggles.Count; i++)
            {
                WLToggle toggle = _toggles[i];
                if (arg1 == toggle)
                {
                    // For example, clicking index 2 of three toggles stores 2, turns toggles 0 and
                    // 1 off, then raises OnValueChanged(2).
                    Value = i;
                }
                else
                {
                    toggle.IsOn = false;
                }
            }

            if (OnValueChanged != null)
            {
                OnValueChanged.Invoke(Value);
            }
        }
        catch
        {
            throw;
        }
        finally
        {
            _suppressToggleChanges = false;
        }
    }
}
