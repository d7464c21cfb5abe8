/*
 * On completion turns on or off every Togglable whose object name equals the item. An id ending in
 * "on" (for example LightsOn) turns them on and one ending in "off" turns them off, ignoring case.
 * Any other id leaves them unchanged.
 */
using UnityEngine;
using System;
using System.Linq;

public class ActionToggle : Action
{
    #region implemented abstract members of Action

    public override void OnComplete()
    {
        var togglables = FindObjectsOfType<Togglable>().Where(t => t.name == aData.item).ToArray();
        try
        {
            if (aData.id.ToLower().EndsWith("on"))
            {
                foreach (var t in togglables)
                {
                    t.Toggle(true);
                }
            }
            if (aData.id.ToLower().EndsWith("off"))
            {
                foreach (var t in togglables)
                {
                    t.Toggle(false);
                }
            }
        }
        catch (Exception e)
        {
            // Exceptions from Toggle are only logged, so base.OnComplete still runs.
            Debug.LogWarning("ActionToggle " + e.Message);
        }
        base.OnComplete();
    }

    #endregion
}
