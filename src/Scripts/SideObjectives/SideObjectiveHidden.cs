/*
 * Tracks hidden-item pickups through the base CheckAction and refreshes the meter after each pick.
 * Once the objective reports completion, every object named in the space-separated enabledObjects
 * list is looked up under the current scene's root, including inactive ones, and deactivated.
 */
using UnityEngine;
using System.Collections;

public class SideObjectiveHidden : SideObjective {
	
	public SideObjectiveHidden()
						:base()
	{
		
	}
	
	public override void CheckAction(object sender, System.Collections.Hashtable args)
	{
		base.CheckAction(sender, args);
			
		UpdateMeter();
			
		if (sideObjectiveInfo.sideObjectiveCompleted)
		{
			CleanUp();
		}
	}
	
	private void CleanUp()
	{
		string objList = sideObjectiveInfo.enabledObjects;
		string[] splitObjList = objList.Split(' ');
		GameObject parRoot = GameObject.Find(TMInitManager.currentScene);
		foreach (string go in splitObjList)
		{
			Transform child = Utils.FindChildIncludingDeactivated(parRoot.transform, go);
			// Names that are not found under the root are skipped.
			if (child != null)
				child.gameObject.SetActive(false);
		}
	}
	
	protected override void Init()
	{
		if(_isInit)
			return;
		base.Init();
		Action.OnActionHiddenPicked += CheckAction;
	}
	
	public override void OnDestroy()
	{		
		base.OnDestroy();
		Action.OnActionHiddenPicked -= CheckAction;
	}		
}
