/*
 * Moves the item shown on a usable into this object's inventory tray, which is limited to the
 * level's tray size. A full tray at fire time gives a "no_no" emote, a HUD effect and a sound, but
 * the action still fires. On completion the item is added only if there is room, and an image is
 * launched toward the tray. The usable's UsableState is then told an item was picked.
 */
using System;
using UnityEngine;
using Engine.TM.UI;

public class ActionPickItem : Action
{
    public override void Fire()
    {
        // Fire is still called below when the tray is full.
        if(GetComponent<Inventory>().items.Count >= Singleton<TMLevel>.Instance.traySize){
            aData.emot = "no_no";
            HUD.Instance.FullHUDEffect(1);
            Singleton<SoundManager>.Instance.TryPlaySound("FullTray");
        }
        base.Fire();            
    }

	public override float CalculateBonusDuration(){
		float bonus = 0;
		if(GetActionUsable().GetUsableSlotItem().ContainsBonus("Quick")){
			bonus = 0.3f;
		}
		// For example, an upgrade bonus of 0.2 with a Quick bonus gives 1 - 0.2 - 0.3 = 0.5.
		return 1 - GetActionUsable().GetUpgradeBonusValue() - bonus;
	}

    public override void OnComplete()
    {
        var u = GetActionUsable();
        // Every early exit still calls base.OnComplete.
        if(u == null){
            base.OnComplete();
            return;
        }

        if(u.GetUsableSlotItem() == null){
            base.OnComplete();
            return;
        }

        // check sprite is enabled (visible)
        var itemId = u.GetUsableSlotItem().itemId;

        // A hidden sprite means nothing is picked.
        if (!u.GetUsableSlotItem().spriteRenderer.enabled)
        {
            base.OnComplete();
            return;
        }

         var inventory = GetComponent<Inventory>();
         // Room is checked again at completion, not only at Fire.
         if (inventory != null && inventory.items.Count < Singleton<TMLevel>.Instance.traySize)
         {
             inventory.AddItem(itemId);

             var moverObj = Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject;
			 // Passes the count after adding, which is the new item's position in the tray.
			 moverObj.GetComponent<ImageMover>().Launch(u.gameObject, itemId, GetComponent<Inventory>().items.Count);
         }

        //if have UsableStateBar (or PickItem)
        if (u.GetComponent<UsableState>())
        {
            // Runs even when the tray had no room.
            u.GetComponent<UsableState>().PickItem();
        }

        base.OnComplete();
    }
}
