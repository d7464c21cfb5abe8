/*
 * Counts down the balance-sheet #duration for this state's id and sends OnTimeout once when it
 * reaches zero; a non-positive duration never fires.
 */
using UnityEngine;

internal class StateTimed : UsableState {

	public StateTimed() {
	}

	public override void Start() {
		base.Start();
		duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);
	}

	public void Update() {
		if (duration <= 0) {
			return;
		}
		duration -= Time.deltaTime;
		if (duration <= 0) {
			GetComponent<Usable>().SendFSMEvent("OnTimeout");
		}
	}

}
