/*
 * Negative objective that starts completed and fails as soon as a mood change event from the
 * configured sender carries the value in param.
 */
using UnityEngine;
using System.Collections;

public class SideObjectiveChangeMoodNegative : SideObjective
{
	public override void Start()
	{
		base.Start();
		sideObjectiveInfo.sideObjectiveCompleted = true;
	}

	// Only change mood is defined, the others are normal
	public override void CheckAction(System.Object sender, Hashtable args)
	{
		// Once failed, completed is false, so further mood changes are ignored.
		if(!sideObjectiveInfo.sideObjectiveCompleted) return;
		if(!args.ContainsKey(sideObjectiveInfo.sheetParam)) return;

		// Only an exact match on the single param value fails it; param is not split here.
		if (sender.GetType ().FullName == sideObjectiveInfo.action && args[sideObjectiveInfo.sheetParam].ToString() == sideObjectiveInfo.param) 
		{
			Fail();
		}
	}

	protected override void Init() 
	{
		if(_isInit) return;
		base.Init();
		Character.OnChangeMoodEv += CheckAction;
	}

	public override void OnDestroy() 
	{
		base.OnDestroy();
		Character.OnChangeMoodEv -= CheckAction;
	}
}
