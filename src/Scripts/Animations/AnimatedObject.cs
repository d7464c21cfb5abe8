/*
 * Toggles or steps a visual state when triggered, in one of four ways chosen by the animation
 * type: playing start or stop animator states, swapping a sprite, swapping which of two renderers
 * is enabled, or playing indexed clips. The toggle modes share a swapped flag, so each trigger
 * flips between the start and stop state, and Restore flips it back only when it is set. The
 * indexed mode tracks a current index instead.
 */
using UnityEngine;

public enum AnimationType { AnimationSwap, SpriteSwap, SRSwap, Indexed }

public interface ITriggerable
{
    /// <summary>
    /// The int parameter is a target index for indexed clips and a matching key for animation
    /// swaps.
    /// </summary>
    void Trigger(int param = 0);
    void Restore(int param = 0);
}

public class AnimatedObject : MonoBehaviour, ITriggerable
{
    [SerializeField]
    private AnimationType _animationType;
    public AnimationType AnimationType
    {
        get { return _animationType; }
        set { _animationType = value; }
    }

    [System.Serializable]
    public struct AnimParamPair
    {
        private AnimatedObject animatedObject;
        private string param;
    }

    public SpriteRenderer startSR;
    public SpriteRenderer stopSR;

    public SpriteRenderer tarrgetSprite;
    public Sprite startSprite;
    public Sprite stopSprite;

    public Animator animator;
    public string startAnimation;
    public string stopAnimation;

    public int startIndex;
    public int endIndex;
    public bool isChained;

    public int currentIndex;

    /// <summary>
    /// SwapAnimation does nothing unless the given param equals this; with both left at 0 a default
    /// Trigger call matches.
    /// </summary>
    public int requiredParam;

    /// <summary>
    /// Shared by the three toggle modes; true after an odd number of successful toggles.
    /// </summary>
    private bool _isSwaped;

    public void Trigger(int param = 0)
    {
        switch (_animationType)
        {
            case AnimationType.AnimationSwap:
                SwapAnimation(param);
            break;
            case AnimationType.SpriteSwap:
                SwapSprites();
            break;
            case AnimationType.SRSwap:
                SwapRenderers();
            break;
            case AnimationType.Indexed:
                PlayNextClip(param);
            break;
        }
    }

    public void Restore(int param = 0)
    {
        // Indexed mode is not handled here, and a restore of an animation swap is still skipped if
        // param differs from requiredParam.
        if (_isSwaped)
        {
            switch (_animationType)
            {
                case AnimationType.AnimationSwap:
                    SwapAnimation(param);
                    break;
                case AnimationType.SpriteSwap:
                    SwapSprites();
                    break;
                case AnimationType.SRSwap:
                    SwapRenderers();
                    break;
            }
        }
    }

    private void SwapSprites()
    {
        // The first trigger shows startSprite, the next stopSprite, alternating.
        if(_isSwaped)
        {
            tarrgetSprite.sprite = stopSprite;
        }
        else
        {
            tarrgetSprite.sprite = startSprite;
        }

        _isSwaped = !_isSwaped;
    }

    private void SwapRenderers()
    {
        // The first trigger hides startSR and shows stopSR; the next reverses it.
        if(_isSwaped)
        {
            startSR.enabled = true;
            stopSR.enabled = false;
        }
        else
        {
            startSR.enabled = false;
            stopSR.enabled = true;
        }

        _isSwaped = !_isSwaped;
    }

    private void SwapAnimation(int param)
    {
        // Returns before toggling the flag, so a mismatched param leaves the state unchanged.
        if (param != requiredParam) return;

        if (_isSwaped)
        {
            if (!string.IsNullOrEmpty(stopAnimation))
                animator.Play(stopAnimation);
        }
        else
        {
            if (!string.IsNullOrEmpty(startAnimation))
                animator.Play(startAnimation);
        }

        _isSwaped = !_isSwaped;
    }

    private void PlayNextClip(int param)
    {
        // The first two guards block stepping further when the current index is already outside
        // the range in the requested sign's direction.
        if (param < 0 && currentIndex < startIndex)
            return;

        if (param > 0 && currentIndex > endIndex)
            return;

        if (currentIndex == param)
            return;


        if (isChained)
        {
            // Plays a transition clip named from the current and target index, e.g. startAnimation
            // "door", currentIndex 1, param 3 gives "door_1_3", then records 3 as current.
            string animationName = startAnimation.ToString() + "_" + currentIndex + "_" + param;
            animator.Play(animationName);
            currentIndex = param;
        }
        else
        {
            // Unchained clips play only for targets within startIndex to endIndex and leave
            // currentIndex unchanged.
            if (param < startIndex || param > endIndex)
                return;

            animator.Play(startAnimation + "_" + param);
        }
    }
}
