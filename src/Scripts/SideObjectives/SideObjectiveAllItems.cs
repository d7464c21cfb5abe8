using UnityEngine;
using System.Collections.Generic;

public class SideObjectiveAllItems : SideObjective
{
	private HashSet<string> _items = new HashSet<string>();

	// Remove the items from a hashset. If it becomes empty, the function is completed
	public void CustomCheck(int itemsCount, string itemId)
	{
		if(_items.Contains(itemId))
		{
			sideObjectiveInfo.counter += 1;
			UpdateMeter();
			_items.Remove(itemId);
			if(sideObjectiveInfo.counter == sideObjectiveInfo.timesToService)
			{
				OnComplete();
			}
		}
	}

	// Add all possible items within a group of levels to the hashset
	protected override void Init()
	{
		if(_isInit) return;
		base.Init();
		int count = 0;
		foreach(HashSet <string> h in Singleton<TMLevel>.Instance.GetPossibilities().Values)
		{
			foreach(string i in h)
			{
				// Only items new to the set are counted, so an item in several groups is needed
				// once. timesToService becomes the number of distinct items.
				if(_items.Add(i))
					count ++;
			}
				
		}
		sideObjectiveInfo.timesToService = count;
		Inventory.OnItemAdd += CustomCheck;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		Inventory.OnItemAdd -= CustomCheck;
	}
}
