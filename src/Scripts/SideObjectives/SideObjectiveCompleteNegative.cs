/*
 * Starts as achieved and fails when an action or state whose type full name equals action
 * completes with the value under sheetParam equal to param. While sideObjectiveCompleted is false,
 * events are ignored.
 */
using UnityEngine;
using System.Collections;

public class SideObjectiveCompleteNegative : SideObjective
{

    public SideObjectiveCompleteNegative()
        : base()
    {

    }

    public override void Start()
    {
        base.Start();
        sideObjectiveInfo.sideObjectiveCompleted = true;
    }

    public override void CheckAction(object sender, System.Collections.Hashtable args)
    {
        if (!sideObjectiveInfo.sideObjectiveCompleted)
            return;

        // Events without the sheetParam key cannot match.
        if (!args.ContainsKey(sideObjectiveInfo.sheetParam))
            return;

        // Both comparisons are exact and case-sensitive.
        if (sender.GetType().FullName == sideObjectiveInfo.action &&
            args[sideObjectiveInfo.sheetParam].ToString() == sideObjectiveInfo.param)
        {
            Fail();
        }
    }

    protected override void Init()
    {
        if (_isInit)
            return;

        base.Init();
        Action.OnActionCompleteEv += new ActionEvHandler(CheckAction);
        UsableState.OnStateCompleteEv += new ActionEvHandler(CheckAction);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Action.OnActionCompleteEv -= new ActionEvHandler(CheckAction);
        UsableState.OnStateCompleteEv -= new ActionEvHandler(CheckAction);

    }
}
