/*
 * Restocker state that picks the click reaction, forwards action fire and completion to the
 * Usable's FSM as OnService and timeout as OnTimeout, and turns off the slot item's collider once
 * a Gameplay or Intro timeline starts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

public class StateRestockerActivate : UsableState
{
    Stocker _stocker;
    SlotItem _slotItem;
    bool _deviceChainInProgress;

    public override void Start()
    {
        base.Start();
        _slotItem = GetComponent<Usable>().GetUsableSlotItem();
        TMLevel.OnTimelineStart += DisableSlotItemCollider;
    }

    public override void OnMouseUp()
    {
        // A timed work reaction is used only when no Controllable already has an action for this
        // Usable and no device chain is in progress; otherwise the empty reaction applies, and
        // either way reActionData is set before base.OnMouseUp runs.
        if (FindObjectsOfType<Controllable>().Where(c => c.HasActionForUsable(GetComponent<Usable>())).FirstOrDefault() == null && !_deviceChainInProgress)
        {
            reActionData = Singleton<ActionManager>.Instance["controllableStartTimer"];
            reActionData.duration = "0.7";
            reActionData.emot = "work";
        }
        else
        {
            reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
        }
        base.OnMouseUp();
    }

    public override void OnActionFire(Action action)
    {
        Usable _thisUsable = GetComponent<Usable>();
        _thisUsable.SendFSMEvent("OnService");
    }

    public override void OnActionTimeout(Action action)
    {
        GetComponent<Usable>().SendFSMEvent("OnTimeout");
    }

    public override void OnActionComplete(Action action)
    {
        GetComponent<Usable>().SendFSMEvent("OnService");
    }

    private void DisableSlotItemCollider(object sender, Hashtable args)
    {
        try
        {
            if (!args.ContainsKey("timelineType"))
            {
                return;
            }

            // Other timeline types leave the handler subscribed, while these two disable the
            // collider, tolerating its absence, and then unsubscribe so it happens only once.
            if (args["timelineType"].ToString() == "Gameplay" || args["timelineType"].ToString() == "Intro")
            {
                //if this is intro, there will be an exception
                try
                {
                    _slotItem.spriteRenderer.GetComponent<BoxCollider2D>().enabled = false;
                }
                catch
                {
                }
                TMLevel.OnTimelineStart -= this.DisableSlotItemCollider;

            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);
        }
    }
}
