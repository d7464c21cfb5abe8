/*
 * Runs a working action on a progress-bar usable. Firing marks the action as working and trims
 * duplicate chain entries for the same usable. Update cancels the action when another action is
 * queued, or when the usable has neither a working state nor a require-activate state. Completion
 * and destruction stop the usable's working state. Destruction also sends a "Helper"-tagged object
 * back to the "HelperHome" node when its chain holds at most one entry.
 */
using UnityEngine;
using System.Linq;

public class ActionMakeProgress : Action {
    private Controllable _meggie;
    private bool _working;
    void Start()
    {
        if (!_working)
        {
            _working = false;
        }
        _meggie = GetComponent<Controllable>();
    }

    #region implemented abstract members of Action

    public override void Fire()
    {
        OnActionFire();
        var controllable = base.GetComponent<Controllable>();
        var toDelete = new System.Collections.Generic.List<Controllable.ActionChainElement>();
        // This collects every chain entry aimed at the same usable and then drops the first one
        // from the deletion list, so only the later duplicates are removed. For example, three
        // matching entries leave one.
        toDelete.AddRange(controllable._actionChain.Where(aCE => aCE.targetUsable == targetUsable));
        if (toDelete.Count > 0)
        {
            toDelete.RemoveAt(0);
        }
        foreach (Controllable.ActionChainElement aCE in toDelete)
        {
            controllable._actionChain.Remove(aCE);
        }
        base.Fire();
    }

    public override void Update()
    {
        // Once the action is working, any further queued action interrupts it: the usable stops
        // working, and the action leaves the chain and destroys itself.
        if (_meggie._actionChain.Count > 1 && _working)
        {
            var workingState = this.targetUsable.GetComponent<StateProgressBarWorking>();
            workingState.StopWorking();
            _meggie.RemoveFromChain();
            Destroy(this);
        }
        // If the usable carries neither progress-bar state, there is nothing left to work on, so
        // the action leaves the chain and ends.
        if (this.targetUsable.GetComponent<StateProgressBarWorking>() == null && targetUsable.GetComponent<StateProgressBarRequireActivate>() == null)
        {
            _meggie.RemoveFromChain();
            Destroy(this);
        }
    }
    public override void OnActionFire()
    {
        _working = true;
        this.targetUsable.OnActionFire(this);
    }
    public override void OnComplete()
    {
        // A usable without StateProgressBarWorking makes this throw. The exception is logged as a
        // warning and completion still continues.
        try
        {
            var workingState = targetUsable.GetComponent<StateProgressBarWorking>();
            workingState.StopWorking();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(e.Message + e.StackTrace);
        }
        base.OnComplete();
    }

    public override void OnDestroy()
    {
        try
        {
            this.targetUsable.GetComponent<StateProgressBarWorking>().StopWorking();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(e.Message + e.StackTrace);
        }
        // A helper returns home only when this is its last queued entry, so a helper with more
        // queued work keeps going.
        if (this.gameObject.tag == "Helper" && this.GetComponent<Controllable>()._actionChain.Count <= 1)
        {
            var navTarget = GameObject.FindGameObjectWithTag("HelperHome").GetComponent<Usable>().nodeNPC;
            this.GetComponent<Character>().MoveToNode(navTarget);
        }
        base.OnDestroy();
    }

    #endregion

    /// <summary>
    /// Repeats the interrupt steps from Update: stop the usable's work, leave the chain, and
    /// destroy this action.
    /// </summary>
    private void StopWorking()
    {
        var workingState = targetUsable.GetComponent<StateProgressBarWorking>();
        workingState.StopWorking();
        _meggie.RemoveFromChain();
        Destroy(this);
    }
}
