/*
 * Fires normally, then reports itself to the tutorial singleton if present.
 */
using UnityEngine;
using System;

public class ActionForceStock : Action
{
	public ActionForceStock()
	{
	}
	
	override public void Fire()
	{
		base.Fire();
		if (Tutorial.Instance)
		{
			Tutorial.Instance.OnActionFire(this);
		}
	}
}
