/*
 * Reopens a customer's order after a brawl. Fire enables the satisfaction meter, plays the order
 * sound and builds the required-item list from the items now held in the character's inventory. If
 * any items remain, they are shown in the target usable's image bubble, or else in a group bubble.
 * The mind reader achievement is checked only while it is incomplete, and any error is logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActionRequireItemAfterBrawl : ActionRequireItem
{
    /// <summary>
    /// Called when the action is done in OnServiceEvent
    /// </summary>
    public override void Fire()
    {
        var character = GetComponent<Character>();
        var inventory = GetComponent<Inventory>();
        if (character._satisfactionMetter)
        {
            character._satisfactionMetter.IsEnabled = true;
        }

        SoundManager.Instance.TryPlaySound("actionRequireItem");
        if (originalRequireItemList == null)
        {
            originalRequireItemList = new List<string>(aData.item.Trim().Split());
        }
        originalRequireItemList = new List<string>(inventory.items);
        // The recent list is a separate copy, so changes to it leave the original list intact.
        recentRequireItemList = new List<string>(originalRequireItemList);
        if(recentRequireItemList.Count > 0)
        {
            _imageBubble = GetComponent<Character>().GetTargetUsable().imageBubble;
            if (_imageBubble)
            {
                _imageBubble.CallBubble(this, recentRequireItemList);
            }
            else if (GetComponent<Bubble>() != null)
            {
                bubble = GetComponent<Bubble>().AddGroupBubble(recentRequireItemList);
            }
        }
        try
        {
            if(!PlayerProfile.Data.Achievements.FirstOrDefault(a => a.id == "achi_mind_reader").completed)
            {
                CheckMindReaderAchievement();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning (e.Message + " Something wrong happened with Achievement mind reader" +  e.StackTrace);
        }

        BaseFire();
        OnActionFire();
    }
}
