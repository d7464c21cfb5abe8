/*
 * Keeps a character's items as a list of ids and raises static events with the new count and the
 * id when an item is added, removed by the player, or delivered. Only playable characters
 * subscribe to inventory slot clicks, and a click removes that slot's item unless a tutorial is
 * running. AddItem(string), RemoveItem, AddCompound and the click handler refresh
 * ItemActionVisualisationManager. The list AddItem overload, Clear, RemoveAt, Add and the getter
 * change or expose the list without events.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Engine.TM.UI;

public delegate void InventoryHandler(int itemsCount, string itemId);
public class Inventory : MonoBehaviour
{

	public static InventoryHandler OnItemAdd;
	public static InventoryHandler OnItemRemove;
	public static InventoryHandler OnItemDeliver;

    public List<string> items = new List<string>();

    private void Start()
	{
		if (GetComponent<Character>().characterType == Character.CharacterType.playable)
		{
			InventorySlot.OnClickEv += OnSlotClick;
		}
	}

	private void OnDestroy()
	{
		if (GetComponent<Character>().characterType == Character.CharacterType.playable)
		{
			InventorySlot.OnClickEv -= OnSlotClick;
		}
	}

    public void OnSlotClick(object sender)
	{
		if(Tutorial.Instance)
		{
			return;
		}

		// A second guard, because the handler is public and can be called directly.
		if (GetComponent<Character>().characterType != Character.CharacterType.playable)
		{
			return;
		}
		InventorySlot slot = sender as InventorySlot;

		// Removes only the first matching id. A click on an item that is not held stops here
		// without an event or sound.
		if(!items.Remove(slot.itemId))
		{
			return;
		}
		
		InventoryHandler handler = OnItemRemove;
		if(handler != null)
			handler(GetCapacity(), slot.itemId);
		
		Singleton<ItemActionVisualisationManager>.Instance.Refresh();
		Singleton<SoundManager>.Instance.TryPlaySound("RemoveItem");
	}
	
	public void AddItem(List<string> newItems)
    {
        items.AddRange(newItems);
    }

	/// <summary>
	/// Raises OnItemAdd without putting the item in the list, so listeners see an added compound
	/// while the count stays the same.
	/// </summary>
	public void AddCompound(string item)
	{
		Singleton<ItemActionVisualisationManager>.Instance.Refresh();
		InventoryHandler handler = OnItemAdd;
		if(handler != null)
			handler(GetCapacity(), item);
	}
	
    public void AddItem(string item)
    {
		items.Add(item);
		
		Singleton<ItemActionVisualisationManager>.Instance.Refresh();
		InventoryHandler handler = OnItemAdd;
		if(handler != null)
			handler(GetCapacity(), item);
    }

    public void RemoveItem(string item)
    {
		items.Remove(item);

		// OnItemDeliver is raised even when the item was not in the list.
		InventoryHandler handler = OnItemDeliver;
		if(handler != null)
			handler(GetCapacity(), item);
		
		Singleton<ItemActionVisualisationManager>.Instance.Refresh();
    }

    public void Clear()
    {
        items.Clear();
    }

    public int GetCapacity()
    {
        return items.Count;
    }

    public List<string> GetItems()
    {
        // Returns the live list, so changes made by callers skip the events.
        return items;
    }

    public bool IsItemExists(string itemId)
    {
        return items.Contains(itemId);
    }

    // accessors

	public string this[int i] {
		get{ return items [i]; }
		// The setter also writes the id to the slot at the same index in both the horizontal and
		// the vertical HUD inventory.
		set{ items [i] = value; 
			Engine.TM.UI.HUD.Instance.horizontal.inventory[i].itemId = value;
			Engine.TM.UI.HUD.Instance.vertical.inventory[i].itemId = value;
		}
	}

	public int Count {
		get { return items.Count; }
	}

	public void RemoveAt(int i)
	{
		items.RemoveAt (i);
	}

	public void Add(string id)
	{
		items.Add (id);
	}
		
}
