/*
 * Counts ComboInARow events whose count equals param, whatever the action type, and completes when
 * counter reaches timesToService.
 */
using UnityEngine;
using System.Collections;

public class SideObjectiveComboInARow : SideObjective
{
    public SideObjectiveComboInARow()
        : base()
    {

    }

    protected override void Init()
    {
        if (_isInit)
            return;

        // Subscribes before base.Init, and OnDestroy unsubscribes before base.OnDestroy.
        ComboInARow.ComboInArowEv += new ActionEvHandler(CheckAction);
        base.Init();
    }

    public override void OnDestroy()
    {
        ComboInARow.ComboInArowEv -= new ActionEvHandler(CheckAction);
        base.OnDestroy();
    }

    public override void CheckAction(object sender, Hashtable args)
    {
        if (!(sender is ComboInARow))
            return;

        // Events without a count entry are skipped.
        if (args.ContainsKey("count") && args["count"].ToString() == sideObjectiveInfo.param)
        {
            sideObjectiveInfo.counter++;
            UpdateMeter();
            if (sideObjectiveInfo.counter == sideObjectiveInfo.timesToService)
            {
                OnComplete();
            }
        }
    }
}
