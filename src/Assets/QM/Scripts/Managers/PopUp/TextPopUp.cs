/*
 * Formats the message with the integer as its {0} argument and shows the pop-up. When an animator
 * is set, it plays the state and hides the pop-up after a fixed two seconds, not after the clip
 * length.
 */
using UnityEngine;

public class TextPopUp : BasePopUp
{
    [SerializeField]
    private UnityEngine.UI.Text _text;

    public override void Pop(string animationName, string text, int param)
    {
        if (_text != null)
        {
            _text.text = string.Format(text, param.ToString());
        }

        gameObject.SetActive(true);

        if (animator != null)
        {
            if (animator.parameters.Length > 0)
            {
                animator.SetInteger(animator.parameters[0].name, param);
            }

            animator.Play(animationName);
            Utils.DelayedCall(this, 2, () =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
