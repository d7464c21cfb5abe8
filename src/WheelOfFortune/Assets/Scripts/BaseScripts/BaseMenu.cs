/*
 * Base class for UI menus that fade or animate in and out and block input while they move. Show
 * runs OnShowStart, fades the CanvasGroup and the outlines with iTween (or defers to an Animator),
 * then reaches OnShowComplete. Hide waits _animDelay, fades out, and ends in OnHideComplete. Both
 * routes go through UserInputBlocker, which adds the menu to a static set shared by every menu.
 * The static _changingState flag stays true until that set empties again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;


public abstract class BaseMenu : Singleton<BaseMenu> {

    [Header("Animator is optional")]
    public Animator windowAnimationController;

    public CanvasGroup canvasGroup;
    /// <summary>
    /// Shared by all menus: set when any menu starts showing or hiding, and cleared only once
    /// AnimatingMenus is empty or ClearInputBlockList runs.
    /// </summary>
    [Space(5f)] protected static bool _changingState = false;
    /// <summary>
    /// Menus whose UserInputBlocker delay is still running; each menu appears at most once.
    /// </summary>
    protected static HashSet<BaseMenu> AnimatingMenus = new HashSet<BaseMenu>();
    
    [SerializeField] Outline[] _outlines;
    [SerializeField] protected Button _closeButton;
    [SerializeField] protected  float _animDelay = 0.35f;

    public bool hideOnStart = true;
    protected bool _isInit = false;
        
    /// <summary>
    /// Falls back to the CanvasGroup on this object when none was assigned in the inspector.
    /// </summary>
    public virtual void OnStart() {
        if (canvasGroup == null) { 
            canvasGroup = GetComponent<CanvasGroup>();
        }
        LangManager.Instance.TranslateTextObjects(null);
    }

    public virtual void OnComplete(){}

    /// <summary>
    /// Reads the CanvasGroup from the component, not the field, and does nothing if there is none.
    /// OnShowStart activates the object before any fade. With an Animator the alpha is left alone
    /// and OnShowComplete plays the clip.
    /// </summary>
    public virtual void Show(float time = 0f) {
        var cg = GetComponent<CanvasGroup>();

        if (cg  == null) {
            return;
        }

        OnShowStart();
        // play show animation if available, if an animation controller is available to this script
        if (windowAnimationController == null) {
            if (time != 0f) { 
                // Tweens 0 to 1 over time seconds, ignoring timeScale, and applies the same value
                // to alpha and to each outline's alpha. iTween then calls OnShowComplete by name
                // when it finishes.
                iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", time, "onupdate", new Action<object>(newVal => {
                    cg.alpha = (float)newVal;
                    if (_outlines != null) {
                        foreach (Outline outline in _outlines) {
                            outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, (float)newVal);
                        }
                    }
                }), "oncomplete", "OnShowComplete", "ignoretimescale", true));
            } else {
                cg.alpha = 1f;
                OnShowComplete();
            }   
        }
        else OnShowComplete();
    }

    /// <summary>
    /// Order matters here. OnHideStart starts the input block that later deactivates the object,
    /// and the fade begins only after _animDelay. Example with no Animator, the default 0.35s delay
    /// and time 0.5: the fade runs from 0.35s to 0.85s, and the object is deactivated at 1s.
    /// </summary>
    public virtual void Hide(float time = 0f) {
        if (canvasGroup == null) {
            return;
        }
        _changingState = true;
        OnHideStart();
        Utils.DelayedCall(BaseUIManager.Instance, _animDelay, () => {
            // Unity's overloaded equality makes a destroyed menu compare equal to null. In that
            // case the fade is skipped and only OnHideComplete runs.
            if (this == null) {
                OnHideComplete();
                return;
            }
            if (windowAnimationController == null) {
                iTween.ValueTo(gameObject, iTween.Hash(
                    "from", 1f, 
                    "to", 0f, 
                    "time", time, 
                    "onupdate", new Action<object>(newVal => {
                        canvasGroup.alpha = (float)newVal;
                        if (_outlines != null) {
                            foreach (Outline outline in _outlines) {
                                outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, (float)newVal);
                            }
                        }
                    }),
                    "oncomplete", "OnHideComplete", 
                    "ignoretimescale", true));
            }
            else OnHideComplete();
        }, true);
    }

    public virtual void OnShowComplete() { //called after show if no show hudTransition
        // Without an Animator, input stays blocked for 0.25s. With one, it stays blocked for the
        // length of the WindowIn clip.
        float useInput = 0.25f;
        if (windowAnimationController != null) {
            windowAnimationController.Play("WindowIn");
            useInput = Utils.GetAnimationClipDuration(windowAnimationController, "WindowIn");
        }

        UserInputBlocker(useInput, false);
    }

    /// <summary>
    /// Keeps _changingState true until every animating menu's delay has passed. Example: menu A
    /// blocks for 0.25s and menu B for 1s, so the flag clears at 1s. Because the set holds each
    /// menu once, a second block on the same menu is removed by whichever delay ends first.
    /// </summary>
    public virtual void UserInputBlocker(float time  =0.25f, bool isHide = false) {
        _changingState = true;
        AnimatingMenus.Add(this);
        Utils.DelayedCall(this, time, () => {
            AnimatingMenus.Remove(this);
            if (isHide) {
                // Hiding deactivates the object only after the block time, so the out animation
                // can play first.
                gameObject.SetActive(false);
            }
            if (AnimatingMenus.Count == 0) {
                _changingState = false;
            }
        },  true);
    }

    /// <summary>
    /// Drops all pending blocks at once. Delayed calls still running later will remove nothing and
    /// clear the flag again.
    /// </summary>
    public virtual void ClearInputBlockList() {
        AnimatingMenus.Clear();
        _changingState = false;
    }

    public virtual void OnHideComplete() { //called after hide if no show hudTransition
    }

    public virtual void InitButtons(){}

    public virtual void OnShowStart() {
        gameObject.SetActive(true);
        _changingState = true;
        // Tries a per-type sound named after the full class name first, and falls back to the
        // generic menu sound when TryPlaySound reports false.
        if (!SoundManager.Instance.TryPlaySound("On" + GetType().FullName + "Show", 0f))
            SoundManager.Instance.TryPlaySound("OnMenuShow", 0f);
    }
    
    public virtual void OnHideStart() {
        // Without an Animator the block, and so the deactivation, lasts 1s. With one, it lasts the
        // WindowOut clip's length.
        float useInput = 1f;
        if (!SoundManager.Instance.TryPlaySound("On" + GetType().FullName + "Hide", 0f)) { 
            SoundManager.Instance.TryPlaySound("OnMenuHide", 0f);
        }
        if (windowAnimationController != null) {
            windowAnimationController.Play("WindowOut");
            useInput = Utils.GetAnimationClipDuration(windowAnimationController, "WindowOut");
        }
        UserInputBlocker(useInput, true);
    }

    protected virtual void OnEnable() {
       
    }

    protected virtual void OnDisable() {
        // Puts the Animator into its WindowHidden state whenever the menu is disabled.
        if(windowAnimationController != null)
            windowAnimationController.Play("WindowHidden");
    }

    public abstract void OnExitButton();

    public virtual void OnYesButton() {
    }
    
    public virtual void OnNoButton() {
    }

    void Update()
    {
        // Debug helper: pressing T lists the menus currently holding the input block.
        if(Input.GetKeyDown("t"))
            foreach (var menu in AnimatingMenus) {
                Debug.Log(menu.name);
            }
    }
}
