/*
 * Runs the achievement room. On start it raises OnAchievementMenuOn and shows itself; each time
 * showing begins, it reloads every AchievementObject from the current profile and hides the info
 * frame and the input blocker. Leaving through the back button, Escape or the exit button raises
 * OnAchievementMenuOff, switches the UI state machine and unloads "AchievementRoom" one second
 * later. It also reloads the tiles when PlayerProfileMenu reports a player selection, subscribing
 * in Start and unsubscribing in OnDestroy.
 */
using PlayerProfileNS;
using UnityEngine;
using UnityEngine.UI;

public delegate void AchievementMenuEvent();
public class AchievementMenu : BaseMenu
{
    public Button _backButton;
    public AchievementInfoFrame infoFrame;
    public AchievementObject[] _achievementObjects;

    [SerializeField]
    private GameObject _mouseInputBlocker;

    public static event AchievementMenuEvent OnAchievementMenuOn;
    public static event AchievementMenuEvent OnAchievementMenuOff;

    /// <summary>
    /// While true, Escape does not leave the menu.
    /// </summary>
    public bool isFrameOpen;

    #region INIT/INITIALIZE

    public void Initialize()
    {
        if (_isInit)
        {
            return;
        }
        Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);
    }

    public void LoadAchiProfiledata()
    {
        foreach(AchievementObject achiObj in _achievementObjects){
            achiObj.LoadAchiProfileData();
        }
    }

    #endregion

    #region MENU

    public override void OnStart()
    {
        Initialize();

        if (OnAchievementMenuOn != null)
        {
            OnAchievementMenuOn.Invoke();
        }

        Show(.1f);
        _animDelay = 0;
    }

    public override void OnShowStart()
    {
        LoadAchiProfiledata();
        infoFrame.gameObject.SetActive(false);
        _mouseInputBlocker.SetActive(false);
    }

    public override void OnHideComplete()
    {
        base.OnHideComplete();
        OnComplete();
    }

    /// <summary>
    /// The state chosen is "OnCEBtn" when CEManager.inCEContent is set and "OnComplete" otherwise.
    /// OnHideComplete also arrives here, so both the end of the hide and the back button lead to
    /// the state change and the delayed unload.
    /// </summary>
    public override void OnComplete()
    {
        if (CEManager.inCEContent)
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnCEBtn");
        }
        else
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
        }

        Utils.DelayedCall(this, 1.0f, delegate
        {
            Singleton<BaseSceneManager>.Instance.UnloadLevel("AchievementRoom");
        }, false);
    }

    #endregion

    /// <summary>
    /// Escape and OnExitButton both route here. This method does not check _changingState itself;
    /// only the Escape path in Update does.
    /// </summary>
    public void BackButtonHandler()
    {
        if (OnAchievementMenuOff != null)
        {
            OnAchievementMenuOff.Invoke();
        }
        OnComplete();
    }

    private void Start()
    {
        PlayerProfileMenu.OnPlayerSelectEv += LoadAchiProfiledata;
    }

    private void OnDestroy()
    {
        PlayerProfileMenu.OnPlayerSelectEv -= LoadAchiProfiledata;
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape) && _changingState == false && isFrameOpen == false)
        {
            BackButtonHandler();
        }
    }

    public override void OnExitButton()
    {
        BackButtonHandler();
    }
}
