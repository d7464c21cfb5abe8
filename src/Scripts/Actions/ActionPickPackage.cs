/*
 * Picks up a package. Init stops the usable's bubble fill and inserts the
 * "controllableLeavePackage" action at index 1 of the Controllable's chain. On completion, it
 * services a fired ActionDeliverPackage on the target and prunes chain entries with this action's
 * id.
 */
using UnityEngine;

public class ActionPickPackage : Action
{
	public override void Init(ActionData aData)
	{
		base.Init(aData);
		if(GetActionUsable().imageBubble)
		{
			GetActionUsable().imageBubble.StopFill();
		}
		ActionData leavePackageData = Singleton<ActionManager>.Instance["controllableLeavePackage"];
		GetComponent<Controllable>().InsertToChain(1, GetActionUsable(), leavePackageData);
	}

	public override bool CanService()
	{
		return
			base.CanService();
	}

    public override void OnComplete()
    {
        if(targetUsable == null)
        {
            return;
        }

        Action _currFired = targetUsable.GetCurrentFiredAction();
        if(_currFired && _currFired is ActionDeliverPackage)
        {
            _currFired.Service();
        }

        Controllable controllable = GetComponent<Controllable>();
        // The loop stops above index 0, so the first entry is kept even when its id matches.
        // Counting down keeps RemoveAt from shifting entries not yet visited.
        for(int i = controllable._actionChain.Count - 1; i > 0; i--)
        {
            if(controllable._actionChain[i].actionData.id == aData.id)
            {
                controllable._actionChain.RemoveAt(i);
            }
        }
        base.OnComplete();
    }
}
