/*
 * Runs a poster sequence for a character tagged Helper. On completion it inserts two more poster
 * actions at chain positions 1 and 2. After one second it shows a localized side-objective line in
 * a speech bubble, which it closes three seconds later. If nothing else is queued, it then walks
 * the helper home. Init blocks the usable and strips later duplicates of this action from the
 * chain, as in ActionForceUsableComplete.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class ActionPoster : Action
{
	public override void OnComplete()
	{
		if (base.gameObject.tag == "Helper")
		{
			Bubble bubble = base.GetComponent<Bubble>();
			if (!bubble)
			{
				bubble = base.gameObject.AddComponent<Bubble>();
			}
			base.GetComponent<Controllable>().InsertToChain(1, GetActionUsable(), new ActionData(Singleton<BalanceSheet>.Instance.actionSheet["actionLookAtPoster"]));
			base.GetComponent<Controllable>().InsertToChain(2, GetActionUsable(), new ActionData(Singleton<BalanceSheet>.Instance.actionSheet["actionDiegoPoster"]));
			Utils.DelayedCall(Singleton<TMLevel>.Instance, 1f, delegate
			{
				Sheet sideObjectiveSheet = Singleton<TMLevel>.Instance["SideObjective"];
				string line = sideObjectiveSheet[sideObjectiveSheet.Keys.First()]["#id"];
				int start = Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.counter + 1;
				// This walks back from counter+1 to 1 and takes the first translation not starting
				// with '!'. For example, counter 2 tries keys ending 3, then 2, then 1. If every
				// translation starts with '!', the sheet's first #id is shown as is.
				for (int lineNumber = start; lineNumber > 0; lineNumber--)
				{
					string translated = Singleton<LangManager>.Instance[line + lineNumber];
					if (translated[0] != '!')
					{
						line = translated;
						break;
					}
				}
				bubble.AddTextBubble(line);
				Utils.DelayedCall(Singleton<TMLevel>.Instance,3f, delegate
				{
					bubble.TryDestroyCurrentBubble();
				});
			});
			// With the two inserts at 1 and 2, a count of at most 3 means nothing else follows
			// them, so the helper heads to the HelperHome node after 4 seconds.
			if (!(base.GetComponent<Controllable>()._actionChain.Count > 3))
			{
				Node home = GameObject.FindGameObjectWithTag("HelperHome").GetComponent<Usable>().nodeNPC;
				Character Diego = base.GetComponent<Character>();
				Utils.DelayedCall(home,4f, delegate
				{
					Diego.MoveToNode(home);
				});
			}
		}
		targetUsable.OnActionComplete(this);
		base.OnComplete();
	}

	public override void Init(ActionData aData)
	{
		base.Init(aData);
		if (!(base.gameObject.tag != "Helper"))
		{
			GetActionUsable().isBlocked = true;
			List<Controllable.ActionChainElement> actionChain = base.GetComponent<Controllable>()._actionChain;
			List<int> list = new List<int>();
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
			base.GetComponent<Controllable>()._actionChain = actionChain;
		}
	}
}
