/*
 * Turns a UI button press into a named call on the TMLevel singleton: pressing down sends the
 * message named by function, unless the button is not interactable.
 */
using Engine.Base.UI;
using UnityEngine;
using UnityEngine.UI;

public class TMLevelButton : MonoBehaviour
{
    public string function;

    private void Awake()
    {
        Button button = GetComponent<Button>();

        if (!button.GetComponent<UnityEngine.EventSystems.EventTrigger>())
        {
            var eventTrigger = new UnityEngine.EventSystems.EventTrigger.Entry();
            eventTrigger.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;
            eventTrigger.callback.AddListener((eventData) => { OnClick(); });
            button.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>().triggers.Add(eventTrigger);
        }
    }

    public void OnClick()
    {
        if (!GetComponent<Button>().interactable)
            return;

        // SendMessage calls each method with that name on the components of the TMLevel
        // GameObject.
        Singleton<TMLevel>.Instance.SendMessage(function);
    }
}
