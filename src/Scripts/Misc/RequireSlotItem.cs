/*
 * Static checks that test the RequireSlotItem components on a given object against an inventory
 * list of item ids; neither check changes the inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PlayerProfileNS;

//This component is used to be a requirement to serve a slot item (item, food, drink, vegetable)

public class RequireSlotItem : MonoBehaviour
{
    public SlotItem targetSlotItem;

    /// <summary>
    /// Succeeds if any one requirement is met and reports the first matching id. With no components
    /// it succeeds with an empty id. If every component has a null target, it fails.
    /// </summary>
    public static bool CheckOR(MonoBehaviour mono, List<string> inventory, out string itemToRemove)
    {
        itemToRemove = string.Empty;

        RequireSlotItem[] rsis = mono.GetComponents<RequireSlotItem>();
        if (rsis.Length > 0)
        {
            bool result = false;

            foreach (RequireSlotItem rsi in rsis)
            {
                if (rsi.targetSlotItem == null)
                {
                    continue;
                }

                string itemId = rsi.targetSlotItem.itemId;

                if (inventory.Contains(itemId))
                {
                    result = true;
                    itemToRemove = itemId;
                    break;
                }
            }

            return result;
        }
        else
            return true;
    }

    //Used for required slot item
    public static bool CheckAND(MonoBehaviour mono, List<string> inventory, out List<string> itemsToRemove)
    {
        // Succeeds only if every non-null requirement is in the inventory and collects the ids it
        // finds. With no components it returns true and leaves the list null. On failure the list
        // still holds the matches that were found.
        itemsToRemove = null;

        RequireSlotItem[] rsis = mono.GetComponents<RequireSlotItem>();
        if (rsis.Length > 0)
        {
            itemsToRemove = new List<string>();
            bool result = true;

            foreach (RequireSlotItem rsi in rsis)
            {
                if (rsi.targetSlotItem == null)
                {
                    continue;
                }

                string itemId = rsi.targetSlotItem.itemId;

                if (inventory.Contains(itemId))
                {
                    itemsToRemove.Add(itemId);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }
        else
            return true;
    }
}
