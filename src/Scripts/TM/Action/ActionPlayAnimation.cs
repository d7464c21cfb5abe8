/*
 * Plays this object's emotion clip by swapping it into the Animator's idle state through an
 * override controller, then completes at once.
 */
using System;
using UnityEngine;

/**
 * @class 		ActionPlayAnimation
 * @description Plays an animation.
 * @usage		Story, update();
 */
public class ActionPlayAnimation : Action
{
    public override void Fire()
    {
        var anim = gameObject.GetComponent<Animator>();
        AnimatorOverrideController aoc = new AnimatorOverrideController();
        aoc.runtimeAnimatorController = anim.runtimeAnimatorController;
        // The "(Clone)" suffix is removed so that an instantiated copy looks up clips under its
        // source object's name.
        AnimationClip newclip =
            Singleton<AnimationManager>.Instance.GetAnimation(gameObject.name.Replace("(Clone)", string.Empty),
                aData.emot);
        // If no clip is found, the controller is left as it was and "idle" plays whatever clip it
        // already holds.
        if (newclip != null)
        {
            aoc["idle"] = newclip;
            anim.runtimeAnimatorController = aoc;
        }

        anim.Play("idle");
        OnComplete();
    }

}
