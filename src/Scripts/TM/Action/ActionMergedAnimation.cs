/*
 * Hides every sprite under the object named by aData.item when it fires. An id ending in "Show"
 * makes them reappear one frame after completion; any other id destroys that object on completion.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActionMergedAnimation : ActionStory
{
    private GameObject actor;
    private bool showHiddenAtEnd;
    private List<SpriteRenderer> sr = new List<SpriteRenderer>();

    public override void Fire()
    {
        showHiddenAtEnd = aData.id.EndsWith("Show");
        actor = GameObject.Find(aData.item);
        sr = actor.transform.GetComponentsInChildren<SpriteRenderer>().ToList();
        foreach (var spriteRenderer in sr)
        {
            spriteRenderer.enabled = false;       
        }

        if (showHiddenAtEnd)
        {
            // The timer runs on the actor's own MonoBehaviour and parses the duration as
            // invariant-culture seconds, so "2.5" gives 2.5 seconds.
            Utils.DelayedCall(actor.GetComponent<MonoBehaviour>(), float.Parse(aData.duration, System.Globalization.CultureInfo.InvariantCulture), () => OnComplete(), true);
        }

        base.Fire();
    }

    public override void Update()
    {
        // In Show mode the story click handling is off, so only the timer ends the action.
        if (!showHiddenAtEnd)
            base.Update();
    }

    public override void OnComplete()
    {
        if (showHiddenAtEnd)
        {
            Utils.WaitFrame(actor.GetComponent<MonoBehaviour>(), () =>
            {
                foreach (var spriteRenderer in sr)
                {
                    spriteRenderer.enabled = true;
                }
            });   
        }
        else
        {
            Destroy(actor);
        }
        base.OnComplete();
    }
}
