/*
 * On completion, passes the target usable's name to every fired ActionOrderAction in the scene,
 * then runs base completion.
 */
using UnityEngine;

public class ActionMakeAction : Action
{
	public override void OnComplete()
	{
		ActionOrderAction[] array = Object.FindObjectsOfType<ActionOrderAction>();
		foreach (ActionOrderAction actionOrderAction in array)
		{
			if (actionOrderAction.IsActionFired())
			{
				actionOrderAction.DoAction(targetUsable.name);
			}
		}
		base.OnComplete();
	}
}
