/*
 * Sets the character's animation prefix from the action's item, adding an underscore unless one is
 * there ("walk" becomes "walk_"). It then fires and completes at once.
 */
using System;
using UnityEngine;

public class ActionAddAnimationPrefix : Action
{
	public override void Fire()
	{
		if (this.aData.item.EndsWith("_") == true)
		{
			base.GetComponent<Character>().animPrefix = this.aData.item;
        }
        else
        {
            base.GetComponent<Character>().animPrefix = this.aData.item + "_";
        }
		base.Fire();
		this.OnComplete();
	}
}
