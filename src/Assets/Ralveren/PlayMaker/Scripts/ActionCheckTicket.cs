using UnityEngine;
using System.Collections.Generic;
using System;

public class ActionCheckTicket : Action
{
	SpriteRenderer _ticketControl;
	
	public ActionCheckTicket()
	{
	}

	override public void Fire()
	{
		// get the spritrender of the ticket control
		_ticketControl = Utils.FindChildIncludingDeactivated(targetUsable.transform, "ticketControl").GetComponent<SpriteRenderer>();
		
		//hide control
		_ticketControl.enabled = false;

		//fire the action to play the animation
		base.Fire();
	}
	
	override public void OnComplete()
	{
		StateTheaterEntering entering = targetUsable.GetComponent<StateTheaterEntering>();
		if (entering)
			entering.LetIn();
		
		Controllable c = GetComponent<Controllable>();
		
		List<Controllable.ActionChainElement> remElements = new List<Controllable.ActionChainElement>();
		foreach (Controllable.ActionChainElement ae in c._actionChain)
		{
			if(ae.targetUsable == targetUsable)
			{
				remElements.Add(ae);
			}

		}
		
		//remove the first element
		if(remElements.Count > 0)
			remElements.RemoveAt(0);
		
		//remove the rest
		foreach(Controllable.ActionChainElement ae in remElements)
		{
			c._actionChain.Remove(ae);

		}
		
		if (!targetUsable.nodeNPC.Free)
		{
			if (entering)
			{
				//add desired action to the beginning of the queue
				c.InsertToChain(1, targetUsable, aData);
			}
		}
			
		_ticketControl.enabled = true;

		base.OnComplete();
	}


}
