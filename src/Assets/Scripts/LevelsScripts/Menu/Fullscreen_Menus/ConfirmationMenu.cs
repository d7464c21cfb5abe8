/*
 * Yes/no dialog that fills its title and question, remembers the menu that asked, and reports the
 * answer to it. On start it shows at once and turns on the mouse input blocker, which goes off
 * again when hiding completes. Either button first asks the UI manager's state machine for the
 * state "OnBackTo" plus the sender's GameObject name, then hides the dialog, and only then calls
 * OnYesButton or OnNoButton on the sender.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationMenu : BaseMenu 
{
    public Text title;

    public Text question;

    public Button yesBtn;

    public Button noBtn;

    private BaseMenu _target;

    [SerializeField]
    private GameObject _mouseInputBlocker;

    [System.Obsolete]
    public void Confirm(string title, string question, BaseMenu sender)
    {
        if (title != null)
        {
            this.title.text = title;
        }

        this.question.text = question;
        _target = sender;
    }

    public void Confirm(string id, BaseMenu sender, params string[] parameters)
    {
        // Texts come from keys built from id: for example, id "quit" reads confirm_quitHeader and
        // confirm_quitDescription, and the description is then used as a format string filled from
        // parameters.
        this.title.text = Singleton<LangManager>.Instance["confirm_" + id + "Header"];
        this.question.text = string.Format(Singleton<LangManager>.Instance["confirm_" + id + "Description"], parameters);
        _target = sender;
    }

    public override void OnStart() 
    {
        base.OnStart();
        _mouseInputBlocker.SetActive(true);
        Singleton<LangManager>.Instance.TranslateTextObjects();
        Show(0f);
    }

    public override void OnShowStart() 
    {
        base.OnShowStart();
    }

    public override void OnHideComplete() 
    {
        OnComplete();
        base.OnHideComplete();
        _mouseInputBlocker.SetActive(false);
    }

    public override void OnHideStart() 
    {
        base.OnHideStart();
    }

    public void Close() 
    {
        Singleton<BaseUIManager>.Instance.ChangeFSMState("OnBackTo" + _target.gameObject.name);
        Hide(0f);
    }

    public void YesButtonHandler() 
    {
        Close();
        _target.OnYesButton();
    }

    public void NoButtonHandler() 
    {
        Close();
        _target.OnNoButton();
    }

    private void Update() 
    {
        if (Input.GetKeyDown(KeyCode.Escape)) 
        {
            // Escape counts as No only when no state change is running and the dialog is the state
            // machine's active state.
            if(!_changingState 
                && Singleton<BaseUIManager>.Instance.fsm.ActiveStateName == "ConfirmationMenu"
            ) {
                NoButtonHandler();
            }
        }
    }

    public override void OnExitButton() 
    {
        //Nothing
    }
}
