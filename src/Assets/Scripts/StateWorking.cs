/*
 * Forwards action completion to the Usable's FSM as OnService.
 */
using UnityEngine;
using System;

public class StateWorking : UsableState
{
	public override void OnActionComplete (Action action)
	{
        GetComponent<Usable>().SendFSMEvent("OnService");
    }
}
