/*
 * A progress bar point with an animator that mirrors each Show, Hide and ShowComplete onto an
 * optional connected icon; connectedIcon links must not form a loop, since each call recurses into
 * the next.
 */
using UnityEngine;
using Engine.Base.UI;

public class ProgressBarIcon : ProgressBarPoint {

    public ProgressBarIcon connectedIcon;

    [Space(10)]
    public Animator animator;
    public string inAnimation;
    public string outAnimation;
    public string popAnimation;

    public void Show()
    {
        // Calls the base ShowComplete directly, so the override's pop animation does not play
        // here.
        base.ShowComplete(true);
        animator.Play(inAnimation);

        if(connectedIcon != null)
        {
            connectedIcon.Show();
        }
    }

    public void Hide()
    {
        base.ShowComplete(false);
        animator.Play(outAnimation);

        if (connectedIcon != null)
        {
            connectedIcon.Hide();
        }
    }

    public override void ShowComplete(bool noReset = true)
    {
        base.ShowComplete(noReset);

        if (animator != null)
        {
            animator.Play(popAnimation);
        }

        if(connectedIcon != null)
        {
            connectedIcon.ShowComplete(true);
        }
    }
}
