/*
 * On entering, sends items to the linked target Stocker by launching one flying image per item,
 * 0.2 s apart, each raising the target's count on arrival, then immediately sends OnTimeout
 * without waiting for them.
 */
using UnityEngine;
using System;

public class StateRestock : UsableState
{
    private Stocker target;
    private int _lastRestock = 0;

    public override void Start()
    {
        base.Start();
        target = GetComponent<Stocker>().targetStocker;

        // Capped by free space: increment 3, max 10 and count 9 give 1, and a full stocker gives 0
        // or less, so no images are launched.
        int difference = Mathf.Min( target.incrementVal, target.maxItemsAmount - target.stockerCount );

        Usable thisUsable = GetComponent<Usable>();
        for(int i = 0; i < difference; i++)
        {
            Utils.DelayedCall(GetComponent<Usable>(), i * 0.2f, delegate
            {
                ImageMover newImage = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject).GetComponent<ImageMover>();
                newImage.SetOnReachAction(delegate { target.IncrementVal(true); });
                newImage.Launch(thisUsable.gameObject, target.gameObject, target.GetComponent<Usable>().GetUsableSlotItem().itemId);
            });
        }

        thisUsable.SendFSMEvent("OnTimeout");
    }
}
