/*
 * On completion switches off the scene's MovieSetController, if one exists, before the base
 * completion runs.
 */
using UnityEngine;
using System;

public class ActionDisableMovieSet : Action
{
    public override void OnComplete()
    {
        var MS = FindObjectOfType<MovieSetController>();
        if (MS != null)
        {
            MS.MovieSetEnabled = false;
        }
        base.OnComplete();
    }
}
