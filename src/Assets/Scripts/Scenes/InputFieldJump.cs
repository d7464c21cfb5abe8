/*
 * When this object is selected and Tab is pressed, selection moves to a configured target input
 * field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
[RequireComponent(typeof(InputField))]
public class InputFieldJump : MonoBehaviour
{
    [SerializeField]
    InputField _targetField;
 
    EventSystem _eventSystem;
 
    void Awake()
    {
        // An EventSystem must be current when Awake runs, because Update reads this cached
        // reference every frame.
        _eventSystem = EventSystem.current;
    }
 
    void Update()
    {
        if (_eventSystem.currentSelectedGameObject != gameObject) return;
 
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // The selection change goes through Utils.WaitFrame instead of being made directly
            // inside this Update.
            Utils.WaitFrame(this, () =>
            {
                _eventSystem.SetSelectedGameObject(_targetField.gameObject, new BaseEventData(_eventSystem));
            });
        }
    }
}
