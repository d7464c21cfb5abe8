/*
 * A UsableState that adds no behaviour of its own.
 */
using UnityEngine;

public class UsableStateBlocker : UsableState {
	public UsableStateBlocker() {
	}
}
