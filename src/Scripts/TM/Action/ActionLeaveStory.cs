/*
 * Fire completes the action at once through OnComplete and does not call the base Fire.
 */
using UnityEngine;

public class ActionLeaveStory : ActionStory
{
    public override void Init(ActionData aData)
	{
		base.Init(aData);
	}
	
	public override void Fire()
	{
        OnComplete();
    }
}
