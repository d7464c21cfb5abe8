/*
 * Tracks one character's compound item while it is being built: the parts picked so far, a speech
 * bubble showing them, and the stockers that supplied them. Init resets this state and subscribes
 * to action-start and timeline events, and AddItem extends the compound. AddFinalItem completes
 * it, either into the character's inventory or as a restock of another stocker, and then removes
 * the component. Starting an action that can't extend the compound, or an Outro timeline, abandons
 * it by destroying the bubble and this component, whose OnDestroy drops the event subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public delegate void CompoundEvHandler(string item);
public class Compound : MonoBehaviour
{
    /// <summary>
    /// Raised with the finished item id just before that item goes into the inventory; it is not
    /// raised on a restock.
    /// </summary>
    public static CompoundEvHandler OnFinish;
    private BubbleCompound _bubble;
    public List<string> compounds = new List<string>();
    private List<Stocker> _stockers = new List<Stocker>();
    public string currentItem = string.Empty;
    private string _group = string.Empty;
    private Stocker _targetStocker;
    /// <summary>
    /// Counts the items added through AddItem and AddFinalItem, and drives the pickup sound
    /// argument.
    /// </summary>
    private int whichItem;

    public void Init(string item, string group)
    {
        Action.OnActionInitEv += this.OnActionInitHandler;
        TMLevel.OnTimelineStart += this.OnTimelineStartHandler;
        this.compounds.Clear();
        this._stockers.Clear();
        this.compounds.Add(item);
        this._group = group;
        if (this._bubble)
        {
            this._bubble.DestroyBubble();
        }
        this._bubble = BubbleCompound.CallBubble(base.GetComponent<Character>(), item, group);
        // AddItem and AddFinalItem replace currentItem with the combined id, and
        // OnActionInitHandler matches balance-sheet keys that start with it.
        this.currentItem = item + "_";
    }

    public void AddItem(string item, string newItem)
    {
        this.whichItem++;
        this.compounds.Add(item);
        this._bubble.AddItem(item, newItem);
        this.currentItem = newItem;
        Utils.DelayedCall(Singleton<SoundManager>.Instance, 0.2f, delegate
        {
            // The argument grows by 0.2 per added item: 0.8 for the first, 1.0 for the second and
            // 1.2 for the third.
            Singleton<SoundManager>.Instance.TryPlaySound("CompoundPickup", 0.6f + (float)this.whichItem * 0.2f);
        }, false);
    }

    public void AddStocker(Stocker stocker)
    {
        this._stockers.Add(stocker);
    }

    public void AddFinalItem(string item, string newItem, Stocker stockerToRestock)
    {
        this.whichItem++;
        this.compounds.Add(item);
        // Tells the bubble whether the item is being picked (no restock target) or restocked.
        this._bubble.AddFinalItem(item, newItem, !stockerToRestock);
        this.currentItem = newItem;
        Utils.DelayedCall(Singleton<SoundManager>.Instance, 0.2f, delegate
        {
            Singleton<SoundManager>.Instance.TryPlaySound("CompoundPickup", 0.6f + (float)this.whichItem * 0.2f);
        }, false);
        if (stockerToRestock)
        {
            this.FinishRestock(stockerToRestock);
        }
        else
        {
            this.FinishPickItem();
        }
    }

    private void FinishPickItem()
    {
        if (Compound.OnFinish != null)
        {
            Compound.OnFinish(this.currentItem);
        }
        base.GetComponent<Inventory>().AddItem(this.currentItem);
        foreach (Stocker stocker in this._stockers)
        {
            // Each stocker registered through AddStocker loses one unit.
            stocker.DecrementVal(1);
        }
        Destroy(this);
    }

    private void FinishRestock(Stocker stockerToRestock)
    {
        this._targetStocker = stockerToRestock.targetStocker;
        // If the target stocker is full, both the transfer and the supplying stockers' decrement
        // are skipped, but this component is still destroyed.
        if (this._targetStocker.stockerCount < this._targetStocker.maxItemsAmount)
        {
            this.MoveToStocker(this.currentItem, stockerToRestock);
            foreach (Stocker stocker in this._stockers)
            {
                stocker.DecrementVal(1);
            }
        }
        Destroy(this);
    }

    private void MoveToStocker(string newItem, Stocker restocker)
    {
        ImageMover component = (Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject).GetComponent<ImageMover>();
        // The target stocker is incremented only when the moving image arrives, not at launch.
        component.SetOnReachAction(delegate
        {
            restocker.targetStocker.IncrementVal(true);
        });
        component.Launch(restocker.gameObject, restocker.targetStocker.gameObject, newItem, true);
    }

    public void Destroy()
    {
        this._bubble.DestroyBubble();
        Destroy(this);
    }

    private void OnTimelineStartHandler(object sender, Hashtable args)
    {
        try
        {
            if (!args.ContainsKey("timelineType"))
            {
                return;
            }
            // Only the Outro timeline ends the compound; timelines without a timelineType key are
            // ignored.
            if (args["timelineType"].ToString() == "Outro")
            {
                this.Destroy();
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);
        }
    }

    private void OnActionInitHandler(object sender, Hashtable args)
    {
        try
        {
            if (((MonoBehaviour)sender).GetComponent<Character>() != base.GetComponent<Character>())
            {
                return;
            }
            if (sender as Action is ActionCompound || sender as Action is ActionPickOrCompound)
            {
                // Waits one frame before reading the action's usable. The compound is then kept if
                // a balance-sheet key starts with currentItem plus the new item id (with or
                // without an extra underscore), or if the item belongs to the compound's group.
                // Example: after Init("bread") currentItem is "bread_", and picking "ham" matches
                // keys starting "bread_ham" or "bread__ham".
                Utils.WaitFrame(this, delegate
                {
                    SlotItem usableSlotItem = (sender as Action).GetActionUsable().GetUsableSlotItem();
                    string itemId = usableSlotItem.itemId;

                    var found = Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where((string c) => c.StartsWith(currentItem + itemId) || c.StartsWith(currentItem + "_" + itemId)).FirstOrDefault();

                    if (string.IsNullOrEmpty(found) && usableSlotItem.group != this._group)
                    {
                        this.Destroy();
                    }
                });
            }
            else
            {
                // Any other action by this character abandons the compound one frame later.
                Utils.WaitFrame(this, delegate
                {
                    this.Destroy();
                });
            }

        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);
            // After an exception only the action subscription is dropped; the timeline
            // subscription stays until OnDestroy.
            Action.OnActionInitEv -= this.OnActionInitHandler;
        }
    }

    private void OnDestroy()
    {
        TMLevel.OnTimelineStart -= this.OnTimelineStartHandler;
        Action.OnActionInitEv -= this.OnActionInitHandler;
    }
}
