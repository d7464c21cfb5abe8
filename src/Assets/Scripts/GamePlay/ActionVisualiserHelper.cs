/*
 * Builds the label of one action chain element as an item id, a colon and a running number. Plain
 * picks use the target slot's item. Compound picks join the new item onto the previous compound's
 * label when a key in the balance sheet's compound sheet allows it. They then relabel every chain
 * element that carried the older number, so the elements of one compound share one label. The
 * number comes from a static counter shared by all calls.
 */
using System;
using System.Linq;
using UnityEngine;

public static class ActionVisualiserHelper
{
    /// <summary>
    /// Unique ID
    /// </summary>
    private static int UID;

    /// <summary>
    /// Visualises the action chain element.
    /// </summary>
    /// <param name="controllable">Controllable.</param>
    /// <param name="targetUsable">Target usable.</param>
    /// <param name="aData">Action data.</param>
    public static string VisualiseActionChainElement(this Controllable controllable, Usable targetUsable, ActionData aData)
    {
        // Returned empty for unknown action ids, for a stocker pick whose target has no Stocker or
        // has a target stocker set, and for a compound join whose key is not in the sheet.
        string result = string.Empty;

        string itemId;

        switch (aData.id)
        {
            case "controllablePickItem":
                // Each labelled action takes the next number; skipped stocker picks and the
                // default case leave the counter unchanged.
                UID++;
                itemId = targetUsable.GetUsableSlotItem().itemId;
                result = itemId + ":" + UID;
                break;
            case "controllablePickStocker":
                var stocker = targetUsable.GetComponent<Stocker>();

                if (stocker && !stocker.targetStocker)
                {
                    UID++;
                    itemId = targetUsable.GetUsableSlotItem().itemId;
                    result = itemId + ":" + UID;
                }

                break;
            case "controllablePickItemOrCompound":
                UID++;

                // Null when the chain is empty or holds no compound pick, which makes this a plain
                // pick.
                var lastOrDefault = controllable._actionChain.Count > 0
                                  ? controllable._actionChain.Where(action => action.actionData.id == "controllablePickCompound").LastOrDefault()
                                  : null;

                var pickCommand = lastOrDefault == null;

                if (!pickCommand)
                {
                    // The earlier label's item part loses its trailing underscores and is joined
                    // to the new item by one underscore: label ab_:5 and item c give key ab_c.
                    var key = lastOrDefault.actionId.Split(':')[0].TrimEnd('_') + '_' + targetUsable.GetUsableSlotItem().itemId;

                    if (Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Any(k => k == key))
                    {
                        itemId = key;

                        result = itemId + ":" + UID;

                        // With the counter at 7 the result is ab_c:7, and every non-empty element
                        // numbered 5 is rewritten to it.
                        foreach (var tmac in controllable._actionChain)
                        {
                            if (!string.IsNullOrEmpty(tmac.actionId) && tmac.actionId.Split(':')[1] == lastOrDefault.actionId.Split(':')[1])
                                tmac.actionId = result;
                        }
                    }
                }

                if (pickCommand)
                {
                    itemId = targetUsable.GetUsableSlotItem().itemId;
                    result = itemId + ":" + UID;
                }
                break;
            case "controllablePickCompound":
                UID++;

                // special case
                if (controllable._actionChain.Count == 0
                    || controllable._actionChain[controllable._actionChain.Count - 1].actionData.id != "controllablePickCompound")
                {
                    // Starts a new compound, seeded with the Compound component's current item
                    // when there is one.
                    var compound = controllable.GetComponent<Compound>();

                    itemId = targetUsable.GetUsableSlotItem().itemId;

                    if (compound)
                    {
                        var compoundItem = compound.currentItem;
                        // A key that begins with the joined name plus an underscore means more
                        // items may follow, so the label keeps a trailing underscore: current item
                        // a, item b and key ab_c give ab_:n.
                        if (!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where(c => c.StartsWith(compoundItem + itemId + "_")).FirstOrDefault()))
                        {
                            result = compoundItem + itemId + "_:" + UID;
                        }
                        else if (!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where(c => c == compoundItem + itemId).FirstOrDefault()))
                        {
                            result = compoundItem + itemId + ":" + UID;
                        }
                        else
                        {
                            itemId = targetUsable.GetUsableSlotItem().itemId;
                            result = itemId + ":" + UID;
                        }
                    }
                    else
                    {
                        itemId = targetUsable.GetUsableSlotItem().itemId;

                        // Without a Compound component, the underscore is added when any key
                        // begins with the item id.
                        if (!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where(c => c.StartsWith(itemId)).FirstOrDefault()))
                            itemId += "_";

                        result = itemId + ":" + UID;
                    }
                }
                else
                {
                    // Continues the compound held by the last element, whose label splits into
                    // item part and number.
                    var tup = controllable._actionChain[controllable._actionChain.Count - 1].actionId.Split(':');

                    var lastItem = tup[0];
                    var lastUID = tup[1];

                    itemId = targetUsable.GetUsableSlotItem().itemId;

                    // An exact key closes the compound; a key that only begins with the joined
                    // name keeps it open with a trailing underscore.
                    if (!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where(c => c == lastItem + itemId).FirstOrDefault()))
                    {
                        itemId = lastItem + itemId;
                    }
                    else if (!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where(c => c.StartsWith(lastItem + itemId)).FirstOrDefault()))
                    {
                        itemId = lastItem + itemId + "_";
                    }
                    else
                    {
                        // No key continues the compound, so the item starts afresh, and break
                        // skips the relabelling, leaving earlier elements as they were.
                        itemId = targetUsable.GetUsableSlotItem().itemId;

                        if (!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where(c => c.StartsWith(itemId)).FirstOrDefault()))
                            itemId += "_";

                        result = itemId + ":" + UID;
                        break;
                    }

                    result = itemId + ":" + UID;

                    foreach (var tmac in controllable._actionChain)
                    {
                        // Previous label ab_:3, item c, key ab_c and counter 4 turn every element
                        // numbered 3 into ab_c:4.
                        if (!string.IsNullOrEmpty(tmac.actionId) && tmac.actionId.Split(':')[1] == lastUID)
                            tmac.actionId = result;
                    }
                }
                break;
            default:
                break;
        }

        return result;
    }
}
