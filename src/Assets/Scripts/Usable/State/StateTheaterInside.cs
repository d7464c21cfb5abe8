/*
 * While inside, hands each fired action to the first StateTheaterLeaving found in the scene, if
 * there is one.
 */
using UnityEngine;

public class StateTheaterInside : UsableState {
	public StateTheaterInside() {}

	public override void OnActionFire(Action action) {
		var stateTheaterLeaving = Object.FindObjectOfType<StateTheaterLeaving>();
		if (stateTheaterLeaving) {
			stateTheaterLeaving.OnActionFire(action);
		}
	}

}
