/*
 * Adds up the positive amounts reported under sheetParam by completed actions whose type full name
 * is one of the space-separated names in action. The objective completes once the total reaches
 * param.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class SideObjectiveGetTip : SideObjective {

	
	public SideObjectiveGetTip( ) : base()
	{
		
	}
	
	public override void CheckAction(object sender, System.Collections.Hashtable args)
	{
		if (!isActive)
			return;
		
		if (sideObjectiveInfo.sideObjectiveCompleted)
			return;
		
		if (!args.ContainsKey(sideObjectiveInfo.sheetParam))
                       return;

        // The sender type must equal one of the listed names; zero or negative amounts are
        // skipped.
        if (sideObjectiveInfo.action.Split(' ').Where(n => n == sender.GetType().FullName).FirstOrDefault()  !=null &&
				        Utils.ToInt(args[sideObjectiveInfo.sheetParam].ToString()) > 0)
        {
	         OnSideObjectiveActionFire();
	         OnSideObjectiveActionComplete();	
	         // Adds the amount itself, so tips of 5 and 7 make 12.
	         sideObjectiveInfo.counter+=Utils.ToInt(args[sideObjectiveInfo.sheetParam].ToString());
	         UpdateMeter();
        }
		// Tested on every event that passes the guards; with >=, an overshoot still completes.
		if (sideObjectiveInfo.counter >= Utils.ToInt(sideObjectiveInfo.param) )
		{
		             OnComplete();				
		}
	}

	public override void UpdateMeter()
	{
	
		if(_sideObjectiveFill == null)
			return;
		// Fill is total over target, so 12 of 20 gives 0.6.
		_sideObjectiveFill.fillAmount = sideObjectiveInfo.counter / (float)Utils.ToInt(sideObjectiveInfo.param);
	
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
		
	}
}
