/*
 * Triggers the target table's brawl burst, then trims the character's action chain down to its
 * first two entries. When the table has no brawl state, the action completes at once.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class ActionCalmDownBurst : Action
{

    private StateTableBrawl _brawl;

    public override void Fire()
    {
        base.Fire();
        _brawl = targetUsable.GetComponent<StateTableBrawl>();
        if (!_brawl)
        {
            OnComplete();
            return;
        }
        _brawl.Burst();
        var controllable = GetComponent<Controllable>();
        for (int i = controllable._actionChain.Count - 1; i > 1; i--)
        {
            controllable._actionChain.RemoveAt(i);
        }
    }
}
