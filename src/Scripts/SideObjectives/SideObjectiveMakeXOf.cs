/*
 * Counts inventory additions of items whose id belongs to a SlotItem in category param, and
 * completes when counter reaches timesToService.
 */
using UnityEngine;
using System.Collections.Generic;

public class SideObjectiveMakeXOf : SideObjective
{
    List<string> _items = new List<string>();

    public SideObjectiveMakeXOf()
        : base()
    {

    }

    public void CustomCheck(int itemsCount, string itemId)
    {
        // Each add report counts one, whatever itemsCount says.
        if (_items.Contains(itemId))
        {
            sideObjectiveInfo.counter++;
            UpdateMeter();
            if (sideObjectiveInfo.counter == sideObjectiveInfo.timesToService)
            {
                OnComplete();
            }
        }
    }


    protected override void Init()
    {
        if (_isInit)
            return;
        base.Init();

        // Ids are collected once at init from the SlotItems found then, so SlotItems that appear
        // later are not included.
        SlotItem[] slotItems = GameObject.FindObjectsOfType<SlotItem>();
        foreach (SlotItem i in slotItems)
        {
            if (i.category == sideObjectiveInfo.param)
            {
                _items.Add(i.itemId);
            }
        }
        Inventory.OnItemAdd += CustomCheck;

    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Inventory.OnItemAdd -= CustomCheck;
    }
}
