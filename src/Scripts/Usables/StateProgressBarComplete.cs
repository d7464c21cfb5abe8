/*
 * Adds no behaviour of its own beyond UsableState.
 */
using UnityEngine;

public class StateProgressBarComplete : UsableState
{

}
