/*
 * Runs the trophy room. OnStart sets the shared BaseMenu._changingState, raises OnTrophyMenuOn and
 * shows the menu. When showing starts, it reloads every TrophyObject from the profile, displays
 * the premium balance and hides the buy frame. Leaving raises OnTrophyMenuOff, switches the UI
 * state machine according to CE mode and unloads "TrophyRoom" after one second. The tiles also
 * reload on PlayerProfileMenu's player-select event, subscribed in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void TrophyMenuEvent();
public class TrophyMenu : BaseMenu
{
    public Button backButton;
    public TrophyBuyFrame buyFrame;
    public Text diamondsAmount;
    public TrophyObject[] trophies;

    [SerializeField]
    private GameObject _mouseInputBlocker;

    public static event TrophyMenuEvent OnTrophyMenuOn;
    public static event TrophyMenuEvent OnTrophyMenuOff;

    public bool isFrameOpen = false;

    #region INIT/INITIALIZE
    public void Initialize()
    {
        if (_isInit)
        {
            return;
        }
        Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);
    }
    #endregion

    #region UPDATE
    private void Update()
    {
        // isFrameOpen stays true while the buy frame is open, so Escape there closes only the
        // frame.
        if (Input.GetKeyDown(KeyCode.Escape) &&
            _changingState == false &&
            isFrameOpen == false)
        {
            BackButtonHandler();
        }
    }
    #endregion

    public void LoadTrophyData()
    {
        foreach (TrophyObject trophyObj in trophies)
        {
            trophyObj.LoadTrophyProfiledata();
        }
    }

    /// <summary>
    /// TrophyObject calls this on every lock and unlock, so the balance label follows purchases.
    /// </summary>
    public void Refresh()
    {
        diamondsAmount.text = PlayerProfile.Data.premium.ToString();
    }

    #region MENU
    public override void OnStart()
    {
        // While this flag is true, both Escape and BackButtonHandler are ignored.
        BaseMenu._changingState = true;
        Initialize();

        if (OnTrophyMenuOn != null)
        {
            OnTrophyMenuOn.Invoke();
        }

        //Play animation sound and transition
        _animDelay = 0;
        Show(.1f);
    }

    public override void OnShowStart()
    {
        LoadTrophyData();
        Refresh();
        buyFrame.gameObject.SetActive(false);
        _mouseInputBlocker.SetActive(false);
        Singleton<LangManager>.Instance.TranslateTextObjects(null);
    }

    public override void OnHideComplete()
    {
        base.OnHideComplete();
        OnComplete();
    }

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

        // Set before the delayed unload, so a second back press or Escape during the one-second
        // wait cannot run OnComplete again.
        _changingState = true;
        Utils.DelayedCall(this, 1.0f, delegate
        {
            Singleton<BaseSceneManager>.Instance.UnloadLevel("TrophyRoom");
        }, false);
    }
    #endregion

    public void BackButtonHandler()
    {
        if (_changingState == true)
        {
            return;
        }

        if (OnTrophyMenuOff != null)
        {
            OnTrophyMenuOff.Invoke();
        }

        OnComplete();
    }

    // PRIVATE
    void OnDestroy()
    {
        PlayerProfileMenu.OnPlayerSelectEv -= LoadTrophyData;
    }

    public override void Awake()
    {
        PlayerProfileMenu.OnPlayerSelectEv += LoadTrophyData;
    }

    public override void OnExitButton()
    {
        BackButtonHandler();
    }
}
