/*
 * Shows a line bubble for a theater character only while a StateTheaterEmpty object exists;
 * otherwise it waits for usable-state start events, which also set satisfaction to 100 and close
 * the bubble once entering starts.
 */
using UnityEngine;
using System.Collections;
using System;

public class ActionTheaterLine : Action
{
	ImageBubble _imageBubble;

	bool _satisfactionSet;

	public ActionTheaterLine()
	{
	}

	/// <summary>
	/// While no StateTheaterEmpty exists, the base per-frame update is skipped entirely.
	/// </summary>
	public override void Update()
	{
		if (!FindObjectOfType<StateTheaterEmpty>())
			return;
		else
			base.Update();
	}

	override public void Fire()
	{
		if (FindObjectOfType<StateTheaterEmpty>())
		{
			// The flag keeps satisfaction from being forced to 100 again on later fires.
			if (!_satisfactionSet)
			{
				GetComponent<Satisfaction>().SatisfactionLevel = 100;
				_satisfactionSet = true;
			}
			CallBubble();
		}
		else
			UsableState.OnStateStartEv += OnStateStartEvHanlder;

		base.Fire();
	}

	/// <summary>
	/// Prefers the bubble of the action's usable and falls back to the bubble of the theater queue
	/// node the character stands on; if neither exists, no bubble is shown.
	/// </summary>
	void CallBubble()
	{
		Usable u = GetActionUsable();
		if (u && u.imageBubble)
		{
			u.imageBubble.CallBubble(this, aData.img, false);
			_imageBubble = u.imageBubble;
		}
		else
		{
			NodeQueueTheater n = GetComponent<Character>().GetCurrentNode() as NodeQueueTheater;
			if (n)
			{
				_imageBubble = n.imageBubble;
				n.imageBubble.CallBubble(this, aData.img, false);
			}
		}
	}


	override public void OnNodeReach(Node node)
	{
		NodeQueueTheater n = node as NodeQueueTheater;
		if (n)
		{
			if (FindObjectOfType<StateTheaterEmpty>())
			{
				if (n.imageBubble)
				{
					n.imageBubble.CallBubble(this, aData.img, false);
					_imageBubble = n.imageBubble;
				}
			}
			else
				UsableState.OnStateStartEv += OnStateStartEvHanlder;
		}

		base.OnNodeReach(node);
	}

	override public void OnMove()
	{
		// if movement is canceled (because the node is not free) then close the bubble
		if (_imageBubble)
			_imageBubble.CloseBubble();

		base.OnMove();
	}


	/// <summary>
	/// Every state start resets satisfaction to 100; only the empty state shows the bubble and
	/// unsubscribes, while the entering state closes any open bubble.
	/// </summary>
	void OnStateStartEvHanlder(object sender, Hashtable args)
	{
		try
		{
			GetComponent<Satisfaction>().SatisfactionLevel = 100;
			_satisfactionSet = true;
			if (sender is StateTheaterEmpty)
			{
				CallBubble();
				UsableState.OnStateStartEv -= OnStateStartEvHanlder;
			}

			if (sender is StateTheaterEntering && _imageBubble)
				_imageBubble.CloseBubble();
		}
		catch { }
	}

	public override void OnDestroy()
	{
		UsableState.OnStateStartEv -= OnStateStartEvHanlder;
		Destroy(GetComponent<Satisfaction>());
		base.OnDestroy();
	}
}
