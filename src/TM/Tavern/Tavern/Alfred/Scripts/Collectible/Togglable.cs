/*
 * Shows or hides a single target object. Start applies defaultState unless skipStart is set, and
 * Toggle sets the state directly. Any exception, such as one from an unassigned target, is logged
 * instead of thrown.
 */
using System;
using UnityEngine;

public class Togglable : MonoBehaviour
{
    [Tooltip("false is hidden")]
    public bool defaultState;
    public bool skipStart;
    public GameObject objectToToggle;

    void Start()
    {
        if (skipStart) { return; }
        try
        {
            objectToToggle.SetActive(defaultState);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + e.StackTrace);
        }
    }

    public void Toggle(bool state)
    {
        try
        {
            objectToToggle.SetActive(state);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + e.StackTrace);
        }
    }
}
