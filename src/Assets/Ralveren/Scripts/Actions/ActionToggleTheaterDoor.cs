/*
 * Plays door_open when the item reads open in any letter case, else door_closed.
 */
using UnityEngine;

class ActionToggleTheaterDoor : Action
{
	override public void Fire()
	{
		base.Fire();
		Usable u = GetComponent<Usable>();
		u.animator.Play(aData.item.ToLower() == "open" ? "door_open" : "door_closed");
	}
}
