/*
 * Keeps a per-character queue of pending actions on usables and starts them one at a time through
 * the ActionManager. AddtoChain and InsertToChain record an element, visualise it, make the target
 * blink and raise OnActionChainAddEv. Only the element that makes the chain non-empty triggers
 * UpdateChain directly, and RemoveFromChain pops the head and starts the next one. Playable
 * characters also listen to inventory slot clicks, which remove every chained element whose id
 * matches the clicked item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.TM.UI;
using UnityEngine;

public delegate void ActionChainEvHandler(Usable usable, ActionData aData);
[RequireComponent(typeof(Character))]
public class Controllable : MonoBehaviour
{
    private Character _character;
    /// <summary>
    /// Index 0 is the action that is running or about to run; UpdateChain only ever acts on the
    /// head.
    /// </summary>
    public List<ActionChainElement> _actionChain = new List<ActionChainElement>();

    public static event ActionChainEvHandler OnActionChainAddEv;

    private void OnDestroy()
    {
        // Characters that are not playable never subscribed, and removing a handler that was never
        // added to an event does nothing.
        InventorySlot.OnClickEv -= OnSlotClick;
    }

    public bool HasActionForUsable(Usable usable)
    {
        return _actionChain.Where(aCE => aCE.targetUsable == usable).FirstOrDefault() != null;
    }

    public void RemoveFromChain()
    {
        if (this._actionChain.Count > 0)
        {
            this._actionChain.RemoveAt(0);
        }
        this.UpdateChain();
    }

    private void Start()
    {
        this._character = base.GetComponent<Character>();
        if (base.GetComponent<Character>().characterType == Character.CharacterType.playable)
        {
            InventorySlot.OnClickEv += this.OnSlotClick;
        }
    }

    public void AddtoChain(Usable targetUsable, ActionData aData)
    {
        string actionId = ActionVisualiserHelper.VisualiseActionChainElement(this, targetUsable, aData);
        targetUsable.Blink(true);
        this._actionChain.Add(new ActionChainElement
        {
            targetUsable = targetUsable,
            actionData = aData,
            actionId = actionId
        });
        if (OnActionChainAddEv != null)
        {
            OnActionChainAddEv(targetUsable, aData);
        }
        Singleton<ItemActionVisualisationManager>.Instance.Refresh();
        // A count of 1 means the chain was empty and nothing is running, so the new element must
        // be started now; otherwise it waits for RemoveFromChain.
        if (this._actionChain.Count == 1)
        {
            this.UpdateChain();
        }
    }

    public void InsertToChain(int index, Usable targetUsable, ActionData aData)
    {
        string actionId = ActionVisualiserHelper.VisualiseActionChainElement(this, targetUsable, aData);
        targetUsable.Blink(true);
        this._actionChain.Insert(index, new ActionChainElement
        {
            targetUsable = targetUsable,
            actionData = aData,
            actionId = actionId
        });
        if (OnActionChainAddEv != null)
        {
            OnActionChainAddEv(targetUsable, aData);
        }
        Singleton<ItemActionVisualisationManager>.Instance.Refresh();
        if (this._actionChain.Count == 1)
        {
            this.UpdateChain();
        }
    }

    private void UpdateChain()
    {
        try
        {
            Singleton<ItemActionVisualisationManager>.Instance.Refresh();
            // The head action is created only while the character stands still, except for objects
            // tagged Helper, which may start it while moving.
            if (this._actionChain.Count > 0 && (!this._character.IsMoving || base.tag == "Helper"))
            {
                Singleton<ActionManager>.Instance.CreateAction(this._actionChain[0].actionData, base.gameObject, this._actionChain[0].targetUsable);
            }
        }
        catch (Exception ex)
        {
            // On any failure the character is reset: every Action component is logged and
            // destroyed, the chain contents are logged, and the whole chain is dropped so no stale
            // element is retried.
            Debug.LogError("PANIC START: " + ex);
            Debug.LogError("PANIC LOG: Removing actions from player");
            Action[] components = base.GetComponents<Action>();
            foreach (Action action in components)
            {
                Debug.LogError(string.Concat(new string[]
            {
                "PANIC LOG: aData.id '",
                action.aData.id,
                "' usable: '",
                action.GetActionUsable().name
            }));
                UnityEngine.Object.DestroyImmediate(action);
            }
            Debug.LogError("PANIC LOG: Chain state");
            foreach (ActionChainElement actionChainElement in this._actionChain)
            {
                if (actionChainElement.targetUsable)
                {
                    Debug.LogError("PANIC LOG: Chain usable " + actionChainElement.targetUsable.name);
                }
                else
                {
                    Debug.LogError("PANIC LOG: Chain usable Null, id " + actionChainElement.actionData.id);
                }
            }
            this._actionChain.Clear();
            Singleton<ItemActionVisualisationManager>.Instance.Refresh();
        }
    }

    public void RemoveAction(string actionId)
    {
        // Matches are copied into a list first so _actionChain isn't changed while the Where query
        // enumerates it; every element with this id is removed, not just the first.
        List<ActionChainElement> list = this._actionChain.Where(a => a.actionId == actionId).ToList();
        for (int i = 0; i < list.Count; i++)
        {
            this._actionChain.Remove(list[i]);
        }
        Singleton<ItemActionVisualisationManager>.Instance.Refresh();
    }

    public void OnSlotClick(object sender)
    {
        if (base.GetComponent<Character>().characterType != Character.CharacterType.playable)
        {
            return;
        }
        // The sender is used as an InventorySlot, and its itemId is the action id that gets
        // removed.
        InventorySlot inventorySlot = sender as InventorySlot;
        this.RemoveAction(inventorySlot.itemId);
    }

    [Serializable]
    public class ActionChainElement
    {
        public Usable targetUsable;
        public ActionData actionData;
        /// <summary>
        /// Filled from ActionVisualiserHelper when the element is added; RemoveAction finds
        /// elements by this value.
        /// </summary>
        public string actionId = string.Empty;
    }
}
