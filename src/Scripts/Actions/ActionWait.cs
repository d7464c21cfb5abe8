/*
 * Waiting action with no per-frame logic. ForceTimeout marks it timed out and completes after a
 * fixed 0.2 s.
 */
using UnityEngine;
using System;

public class ActionWait : Action
{
	public override void Update()
    {
        
    }
	public virtual void ForceTimeout(float delay = 0f)
	{
		Utils.DelayedCall(this, 0.2f, delegate
		{
			this._timeout = true;
			base.OnComplete();
		});
	}
}
