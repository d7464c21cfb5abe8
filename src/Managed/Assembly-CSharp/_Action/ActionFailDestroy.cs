/*
 * Fails the level's side objective on init unless it is already completed.
 */
using UnityEngine;

public class ActionFailDestroy : ActionDestroy
{
	public override void Init(ActionData aData)
	{
		// A character with no current node is destroyed outright, and base init never runs.
		if (!base.GetComponent<Character>().GetCurrentNode())
		{
			Object.Destroy(base.gameObject);
			return;
		}
		base.Init(aData);
		if (!Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted)
		{
			Singleton<TMLevel>.Instance.sideObjective.Fail();
		}
	}
}
