/*
 * An infinite order with no satisfaction that times out at day end.
 */
using System;
using UnityEngine;

public class ActionOrderInfinite : ActionRequireItem
{
	public override void Init(ActionData aData)
	{
		UnityEngine.Object.Destroy(GetComponent<Satisfaction>());
		aData.usessatisfaction = string.Empty;
		if (!GetComponent<Character>())
		{
			// Without a Character, it looks for the first character tagged Infinite and services
			// that character's action one frame later.
			Character character = Array.Find(UnityEngine.Object.FindObjectsOfType<Character>(), (Character c) => c.tag == "Infinite");
			// If that character already carries this action, this copy removes itself and init
			// stops.
			if ((bool)character.GetComponent<ActionOrderInfinite>())
			{
				UnityEngine.Object.Destroy(this);
				return;
			}
			Utils.WaitFrame(this, delegate
			{
				character.GetComponent<Action>().Service();
			});
		}
		else
		{
			// On a character, it takes over the item list from the copy on the level and destroys
			// that copy, so the list is used once.
			ActionOrderInfinite component = Singleton<TMLevel>.Instance.GetComponent<ActionOrderInfinite>();
			if (component != null)
			{
				aData.item = component.aData.item;
				UnityEngine.Object.Destroy(component);
			}
		}
		TMLevel.OnDayEnd += Timeout;
		base.Init(aData);
	}

	public override void Fire()
	{
		// Only a character's copy fires and redraws the bubble with the current required items.
		if (!GetComponent<Character>())
		{
			return;
		}
		base.Fire();
		if (_imageBubble != null)
		{
			_imageBubble.CloseBubble();
			_imageBubble.CallBubble(this, recentRequireItemList, true);
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		TMLevel.OnDayEnd -= Timeout;
	}
}
