/*
 * Unity component that holds a single public count, timesServed, on its GameObject.
 */
using UnityEngine;

public class SideObjectiveInfoHolder : MonoBehaviour {
	
	public int timesServed;
}
