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
				string text = sideObjectiveSheet[sideObjectiveSheet.Keys.First()]["#id"];
				int num = Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.counter + 1;
				for (int num2 = num; num2 > 0; num2--)
				{
					string text2 = Singleton<LangManager>.Instance[text + num2];
					if (text2[0] != '!')
					{
						text = text2;
						break;
					}
				}
				bubble.AddTextBubble(text);
				Utils.DelayedCall(Singleton<TMLevel>.Instance,3f, delegate
				{
					bubble.TryDestroyCurrentBubble();
				});
			});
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
			for (int num = list.Count - 1; num >= 0; num--)
			{
				actionChain.RemoveAt(list[num]);
			}
			base.GetComponent<Controllable>()._actionChain = actionChain;
		}
	}
}
