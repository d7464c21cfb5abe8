/*
 * A quest form of the item request. Init reads an emot and a per-visit node target from the side
 * objective's param string. Fire requests one pick-once item still in the location or already
 * carried by the player, and a successful service awards QuestItems points. When no such item
 * exists, every Update forces the character to leave. A day-end handler, subscribed in Start and
 * removed in OnDestroy, fails the side objective if it isn't completed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class ActionRequireQuestItem : ActionRequireItem
{
	private bool forceLeave;

	private void Start()
	{
		TMLevel.OnDayEnd += FailOnDayEnd;
	}

	public override void Init(ActionData aData)
	{
		SideObjectiveInfoHolder infoHolder = GetComponent<SideObjectiveInfoHolder>();
		if (!infoHolder)
		{
			infoHolder = base.gameObject.AddComponent<SideObjectiveInfoHolder>();
		}
		// Params are comma-separated. For example, "emot happy, nodes a none b" sets emot to happy
		// and gives the targets a, none and b.
		string[] pars = Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.param.Split(',');
		string emotParam = pars.FirstOrDefault((string par) => par.Contains("emot"));
		string nodesParam = pars.FirstOrDefault((string par) => par.Contains("nodes"));
		if (emotParam != null)
		{
			string[] emotParts = emotParam.Trim().Split(' ');
			if (emotParts.Length > 1)
			{
				aData.emot = emotParts[1];
			}
		}
		if (nodesParam != null)
		{
			// This strips the five-letter nodes keyword, and timesServed picks the target. On the
			// second visit (timesServed 1) the entry is none, so aData keeps its own target.
			string[] nodeTargets = nodesParam.Remove(nodesParam.IndexOf("nodes"), 5).Trim().Split(' ');
			if (nodeTargets.Length > infoHolder.timesServed && nodeTargets[infoHolder.timesServed] != "none")
			{
				aData.target = nodeTargets[infoHolder.timesServed];
			}
		}
		base.Init(aData);
	}

	public override void Update()
	{
		if (forceLeave)
		{
			GetComponent<Character>().ForceLeave("Exit");
		}
		else
		{
			base.Update();
		}
	}

	public override void OnService()
	{
		base.OnService();
		if (!forceLeave)
		{
			int points = Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["QuestItems"]["#value"]);
			Singleton<BonusManagerV2>.Instance.VisualizeBonus(GetComponent<Character>(), BonusManagerV2.BonusType.Points, points);
			Singleton<TMLevel>.Instance.Score += points;
		}
	}

	public override void Fire()
	{
		List<StatePickOnce> list = (from i in Utils.FindObjectsInchildrenOfTypeIncludingDeactivated<StatePickOnce>(Object.FindObjectOfType<Location>().transform)
			where i != null
			select i).ToList();
		Character player = Object.FindObjectsOfType<Character>().FirstOrDefault((Character ch) => ch.name == Singleton<TMLevel>.Instance.playableCharacter);
		// Keeps items still active in the scene, or whose slot item id the player already carries.
		list = (from item in list
			where item.gameObject.activeSelf || player.GetComponent<Inventory>().items.Contains(item.GetComponentInChildren<SlotItem>(true).itemId)
			select item).ToList();
		if (list.Count == 0)
		{
			// Returns before BaseFire, so no request is shown and Update sends the character to
			// Exit.
			forceLeave = true;
			return;
		}
		StatePickOnce statePickOnce = list[Random.Range(0, list.Count)];
		recentRequireItemList = new List<string>();
		originalRequireItemList = new List<string>();
		recentRequireItemList.Add(statePickOnce.GetComponent<Usable>().GetUsableSlotItem().itemId);
		originalRequireItemList.Add(statePickOnce.GetComponent<Usable>().GetUsableSlotItem().itemId);
		if (recentRequireItemList.Count > 0)
		{
			_imageBubble = GetComponent<Character>().GetTargetUsable().imageBubble;
			if ((bool)_imageBubble)
			{
				_imageBubble.CallBubble(this, recentRequireItemList, true);
			}
			else if (GetComponent<Bubble>() != null)
			{
				bubble = GetComponent<Bubble>().AddGroupBubble(recentRequireItemList);
			}
		}
		// This bypasses ActionRequireItem.Fire, so there is no sound, no inventory add, no
		// satisfaction meter and no achievement check.
		BaseFire();
	}

	public override void OnDestroy()
	{
		if (recentRequireItemList != null && recentRequireItemList.Count > 0)
		{
			_imageBubble = GetComponent<Character>().GetTargetUsable().imageBubble;
			if ((bool)_imageBubble)
			{
				_imageBubble.CloseBubble();
			}
			if (GetComponent<Bubble>() != null)
			{
				GetComponent<Bubble>().TryDestroyCurrentBubble();
			}
		}
		// Unsubscribing here matters because the static event would otherwise keep calling
		// FailOnDayEnd after this component is destroyed.
		TMLevel.OnDayEnd -= FailOnDayEnd;
		base.OnDestroy();
	}

	private void FailOnDayEnd()
	{
		if (!Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted)
		{
			Singleton<TMLevel>.Instance.sideObjective.Fail();
		}
	}
}
