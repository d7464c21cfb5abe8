/*
 * Starts as achieved and fails when an item-add report carries a count above timesToService. Add,
 * remove and deliver reports all copy the count into counter while it stays within that limit and
 * then refresh the meter.
 */
using UnityEngine;

public class SideObjectiveHaveXItemsNegative : SideObjective 
{
    public SideObjectiveHaveXItemsNegative()
        : base()
    {

    }

    public override void Start()
    {
        base.Start();
        sideObjectiveInfo.sideObjectiveCompleted = true;
    }

    public void CustomCheck(int itemsCount, string itemId)
    {
        if (!sideObjectiveInfo.sideObjectiveCompleted)
            return;

        if (!isActive)
            return;

        ItemsCountChanged(itemsCount, itemId);           

        // For example, with timesToService 3, a count of 4 fails.
        if (itemsCount > sideObjectiveInfo.timesToService)
        {
            Fail();
        }


    }

    private void ItemsCountChanged(int itemsCount, string itemId)
    {
        // A count above the limit leaves counter at its last value.
        if (itemsCount <= sideObjectiveInfo.timesToService)
            sideObjectiveInfo.counter = itemsCount;

        UpdateMeter();
    }


    protected override void Init()
    {
        if (_isInit)
            return;
        base.Init();
        Inventory.OnItemAdd += CustomCheck;
        // Remove and deliver reports only update the meter and never fail.
        Inventory.OnItemRemove += ItemsCountChanged;
        Inventory.OnItemDeliver += ItemsCountChanged;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Inventory.OnItemAdd -= CustomCheck;
        Inventory.OnItemRemove -= ItemsCountChanged;
        Inventory.OnItemDeliver -= ItemsCountChanged;
    }

}
