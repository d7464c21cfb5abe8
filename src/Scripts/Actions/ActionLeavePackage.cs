/*
 * Adds no behaviour beyond Action; only its type name differs.
 */
using UnityEngine;

public class ActionLeavePackage : Action
{
}
