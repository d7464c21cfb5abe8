/*
 * Side objective driven by action and state fire events. When sideObjectiveInfo.time is above
 * zero, matches only count within a rolling window: each match is timestamped, and Update drops
 * the oldest stamp and lowers counter once it is older than time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SideObjectieFire : SideObjective
{
	private Queue<float> timeQueue = new Queue<float>();

	// If time is 0, call parent action, else queue the first event
	public override void CheckAction(System.Object sender, Hashtable args)
	{
		if(sideObjectiveInfo.time == 0)
		{
			base.CheckAction(sender, args);
		}else
		{
			if(!args.ContainsKey(sideObjectiveInfo.sheetParam)) return;
			// param holds values separated by whitespace; any one of them matching the event value
			// counts.
			if (sender.GetType ().FullName == sideObjectiveInfo.action 
				&& sideObjectiveInfo.param.Split().Contains(args [sideObjectiveInfo.sheetParam].ToString ())) 
			{
				timeQueue.Enqueue(Time.time);
			}
			base.CheckAction(sender, args);
		}
	}

	private void Update () 
	{
		if(sideObjectiveInfo.time == 0) return;
		if(sideObjectiveInfo.sideObjectiveCompleted) return;
		if(timeQueue.Count == 0) return;

		// Example: with time 5 and a match at 10 s, counter falls by one once Time.time passes 15.
		if(Time.time - timeQueue.Peek() > sideObjectiveInfo.time)
		{
			timeQueue.Dequeue();
			sideObjectiveInfo.counter -=1;
			UpdateMeter();
		}
	}

	// Subscribe to function fire events
	protected override void Init() 
	{
		if(_isInit) return;
		base.Init();
		Action.OnActionFireEv += CheckAction;
		UsableState.OnStateFireEv += CheckAction;
	}

	// Unsubscribe to function fire events
	public override void OnDestroy() 
	{
		base.OnDestroy();
		Action.OnActionFireEv -= CheckAction;
		UsableState.OnStateFireEv -= CheckAction;
	}
}
