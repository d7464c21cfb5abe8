/*
 * Table state that ignores playable characters: a non-playable character's fire sends OnService
 * and its service is treated as a timeout, while player clicks get the empty reaction.
 */
using UnityEngine;
using System;

public class StateTableRequireCustomers : UsableState
{
    /// <summary>
    /// Complete the service state if customer is presented on spot
    /// </summary>
    /// <param name="action"></param>
    public override void OnActionService(Action action)
    {
        if (action.GetComponent<Character>().characterType == Character.CharacterType.playable)
        {
            return;
        }
        // Service by a customer ends the state through the timeout handling.
        OnActionTimeout(action);
    }

    public override void OnMouseUp()
    {
        reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
        base.OnMouseUp ();
    }

    public override void OnActionFire(Action action)
    {
        if (action.GetComponent<Character>().characterType == Character.CharacterType.playable)
        {
            return;
        }
        GetComponent<Usable>().SendFSMEvent("OnService");
    }
}
