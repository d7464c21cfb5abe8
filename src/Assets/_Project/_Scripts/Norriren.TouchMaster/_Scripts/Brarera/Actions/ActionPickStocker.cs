/*
 * Picks an item from a stocker target. Fire only decides whether the pick is refused and marks
 * that with the "no_no" emote; OnComplete acts on that mark. A plain stocker gives one item, whose
 * icon flies into the character's inventory. A stocker that feeds a target stocker instead sends
 * several icons to it, and each arriving icon increments the target. A target with a TargetObject
 * increments the stocker it points to right away. Completion waits until the staggered icons have
 * started.
 */
using System;
using System.Linq;
using UnityEngine;
using Engine.TM.UI;

public class ActionPickStocker : Action
{
	/// <summary>
	/// This value is subtracted from the icon count when computing the completion delay.
	/// </summary>
	protected int offset = 0;

	public override float CalculateBonusDuration(){
		// Duration multiplier; an upgrade bonus of 0.25 gives 0.75.
		return 1 - GetActionUsable().GetUpgradeBonusValue();
	}

    public override void Fire()
    {
        Stocker st = targetUsable.GetComponent<Stocker>();

        UsableState us = targetUsable.GetComponent<UsableState>();
        // A timer offer state skips every refusal check below.
        if(us is StateTimerOfferItem){
            base.Fire();
            return;
        }

        Inventory inv = GetComponent<Inventory>();

        // A pick is refused when a stocker has no target and the tray is full, the stocker is
        // empty, the target stocker is full, or there is no stocker and the tray is full.
        if(st != null && st.targetStocker == null && inv.items.Count >= Singleton<TMLevel>.Instance.traySize){
            aData.emot = "no_no";                  
        }

		if(st != null){
			// if no stocker items
			if (st.stockerCount == 0)
			{
				aData.emot = "no_no";
			}

			// if stocker stocker items are full
			var ts = st.targetStocker;
			if (ts && ts && ts.stockerCount >= ts.maxItemsAmount)
			{
				aData.emot = "no_no";
			}
		}

        // if hand is full
        if (st == null && GetComponent<Inventory>().items.Count >= Singleton<TMLevel>.Instance.traySize)
        {
            aData.emot = "no_no";
        }

        base.Fire();            
    }

	public override void OnComplete()
	{
		_isFired = true;
		_duration = 100;

		float timeDelay = 0;

		// A refused pick completes at once without touching the stocker or the inventory.
		if(aData.emot == "no_no"){
			base.OnComplete();
			return;
		}

		Stocker usableStocker = targetUsable.GetComponent<Stocker>();

		if(targetUsable){
			UsableState us = targetUsable.GetComponent<UsableState>();
			if(us){
				us.PickItem();
			}
		}

		var from = targetUsable.GetComponent<TargetObject>();
		if(from == null)
		{
			//need to get current stocker amount before decremented
			int prevCount = 0;
			// The room left in the target is measured from the count before TryPickItem changes
			// anything.
			if(usableStocker.targetStocker){
				prevCount = usableStocker.targetStocker.stockerCount;
			}
			
			string item = usableStocker.TryPickItem();
			
			// An empty string from TryPickItem means nothing was taken.
			if (item != string.Empty)
			{
				string sprite = string.Empty;
				if (usableStocker.GetComponent<SlotItem>() != null && usableStocker.GetComponent<SlotItem>().itemId != string.Empty)
				{
					sprite = usableStocker.GetComponent<SlotItem>().itemId;
				}else if (usableStocker.stockerItems.Length > 0)
				{
					sprite = usableStocker.stockerItems[0].itemId;
				}
				
				// The icon flies only when an id was found on the stocker's SlotItem or on its
				// first stocker item.
				if (sprite != string.Empty)
				{
					if (usableStocker.targetStocker == null)
					{
						if (GetComponent<Inventory>().items.Count < Singleton<TMLevel>.Instance.traySize){
							GameObject moverObj = Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject;

							//change sprite from restocker
							
							string iconSprite = string.Empty;
							// The icon uses the first restocker target sprite that has an id, and
							// falls back to the usable's own slot item id.
							var checkSpr = (usableStocker.targetSprite != null) ? 
								usableStocker.targetSprite.FirstOrDefault(s => s != null && !string.IsNullOrEmpty(s.itemId)) : null;
							iconSprite = (checkSpr) ? checkSpr.itemId : usableStocker.GetComponent<Usable>().GetUsableSlotItem().itemId;
									
							//add to inventory
							GetComponent<Inventory>().AddItem(item);
							moverObj.GetComponent<ImageMover>().Launch(targetUsable.gameObject, iconSprite, GetComponent<Inventory>().items.Count);							
						}
						
						
					}
					else
					{
						// The icon count is capped by the space left. With incrementVal 3,
						// maxItemsAmount 10 and prevCount 8 there are 2 icons, and with offset 0
						// the delay is 1 second.
						int clampedVal = Mathf.Min(usableStocker.targetStocker.incrementVal, usableStocker.targetStocker.maxItemsAmount - prevCount);
						timeDelay = (clampedVal - offset) * 0.5f;
						
						string targetIcon = string.Empty;
		
						var checkSpr = (usableStocker.targetStocker.targetSprite != null) ? 
							usableStocker.targetStocker.targetSprite.FirstOrDefault(s => s != null && !string.IsNullOrEmpty(s.itemId)) : null;
						targetIcon = (checkSpr) ? checkSpr.itemId : usableStocker.targetStocker.GetComponent<Usable>().GetUsableSlotItem().itemId;
							
							
						for (int i=0; i<clampedVal; i++)
						{
							// Icons launch 0.5 s apart, and the target stocker is incremented when
							// each icon arrives, not when it is launched.
							Utils.DelayedCall(targetUsable, i * 0.5f, () => {
								GameObject moverObj = Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject;
							
								ImageMover mover = moverObj.GetComponent<ImageMover>();
								mover.SetOnReachAction( () => {
									//on reach
									usableStocker.targetStocker.IncrementVal();
								});
								mover.Launch(targetUsable.gameObject, usableStocker.targetStocker.gameObject, targetIcon);
								

							});
						}
					}						
				}
			}
		}
		else
		{
			// A hidden slot sprite means there is nothing to take, so the action just completes.
			if (!targetUsable.GetUsableSlotItem().spriteRenderer.enabled)
			{
				base.OnComplete();
				return;
			}

			targetUsable.GetComponent<UsableState>().PickItem();
			
			Stocker ts = from.target.GetComponent<Stocker>();
			// The pointed-to stocker is incremented right away, before its icon arrives.
			ts.IncrementVal(false);

			GameObject moverObj = Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject;
			moverObj.GetComponent<ImageMover>().Launch(targetUsable.gameObject, ts.gameObject, ts.GetComponent<Usable>().GetUsableSlotItem().itemId);


		}	

		
		if(targetUsable != null)
		targetUsable.PlaySound("pickItem");
		
		//block complete
		if(timeDelay == 0){
			base.OnComplete();
		}else{
			Utils.DelayedCall(this, timeDelay, () => {
				base.OnComplete();
			});
		}
	}
}
