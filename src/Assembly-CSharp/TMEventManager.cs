/*
 * An empty Unity component: it adds no fields or behaviour to any GameObject it is attached to.
 */
#region Using directives

using UnityEngine;

#endregion

public class TMEventManager : MonoBehaviour 
{
}
