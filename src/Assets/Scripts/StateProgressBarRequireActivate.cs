/*
 * A usable state that shows an "exclamation" bubble during gameplay, through the Usable's image
 * bubble when one is set or else a Bubble component added on demand. It follows timeline starts to
 * reshow or close that bubble, and on an action closes it and sends "OnService" to the Usable.
 */
using UnityEngine;
using System;
using System.Collections;

public class StateProgressBarRequireActivate : UsableState
{
	private Bubble _bubble = null;
	private Usable _usable;

	public override void Start()
	{
		base.Start();
		_usable = GetComponent<Usable>();
		TMLevel.OnTimelineStart += this.TimelineStartHandler;
		// Only shows the bubble if gameplay is already running; otherwise the Gameplay timeline
		// case shows it later.
		if (Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
		{
			_bubble = GetComponent<Bubble>();
			if(_bubble == null)
			{
				_bubble = gameObject.AddComponent<Bubble>();
			}
			if(_usable.imageBubble)
			{
				_usable.imageBubble.CallBubble (this, "exclamation", true);
			}
			else
			{
				_bubble.AddImageBubble("exclamation");
			}
		}
	}

	private void TimelineStartHandler(System.Object sender, Hashtable args)
	{
		// Events without a timelineType key are ignored.
		if (! args.ContainsKey("timelineType"))
		{
			return;
		}
		switch(args["timelineType"].ToString())
		{
		case "Intro":
			// Intro leaves the bubble unchanged.
			break;
		case "Gameplay":
			_bubble = GetComponent<Bubble>();
			if(_bubble == null)
			{
				_bubble = gameObject.AddComponent<Bubble>();
			}
			if(_usable.imageBubble)
			{
				_usable.imageBubble.CallBubble (this, "exclamation", false);
			}
			else
			{
				_bubble.AddImageBubble("exclamation");
			}
			break;
		case "Outro":
			if(_bubble)
			{
				_bubble.TryDestroyCurrentBubble();
			}
			if (_usable.imageBubble) 
			{
				_usable.imageBubble.CloseBubble (false);
			}
			break;
		}
	}

	public override void OnActionFire(Action action)
	{
		if(_bubble)
		{
			_bubble.TryDestroyCurrentBubble(true);
		}
		if(_usable && _usable.imageBubble)
		{
			_usable.imageBubble.CloseBubble (false);
		}
		GetComponent<Usable>().SendFSMEvent("OnService");
	}

	void OnDestroy()
    {
		// Removes the static-event subscription made in Start.
		TMLevel.OnTimelineStart -= this.TimelineStartHandler;
	}
}
