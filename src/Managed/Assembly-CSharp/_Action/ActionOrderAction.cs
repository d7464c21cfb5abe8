/*
 * An order that shows its required items in a bubble and is serviced once DoAction has delivered
 * every one of them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActionOrderAction : Action
{
	private ImageBubble _imageBubble;

	private List<string> _requiredActions = new List<string>();

	public override void Fire()
	{
		base.Fire();
		_imageBubble = GetActionUsable().imageBubble;
		// The item field is space-separated, so "a b" requires two entries.
		_requiredActions = aData.item.Split(' ').ToList();
		if ((bool)_imageBubble)
		{
			_imageBubble.CallBubble(this, _requiredActions);
		}
	}

	public void DoAction(string item)
	{
		// Unknown names are ignored; each call removes one occurrence, so duplicates need repeated
		// deliveries.
		if (!_requiredActions.Contains(item))
		{
			return;
		}
		_requiredActions.Remove(item);
		if (_requiredActions.Count == 0)
		{
			// PreService is a subclass hook that runs just before Service.
			PreService();
			Service();
		}
		else if ((bool)_imageBubble)
		{
			_imageBubble.CallBubble(this, _requiredActions);
		}
	}

	public virtual void PreService()
	{
	}

	public override void OnDestroy()
	{
		if ((bool)_imageBubble)
		{
			_imageBubble.CloseBubble();
		}
		base.OnDestroy();
	}
}
