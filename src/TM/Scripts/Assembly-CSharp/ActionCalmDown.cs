/*
 * Calms a brawl at the target table. Fire switches the table's brawl state on and stops this
 * action's timer. The action completes, which switches the state off again, once another action is
 * queued behind it in the character's action chain.
 */
using System;
using UnityEngine;

public class ActionCalmDown : Action
{
    private StateTableBrawl _brawl;
    private Controllable _controllable;
    
    public override void Fire ()
    {
        base.Fire();
        _brawl = targetUsable.GetComponent<StateTableBrawl>();
        if(!_brawl)
        {
            OnComplete();
            return;
        }
        IsTimerStopped = true;
        _brawl.ChangeState(true);
        _controllable = GetComponent<Controllable>();
    }

    public override void Update ()
    {
        base.Update ();
        if(_controllable && _controllable._actionChain.Count > 1)
        {
            OnComplete();
        }
    }

    public override void OnComplete ()
    {
        if(_brawl)
        {
            _brawl.ChangeState(false);
        }
        base.OnComplete ();
    }
}
