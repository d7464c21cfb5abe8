/*
 * An idle action that ends on timeout, or when an action with a different id is added to a chain.
 */
using System.Linq;
using UnityEngine;

internal class ActionIdle : Action
{
	public void Start()
	{
		// The event is static, so additions on any Controllable reach this handler; OnDestroy
		// unsubscribes.
		Controllable.OnActionChainAddEv += OnAddAction;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		Controllable.OnActionChainAddEv -= OnAddAction;
	}

	public override void OnTimeout()
	{
		Object.Destroy(this);
	}

	private void OnAddAction(Usable targetUsable, ActionData actionData)
	{
		if (actionData.id != aData.id)
		{
			var actionChain = GetComponent<Controllable>()._actionChain;
			actionChain.Remove(actionChain.FirstOrDefault((action) => action.actionId == aData.id));
			// DestroyImmediate removes the component at once rather than at the end of the frame.
			Object.DestroyImmediate(this);
		}
	}
}
