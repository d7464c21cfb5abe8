/*
 * Counts deliveries that follow a matching action. When the configured action fires with its sheet
 * parameter equal to param, a one-shot delivery handler is armed. The next completed
 * ActionDeliverItem whose parameter is "0" then bumps the counter, refreshes the meter and disarms
 * the handler. Reaching timesToService completes the objective.
 */
using UnityEngine;
using System.Collections;

public class SideObjectiveFullTray : SideObjective {
	
	public SideObjectiveFullTray() : base()
	{
					
	}
	
	public override void CheckAction(object sender, System.Collections.Hashtable args)
	{		
		if (sender.GetType().FullName == sideObjectiveInfo.action && args.ContainsKey(sideObjectiveInfo.sheetParam))
		{
			if (args[sideObjectiveInfo.sheetParam].ToString() == sideObjectiveInfo.param.ToString())
			{
				// Unsubscribing first keeps the delivery handler attached at most once, even if
				// the matching action repeats before a delivery.
				Action.OnActionCompleteEv-=CheckForDeliverItem;
				Action.OnActionCompleteEv+=CheckForDeliverItem;
			}
			else
				Action.OnActionCompleteEv-=CheckForDeliverItem;
		}
	}
	
	private void CheckForDeliverItem(object sender, System.Collections.Hashtable args)
	{
		if (sender.GetType().FullName == "ActionDeliverItem" && args.ContainsKey(sideObjectiveInfo.sheetParam) && args[sideObjectiveInfo.sheetParam].ToString() == "0")
		{
			sideObjectiveInfo.counter++;
			UpdateMeter();
			Action.OnActionCompleteEv-=CheckForDeliverItem;		
			if (sideObjectiveInfo.counter == sideObjectiveInfo.timesToService)
				OnComplete();
		}
	}
	
	protected override void Init()
	{
		if(_isInit)
			return;
		base.Init();
		Action.OnActionCompleteEv+=CheckAction;
	}
	
	public override void OnDestroy()
	{		
		base.OnDestroy();
		Action.OnActionCompleteEv-=CheckAction;	
		Action.OnActionCompleteEv-=CheckForDeliverItem;
		
	}	
}
