/*
 * Modal tutorial window that pauses the game until the player acts on usableToClick. Show fills in
 * localized text keyed by the object's name, saves and zeroes the time scale, sets the hint flag
 * and blocks every other usable. When the Controllable chain event reports an action on
 * usableToClick, Hide unblocks those usables and plays the outro. After the outro it restores the
 * time scale and starts nextPopUp, if one is set. Subclasses override which event closes the
 * pop-up and which objects are locked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TMInGameTutorialPopUp : MonoBehaviour
{
    public Animator animator;
    public Text message, header;
    public Usable usableToClick;
    public string nextPopUp = string.Empty;

    /// <summary>
    /// Holds only the usables this pop-up blocked, so usables that were already blocked stay
    /// blocked afterwards.
    /// </summary>
    protected  List<Usable> _disabledUsables = new List<Usable>();

    private float _prevTimeScale = 1;

    public virtual void Show()
    {
        SubscribeToEvent();
        if (message)
        {
            message.text = Singleton<LangManager>.Instance["message_" + name];
        }
        if (header)
        {
            header.text = Singleton<LangManager>.Instance["header_" + name];
        }
        // The previous scale is saved, so Hide returns to it rather than always to 1.
        _prevTimeScale = Time.timeScale;
        Time.timeScale = 0;
        TMInGameTutorialManager.isHintOn = true;
        gameObject.SetActive(true);
        if (animator)
        {
            animator.Play("WindowIn");
        }
        DisableObjects();
    }

    public virtual void Hide()
    {
        UnsubscribeFromEvent();
        EnableObjects();
        if (animator)
        {
            animator.Play("WindowOut");
            // The restore, deactivation and chaining wait for the length of the "WindowOut" clip,
            // so the outro can finish playing first.
            Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, "WindowOut"),
            () =>
            {
                Time.timeScale = _prevTimeScale;
                TMInGameTutorialManager.isHintOn = false;
                gameObject.SetActive(false);
                if (!String.IsNullOrEmpty(nextPopUp))
                {
                    TMInGameTutorialManager.Instance.TryPlayTutorial(nextPopUp);
                }
            }, true);
        }
        else
        {
            Time.timeScale = _prevTimeScale;
            gameObject.SetActive(false);
            TMInGameTutorialManager.isHintOn = false;
            if (!String.IsNullOrEmpty(nextPopUp))
            {
                TMInGameTutorialManager.Instance.TryPlayTutorial(nextPopUp);
            }
        }
    }

    protected virtual void SubscribeToEvent()
    {
        Controllable.OnActionChainAddEv += ActionAddToChainHandler;
    }

    protected virtual void UnsubscribeFromEvent()
    {
        Controllable.OnActionChainAddEv -= ActionAddToChainHandler;
    }

    protected virtual void DisableObjects()
    {
        foreach (Usable usable in FindObjectsOfType<Usable>())
        {
            // Usables that are already blocked are skipped, so EnableObjects never unblocks
            // something this pop-up didn't lock.
            if (usable != usableToClick && !usable.isBlocked)
            {
                _disabledUsables.Add(usable);
                usable.isBlocked = true;
            }
        }
    }

    protected virtual void EnableObjects()
    {
        foreach (Usable usable in _disabledUsables)
        {
            usable.isBlocked = false;
        }
        _disabledUsables.Clear();
    }

    private void ActionAddToChainHandler(Usable targetUsable, ActionData aData)
    {
        if (targetUsable == usableToClick)
        {
            Hide();
        }
    }

    /// <summary>
    /// This removes the static event handler if the pop-up is destroyed while it is still showing.
    /// </summary>
    private void OnDestroy()
    {
        UnsubscribeFromEvent();
    }
}
