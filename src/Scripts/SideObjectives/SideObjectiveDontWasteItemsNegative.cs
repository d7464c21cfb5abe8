/*
 * Starts as achieved and fails on the first item removal reported by Inventory.OnItemRemove while
 * active, whatever the count or item.
 */
using UnityEngine;

public class SideObjectiveDontWasteItemsNegative : SideObjective 
{

    public SideObjectiveDontWasteItemsNegative()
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
        // Acts only while the achieved flag is still set.
        if (!sideObjectiveInfo.sideObjectiveCompleted)
            return;

        if (!isActive)
            return;

        Fail();       
                     
            
    }

    protected override void Init()
    {
        if (_isInit)
            return;
        base.Init();
        Inventory.OnItemRemove += CustomCheck;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Inventory.OnItemRemove -= CustomCheck;
    }

}
