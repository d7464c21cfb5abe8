/*
 * Fails when an action of the configured type completes on an object whose Satisfaction level is
 * above param.
 */
using UnityEngine;
using System.Collections;

public class SideObjectiveDirectorAngry : SideObjective
{

    public SideObjectiveDirectorAngry() : base()
    {

    }

    public override void CheckAction(object sender, System.Collections.Hashtable args)
    {
        if (sender.GetType().FullName == sideObjectiveInfo.action)
        {
            // Satisfaction is read from the action's own GameObject; if there is none, nothing
            // happens.
            Satisfaction sat = (sender as Action).GetComponent<Satisfaction>();
            // The comparison is strict, so with param 3 a level of 3 passes and 4 fails.
            if (sat && sat.SatisfactionLevel > Utils.ToInt(sideObjectiveInfo.param))
            {
                Fail();
            }
        }
    }

    protected override void Init()
    {
        if (_isInit)
            return;

        base.Init();
        Action.OnActionCompleteEv += new ActionEvHandler(CheckAction);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Action.OnActionCompleteEv -= new ActionEvHandler(CheckAction);
    }
}
