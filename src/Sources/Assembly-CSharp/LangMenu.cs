/*
 * Language picker that shows on start and unblocks ChangeLangButton once visible. It hides itself
 * as soon as the language changes and sends "OnComplete" to the UI state machine when hidden.
 */
using UnityEngine;

public class LangMenu : BaseMenu
{
    public override void OnStart()
    {
        base.OnStart();
        Show(0f);
    }

    public override void OnShowComplete()
    {
        base.OnShowComplete();
        ChangeLangButton.blockedButtons = false;
    }

    public override void Awake()
    {
        base.Awake();
        // Paired with the removal in OnDestroy, so any language change closes this menu while it
        // exists.
        LangManager.OnChangeLanguageEv += LangManager_OnChangeLanguageEv;
    }

    void OnDestroy()
    {
        LangManager.OnChangeLanguageEv -= LangManager_OnChangeLanguageEv;
    }

    void LangManager_OnChangeLanguageEv()
    {
        OnExitButton();
    }

    public override void OnExitButton()
    {
        Utils.WaitFrame(this, () => Hide(0f));
    }

    public override void OnHideComplete()
    {
        base.OnHideComplete();
        TMUIManager.Instance.ChangeFSMState("OnComplete");
    }
}
