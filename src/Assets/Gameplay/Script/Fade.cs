/*
 * When the fade completes, switches the UI state machine to OnComplete and then calls Hide(0).
 */
using UnityEngine;

public class Fade : Overlay
{
    public override void OnComplete()
    {
        TMUIManager.Instance.ChangeFSMState("OnComplete");
        Hide(0);
    }
}
