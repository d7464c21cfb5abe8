/*
 * Reports itself complete to its target usable when fired, and on init for the playable character
 * blocks that usable and clears later queued copies of this action from the chain.
 */
using System.Collections.Generic;

internal class ActionForceUsableComplete : Action
{
	public override void Fire()
	{
		targetUsable.OnActionComplete(this);
		base.Fire();
	}

	public override void Init(ActionData aData)
	{
		base.Init(aData);
		// The double negation means this runs only when the character's name equals the level's
		// playable character.
		if (!(GetComponent<Character>().name != Singleton<TMLevel>.Instance.playableCharacter))
		{
			GetActionUsable().isBlocked = true;
			List<Controllable.ActionChainElement> actionChain = GetComponent<Controllable>()._actionChain;
			List<int> list = new List<int>();
			// Index 0 is skipped, so only later entries are removed; indices are collected first
			// and removed back to front, so each removal doesn't shift the ones still to remove.
			for (int i = 1; i < actionChain.Count; i++)
			{
				if (actionChain[i].actionData.id == aData.id)
				{
					list.Add(i);
				}
			}
			for (int i = list.Count - 1; i >= 0; i--)
			{
				actionChain.RemoveAt(list[i]);
			}
			GetComponent<Controllable>()._actionChain = actionChain;
		}
	}
}
