/*
 * Shows the pop-up, writes the integer into the animator's first parameter if it has one, plays
 * the named state, and hides the object again once that clip's length has passed.
 */
using UnityEngine;

public class BasePopUp : MonoBehaviour
{
    [SerializeField]
    protected Animator animator;

    public virtual void Pop(string animationName, string text, int param)
    {
        gameObject.SetActive(true);
        if (animator != null)
        {
            if (animator.parameters.Length > 0)
            {
                animator.SetInteger(animator.parameters[0].name, param);
            }

            animator.Play(animationName);
            Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, animationName), () =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
