/*
 * Puts a character and its target table into infinite-eating mode by retagging them and swapping
 * the usable's state machine.
 */
using UnityEngine;

public class ActionInitiateInfiniteEating : ActionSimple
{
	public override void Init(ActionData aData)
	{
		base.Init(aData);
		Character component = GetComponent<Character>();
		component.tag = "Infinite";
		Usable targetUsable = component.GetTargetUsable();
		if ((bool)targetUsable)
		{
			// The old FSM object is destroyed first; the loaded prefab instance is parented under
			// the usable and becomes its state FSM.
			Object.Destroy(targetUsable.GetComponentInChildren<PlayMakerFSM>().gameObject);
			PlayMakerFSM playMakerFSM = Object.Instantiate(Resources.Load<PlayMakerFSM>("Prefabs/UsableFSM/usableInfiniteTableFSM"));
			playMakerFSM.transform.SetParent(targetUsable.transform);
			targetUsable.usableStateFSM = playMakerFSM;
			targetUsable.transform.parent.tag = "Infinite";
			// Every child of the usable's parent is tagged Infinite as well.
			foreach (Transform item in targetUsable.transform.parent)
			{
				Transform transform = item.transform;
				if (transform.tag != null)
				{
					transform.tag = "Infinite";
				}
			}
		}
	}
}
