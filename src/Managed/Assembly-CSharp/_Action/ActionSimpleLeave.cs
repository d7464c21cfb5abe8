/*
 * A leave action: if the side objective is done, the character is removed; otherwise the target
 * usable is unblocked and a non-empty item is stored on the side objective.
 */
using UnityEngine;

internal class ActionSimpleLeave : ActionSimple
{
	public override void Init(ActionData aData)
	{
		if (Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		base.Init(aData);
		GetComponent<Character>().GetTargetUsable().isBlocked = false;
		if (aData.item != string.Empty)
		{
			Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.item = aData.item;
		}
	}
}
