/*
 * Counts combo events from ComboInARow whose current action type's full name equals action and
 * whose count equals param. The objective completes when counter reaches timesToService.
 */
using UnityEngine;
using System.Collections;

public class SideObjectiveCleanTables : SideObjective
{
	public SideObjectiveCleanTables()
        : base()
    {

    }

    public override void CheckAction(object sender, Hashtable args)
    {
        if (!isActive)
            return;

        if (sideObjectiveInfo.sideObjectiveCompleted)
            return;

        // The sender is cast with as and used directly, so only ComboInARow senders are expected;
        // the count is compared as text against param.
        if ((sender as ComboInARow).currentType.FullName == sideObjectiveInfo.action &&
                   args["count"].ToString() == sideObjectiveInfo.param)
        {
            sideObjectiveInfo.counter++;
            UpdateMeter();
        }

        // Equality is tested on every event, so completion fires exactly when the target is
        // reached.
        if (sideObjectiveInfo.counter == sideObjectiveInfo.timesToService)
        {
            OnComplete();
        }
    }

    protected override void Init()
    {
        if (_isInit)
            return;
        base.Init();
        ComboInARow.ComboInArowEv += new ActionEvHandler(CheckAction);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        ComboInARow.ComboInArowEv -= new ActionEvHandler(CheckAction);
    }
}
