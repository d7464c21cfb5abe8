/*
 * UsableState that adds nothing; all behaviour comes from the base.
 */
using UnityEngine;

public class StateSimple : UsableState
{

}
