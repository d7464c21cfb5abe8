/*
 * If the side objective is still open, initializes and hands this action to the usable named by
 * the item field.
 */
using UnityEngine;

internal class ActionForceService : Action
{
	public override void Init(ActionData aData)
	{
		if (!Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted)
		{
			base.Init(aData);
			if (aData.item != string.Empty)
			{
				GameObject.Find(aData.item).GetComponent<Usable>().OnActionService(this);
			}
		}
	}
}
