/*
 * Counts service events from actions and states whose type name starts with action. An event
 * counts when its actor contains one of the listed actor names and any of its item ids contains
 * one of the listed item names, compared without case. The objective completes at timesToService.
 * param holds both lists, split by a comma, with names inside each list separated by spaces.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

class SideObjectiveServeItemsToActors : SideObjective
{
    private string[] actors;
    private string[] items;

    public SideObjectiveServeItemsToActors()
        : base()
    {

    }

    public override void CheckAction(object sender, Hashtable args)
    {
        if (sender.GetType().FullName.StartsWith(sideObjectiveInfo.action))
        {
            // Substring match, so the actor name "Bob" in param matches an actor "bobby_2".
            if (!actors.Any(actor => {
                return (args["actor"] as String).ToLower().Contains(actor.ToLower());
            }))
            {
                return;
            }
                

            // itemID is read as a list of ids, and one id containing any listed item is enough.
            if (!items.Any(item => (args["itemID"] as List<string>).Any(
                id => id.ToLower().Contains(item.ToLower()))))
            {
                return;
            }
                

            sideObjectiveInfo.counter++;
            UpdateMeter();
            if (sideObjectiveInfo.counter == sideObjectiveInfo.timesToService)
            {
                OnComplete();
            }
        }
    }

    protected override void Init()
    {
        if (_isInit)
            return;

        base.Init();

        // param must contain a comma; for example "bob ann, tea cake" gives actors bob and ann and
        // items tea and cake.
        actors = sideObjectiveInfo.param.Split(',')[0].Trim().Split(' ');
        items = sideObjectiveInfo.param.Split(',')[1].Trim().Split(' ');

        // Both subscriptions are removed again in OnDestroy.
        Action.OnActionServiceEv += CheckAction;
        UsableState.OnStateServiceEv += CheckAction;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Action.OnActionServiceEv -= CheckAction;
        UsableState.OnStateServiceEv -= CheckAction;

    }
}
