/*
 * Forces the player to click one tutorial target: firing unblocks the usables whose name or tag
 * matches the item, stops the timeline and listens to global action events; a qualifying completed
 * action services it, and completion re-blocks every usable found and resumes the timeline one
 * frame later.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;

public class ActionTutorialForceClick : Action
{
	Usable[] _disabledUsables;
	Usable _enabledUsable;

	public ActionTutorialForceClick()
	{
	}

	override public void Fire()
	{

		_disabledUsables = FindObjectsOfType<Usable>();
		foreach (Usable u in _disabledUsables)
		{
			if (u.name == aData.item || u.tag == aData.item)
			{
				u.isBlocked = false;
				_enabledUsable = u;

				//if the usable is a require item, let the hand show the item instead of pressing
				ActionRequireItem ar = FindObjectsOfType<ActionRequireItem>().Where(a => a.IsActionFired() == true).FirstOrDefault();
				// A hint arrow for the slot item is added only when some require-item action is
				// currently fired.
				if (ar && u.GetUsableSlotItem() != null)
				{
					(PlayerProfile.Data as TMPlayerData).Hints.Add(u.GetUsableSlotItem().itemId);
					Singleton<TMHintManager>.Instance.SpawnHintArrow(u.GetUsableSlotItem().itemId);
				}
			}
		}
		Action.OnActionFireEv += ShowHint;
		Action.OnActionCompleteEv += CheckAction;

		Singleton<TMLevel>.Instance.TimelineStop();

	}

	public void CheckAction(object sender, Hashtable args)
	{
		if (sender is ActionPickItem || sender is ActionDeliverItem || sender is ActionCleanTable)
			Service();

		// A cash register completion counts only when it served at least one customer.
		if (sender is ActionCashRegister && (int)args["customersserved"] > 0)
			Service();
	}

	public void ShowHint(object sender, Hashtable args)
	{
		if (sender is ActionRequireItem && _enabledUsable.GetUsableSlotItem() != null)
		{
			(PlayerProfile.Data as TMPlayerData).Hints.Add(_enabledUsable.GetUsableSlotItem().itemId);
			Singleton<TMHintManager>.Instance.SpawnHintArrow(_enabledUsable.GetUsableSlotItem().itemId);
		}
		

	}

	override public void OnComplete()
	{
		Utils.WaitFrame(this, AfterComplete);
	}

	void AfterComplete()
	{
		// Every usable found in Fire is blocked again, not only the ones unblocked there.
		foreach (Usable u in _disabledUsables)
		{
			u.isBlocked = true;
		}

		Singleton<TMLevel>.Instance.TimelinePlay();
		base.OnComplete();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		Action.OnActionCompleteEv -= CheckAction;
		Action.OnActionFireEv -= ShowHint;
	}

	#region Action Events Replacement

	/// <summary>
	/// These empty overrides replace the base event hooks, so this action's service, complete, fire
	/// and timeout hooks do nothing.
	/// </summary>
	public override void OnServiceEvent()
	{
	}

	protected override void OnCompleteEvent()
	{
	}

	protected override void OnFireEvent()
	{
	}

	public override void OnTimeoutEvent()
	{
	}

	#endregion
}
