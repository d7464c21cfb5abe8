/*
 * Adds nothing to ActionCompound; all behaviour is inherited.
 */
using UnityEngine;

public class ActionPlaceCompound : ActionCompound
{

}
