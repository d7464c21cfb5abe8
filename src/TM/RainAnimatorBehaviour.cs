/*
 * On entering its state, plays firstTimeAnimationName on layer 1 once, clearing the animator's
 * firstTime flag so that later entries skip it.
 */
using UnityEngine;

public class RainAnimatorBehaviour : StateMachineBehaviour
{
    public string firstTimeAnimationName = string.Empty;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        if (animator.GetBool("firstTime"))
        {
            animator.SetBool("firstTime", false);
            animator.Play(firstTimeAnimationName, 1);
        }
    }
}
