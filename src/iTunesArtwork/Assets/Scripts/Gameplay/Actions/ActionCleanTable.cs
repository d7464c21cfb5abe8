/*
 * Services a table or changing-room usable. Fire plays a sound picked by the usable's tag.
 * OnComplete frees the usable, extends a combo, lets the usable's state react, moves its NPC
 * queue, prunes duplicate chain entries for the same usable and sends a helper home once its chain
 * is nearly empty.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class ActionCleanTable : Action
{
    public override float CalculateBonusDuration()
    {
        // Duration multiplier: an upgrade bonus of 0.2 yields 0.8.
        return 1 - GetActionUsable().GetUpgradeBonusValue();
    }

    public override void Fire()
    {
        Usable currentUsable = GetActionUsable();
        // Returns before base.Fire, so nothing starts without a usable.
        if (currentUsable == null)
        {
            return;
        }
        base.Fire();
        if (GetActionUsable().tag == "ChangingRoom")
        {
            Singleton<SoundManager>.Instance.TryPlaySound("ActionCleanWardrobe");
        }
        else
        {
            Singleton<SoundManager>.Instance.TryPlaySound("ActionCleanTable");
        }
    }

    public override void OnComplete()
    {
        Usable currentUsable = GetActionUsable();
        if (currentUsable == null)
        {
            return;
        }

        UsableState _curUsableState = currentUsable.currentState;
        currentUsable.isBusy = false;
        currentUsable.forceBubble = false;

        var combo = GetComponent<ComboInARow>();
        // The first completion adds and initialises the combo component; later ones extend it.
        if (combo == null)
        {
            combo = gameObject.AddComponent<ComboInARow>();
            combo.Init(this);
        }
        else
        {
            combo.AddToCombo(this);
        }

        _curUsableState.OnActionService(this);

        currentUsable.nodeNPC.MoveQueue();

        Controllable controllable = GetComponent<Controllable>();

        List<Controllable.ActionChainElement> removeList = new List<Controllable.ActionChainElement>();
        removeList.AddRange(controllable._actionChain.Where(aCE => aCE.targetUsable == currentUsable));

        // Removing the first match keeps it in the chain, so only later duplicates are deleted.
        if (removeList.Count > 0)
            removeList.RemoveAt(0);

        foreach (Controllable.ActionChainElement ace in removeList)
            controllable._actionChain.Remove(ace);

        
        // One or zero remaining entries means no further work queued.
        if (gameObject.tag == "Helper" && GetComponent<Controllable>()._actionChain.Count <= 1)
        {
            Node home = GameObject.FindGameObjectWithTag("HelperHome").GetComponent<Usable>().nodeNPC;
            GetComponent<Character>().MoveToNode(home);
        }

        currentUsable.Blink(false);

        base.OnComplete();
    }
}
