/*
 * On completion switches the scene's MovieSetController on, if one exists, then completes
 * normally.
 */
using UnityEngine;
using System;

public class ActionEnableMovieSet : Action
{
    public override void OnComplete()
    {
        var MS = FindObjectOfType<MovieSetController>();
        if (MS != null)
        {
            MS.MovieSetEnabled = true;
        }
        base.OnComplete();
    }
}
