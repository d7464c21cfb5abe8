/*
 * Fire forwards the action to the usable from GetActionUsable, skipping this when there is none,
 * and then runs the base Fire.
 */
using UnityEngine;


public class ActionStartTimer : Action
{
	public override void Fire()
	{
		OnActionFire();
		base.Fire();
	}
	public override void OnActionFire()
	{
		Usable _target = GetActionUsable();
		if(_target == null)
		{
			return;
		}
		_target.OnActionFire(this);
	}
	public override void OnComplete()
	{

		base.OnComplete();
	}
}
