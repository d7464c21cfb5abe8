/*
 * Destroys the tutorial object if one exists, then services itself without the base fire.
 */
using UnityEngine;
using System;

public class ActionTutorialEnd : Action
{
	public ActionTutorialEnd()
	{
	}
	
	override public void Fire()
	{
		if (Tutorial.Instance)
		{
			Destroy(Tutorial.Instance.gameObject);
		}
		Service();
	}
}
