/*
 * Models a character asking for a set of items. Fire resolves the configured ids into
 * originalRequireItemList and copies it into recentRequireItemList. It then shows the request in
 * the target's image bubble or a plain group bubble. DeliverRequireItem shrinks the recent list,
 * UpdateBubble redraws it, and CanService turns true once it is empty. CalculateBonusDuration
 * turns patience upgrades into a duration factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActionRequireItem : Action
{
	/// <summary>
	/// Items still outstanding. It is null until Fire runs, and CanService and UpdateBubble read
	/// it.
	/// </summary>
	public List<string> recentRequireItemList;

	public List<string> originalRequireItemList;

	protected ImageBubble _imageBubble;

	public virtual List<string> RecentRequireItemList
	{
		get
		{
			return recentRequireItemList;
		}
	}

	public virtual List<string> OriginalRequireItemList
	{
		get
		{
			return originalRequireItemList;
		}
	}

	public override void Fire()
	{
		Character character = GetComponent<Character>();
		if ((bool)character._satisfactionMetter)
		{
			character._satisfactionMetter.IsEnabled = true;
		}
		Singleton<SoundManager>.Instance.TryPlaySound("actionRequireItem");
		// Once set, this list is kept across fires. aData.item is split on whitespace, so "a b a"
		// yields three entries, duplicate included.
		if (originalRequireItemList == null)
		{
			originalRequireItemList = new List<string>(aData.item.Trim().Split());
		}
		for (int i = 0; i < originalRequireItemList.Count; i++)
		{
			// Each entry is replaced in place by a random pick from its group. codeRev 1 or lower
			// uses BalanceSheet; later revisions use the level, which also sees the whole list.
			originalRequireItemList[i] = ((TMInitManager.codeRev <= 1) ? Singleton<BalanceSheet>.Instance.RandomGroupItem(originalRequireItemList[i]) : Singleton<TMLevel>.Instance.RandomGroupItem(originalRequireItemList[i], originalRequireItemList));
		}
		recentRequireItemList = new List<string>(originalRequireItemList);
		if (recentRequireItemList.Count > 0)
		{
			_imageBubble = GetComponent<Character>().GetTargetUsable().imageBubble;
			if ((bool)_imageBubble)
			{
				_imageBubble.CallBubble(this, recentRequireItemList);
			}
			else if (GetComponent<Bubble>() != null)
			{
				bubble = GetComponent<Bubble>().AddGroupBubble(recentRequireItemList);
			}
		}
		// Any failure, such as the achievement being absent so FirstOrDefault yields null, is only
		// logged.
		try
		{
			if (!PlayerProfile.Data.Achievements.FirstOrDefault((a) => a.id == "achi_mind_reader").completed)
			{
				CheckMindReaderAchievement();
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning(ex.Message + " Something wrong happened with Achievement mind reader" + ex.StackTrace);
		}
		Inventory inventory = GetComponent<Inventory>();
		if (inventory != null)
		{
			// This runs after the mind-reader check, so the check sees the player's inventory
			// before these items are added here.
			inventory.AddItem(originalRequireItemList);
		}
		base.Fire();
		OnActionFire();
	}

	public override float CalculateBonusDuration()
	{
		float globalPatienceBonus = 0f;
		foreach (UpgradeBonusPatience upgradeBonusPatience in UnityEngine.Object.FindObjectsOfType<UpgradeBonusPatience>())
		{
			if (upgradeBonusPatience.isGlobal)
			{
				globalPatienceBonus += upgradeBonusPatience.GetBonus();
			}
		}
		// Global patience bonuses are subtracted from the usable's upgrade value. A result of
		// exactly 0 means no bonus. Anything else is floored at 0.4, capping the result at 2.5:
		// 0.5 gives 2, while 0.2 or a negative value gives 2.5.
		float patienceFactor = GetActionUsable().GetUpgradeBonusValue() - globalPatienceBonus;
		if (patienceFactor == 0f)
		{
			return 0f;
		}
		if (patienceFactor < 0.4f)
		{
			patienceFactor = 0.4f;
		}
		return 1f / patienceFactor;
	}

	public virtual int DeliverRequireItem(string itemId)
	{
		// Only the first matching occurrence is removed, so duplicates need one delivery each. An
		// id not in the list changes nothing.
		recentRequireItemList.Remove(itemId);
		return recentRequireItemList.Count;
	}

	public virtual void UpdateBubble()
	{
		if (!IsActionFired())
		{
			return;
		}
		// An emptied request closes the image bubble, except at a CashQueue target, where it is
		// redrawn instead. The third CallBubble argument is true when aData has no
		// usessatisfaction value.
		if ((bool)_imageBubble && recentRequireItemList.Count == 0 && GetComponent<Character>().GetTargetUsable().tag != "CashQueue")
		{
			_imageBubble.CloseBubble(true);
		}
		else if ((bool)_imageBubble)
		{
			_imageBubble.CallBubble(this, recentRequireItemList, string.IsNullOrEmpty(aData.usessatisfaction));
		}
		else if (recentRequireItemList.Count > 0 && GetComponent<Bubble>() != null)
		{
			bubble = GetComponent<Bubble>().AddGroupBubble(recentRequireItemList);
		}
	}

	public override bool CanService()
	{
		return recentRequireItemList.Count == 0;
	}

	public override void DestroyBubble()
	{
		// This is read before base.DestroyBubble. It stays 0 if the Satisfaction component is
		// missing, and a level of 0 forces the image bubble closed below.
		int satLevel = 0;
		try
		{
			satLevel = GetComponent<Satisfaction>().SatisfactionLevel;
		}
		catch
		{
		}
		base.DestroyBubble();
		try
		{
			if ((bool)_imageBubble && _imageBubble.isActiveAndEnabled && !aData.id.StartsWith("actionOrderCash") && !(aData.id == "actionDirect"))
			{
				_imageBubble.CloseBubble(true);
			}
			if ((bool)_imageBubble && satLevel == 0)
			{
				_imageBubble.CloseBubble(true);
			}
		}
		catch
		{
			Debug.LogWarning("DestroyBubble exception");
		}
	}

	/// <summary>
	/// Lets subclasses run Action.Fire while skipping this class's own Fire logic.
	/// </summary>
	protected void BaseFire()
	{
		base.Fire();
	}

	public override void OnFireTutorial()
	{
		Tutorial.Instance.OnActionFire(this);
	}

	public override void OnServiceTutorial()
	{
		Tutorial.Instance.OnActionService(this);
	}

	protected void CheckMindReaderAchievement()
	{
		try
		{
			// Counts each required id, then checks that the first playable character holds at
			// least that many copies. For example, [x, x, y] needs two x and one y. Errors, such
			// as no playable character, are swallowed.
			Inventory playerInventory = UnityEngine.Object.FindObjectsOfType<Character>().Where((c) => c.characterType == Character.CharacterType.playable).FirstOrDefault()
				.GetComponent<Inventory>();
			Dictionary<string, int> requiredCounts = new Dictionary<string, int>();
			foreach (string originalRequireItem in OriginalRequireItemList)
			{
				if (requiredCounts.ContainsKey(originalRequireItem))
				{
					requiredCounts[originalRequireItem]++;
				}
				else
				{
					requiredCounts.Add(originalRequireItem, 1);
				}
			}
			bool hasAll = true;
			foreach (KeyValuePair<string, int> item in requiredCounts)
			{
				if (playerInventory.items.Where((i) => i == item.Key).ToArray().Length < item.Value)
				{
					hasAll = false;
				}
			}
			if (hasAll)
			{
				Singleton<AchievementManager>.Instance.UpdateAchievementProgress("achi_mind_reader", 1);
			}
		}
		catch
		{
		}
	}
}
