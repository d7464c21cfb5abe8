/*
 * Once started, flags every ActionMakeUpArtist then present in the scene to leave, and then
 * removes itself.
 */
using UnityEngine;

public class ActionLeaveAfter : Action
{
    // Use this for initialization
    void Start()
    {
        var makeups = GameObject.FindObjectsOfType<ActionMakeUpArtist>();
        foreach (var makeup in makeups)
        {
            makeup.forceLeave = true;
        }
        Destroy(this);
    }
}
