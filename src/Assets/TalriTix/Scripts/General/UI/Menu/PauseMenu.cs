/*
 * Pause menu that doubles as a general menu. The static fromLevelMenu, set by the caller
 * beforehand, picks the title, the visible buttons and whether showing freezes the game. In the
 * in-game case, showing saves Time.timeScale, marks the level paused and sets the scale to 0, and
 * closing restores it. Replay and back-to-map record a ConfirmationChoice and open the
 * ConfirmationMenu, and OnYesButton runs the matching handler. Most handlers drop the input
 * blocker, hide the menu and fire a TMUIManager FSM transition, setting static fromLevel flags on
 * the target menus first.
 */
#region Usings

using UnityEngine;
using UnityEngine.UI;

#endregion

public class PauseMenu : TMBaseMenu
{
	#region Inspector variables

	public Button levelMenuBtn = null;
	public Button replayBtn = null;
    public Button howToPlayBtn = null;
	public Button ourStoriesBtn = null;
    public Button customersBtn = null;
    public Button settingsBtn = null;
    public Button continueBtn = null;
    public Button closeBtn = null;
    public Button whoIsWhoBtn = null;
	public Button creditsBtn = null;
    public Button AppleRestoreButton = null;

	#endregion

	#region Static variables

	/// <summary>
	/// StateInGame sets this to false before opening the pause from gameplay.
	/// </summary>
	public static bool fromLevelMenu = false;

	#endregion

	#region NonInspector variables

	[SerializeField]
	private GameObject _mouseInputBlocker;

    [SerializeField]
    private Text _labelToSwap;

    public GHLinkData LinkParameters;

    private string link;
    public ConfirmationMenu confirmationMenu;
    /// <summary>
    /// Set by the replay and back-to-map listeners and read by OnYesButton; reset to none once
    /// acted on or declined.
    /// </summary>
    protected PauseMenu.ConfirmationChoice choice;

	#endregion

    private void Start()
    {

    }

    public override void OnStart()
	{
        base.OnStart();

		InitButtons();
        Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);

        Show();
	}

    public override void OnShowStart()
    {
        if (!_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(true);

        base.OnShowStart();

        // Swap label name to disriminate wether it's pause or just opening the Collectible menu during the game
        if (!fromLevelMenu)
        {
            _labelToSwap.text = Singleton<LangManager>.Instance["gui_pause"];

			// The saved scale is restored on close only while an in-game hint is on; otherwise
			// closing sets the scale to 1.
			_prevTimeScale = Time.timeScale;
            Singleton<TMLevel>.Instance.isPaused = true;
            Time.timeScale = 0f;
        }
        else
        {
            _labelToSwap.text = Singleton<LangManager>.Instance["gui_menu"];
        }
            
    }

    /// <summary>
    /// The two branches are mirror sets, except AppleRestoreButton, which is hidden in both; the
    /// settings, how-to-play and customers buttons are left as the scene has them.
    /// </summary>
    public override void InitButtons()
    {
        if (!fromLevelMenu)
        {
            replayBtn.gameObject.SetActive(true);
            closeBtn.gameObject.SetActive(false);
            levelMenuBtn.gameObject.SetActive(true);
            whoIsWhoBtn.gameObject.SetActive(false);
            creditsBtn.gameObject.SetActive(false);
            continueBtn.gameObject.SetActive(true);
            AppleRestoreButton.gameObject.SetActive(false);
			ourStoriesBtn.gameObject.SetActive(false);
        }
        else
        {
            closeBtn.gameObject.SetActive(true);
            replayBtn.gameObject.SetActive(false);
            levelMenuBtn.gameObject.SetActive(false);
            whoIsWhoBtn.gameObject.SetActive(true);
            creditsBtn.gameObject.SetActive(true);
            continueBtn.gameObject.SetActive(false);
			ourStoriesBtn.gameObject.SetActive(true);
            AppleRestoreButton.gameObject.SetActive(false);
        }
    }

	public override void OnYesButton()
	{
        // With no recorded choice, the method returns before the base handler.
        if (this.choice == PauseMenu.ConfirmationChoice.none)
            return;

        if (this.choice == PauseMenu.ConfirmationChoice.tryAgain)
        {
            this.choice = PauseMenu.ConfirmationChoice.none;
            ReplayButtonHandler();
        }
        else if (this.choice == PauseMenu.ConfirmationChoice.backToMap)
        {
            this.choice = PauseMenu.ConfirmationChoice.none;
            LevelMenuButtonHandler();
        }

        // The earlier branches reset choice to none, so this test matches only when choice was
        // exitGame on entry.
        if (this.choice == PauseMenu.ConfirmationChoice.exitGame)
            Application.Quit();

        base.OnYesButton();
	}

	public void ReplayButtonListener()
	{
        // The choice is stored before asking, so the later yes answer knows which handler to run.
        this.choice = PauseMenu.ConfirmationChoice.tryAgain;
        TMUIManager.Instance.ChangeFSMState("OnReplayBtn");
        this.confirmationMenu.Confirm("tryAgain", this);
	}

	public void LevelMenuButtonListener()
	{
        this.choice = PauseMenu.ConfirmationChoice.backToMap;
        TMUIManager.Instance.ChangeFSMState("OnBackToMapButton");
        this.confirmationMenu.Confirm("backToMap", this);
	}

    public override void OnNoButton()
    {
        // Clearing the choice keeps a later yes from replaying a stale action.
        this.choice = PauseMenu.ConfirmationChoice.none;
        TMUIManager.Instance.exitState = false;
        base.OnNoButton();
    }

    public void XButtonHandler()
    {
        if (_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(false);

        this.Hide();
        TMUIManager.Instance.ChangeFSMState("OnCloseBtn");
        Singleton<TMLevel>.Instance.isPaused = false;
		// Example: a scale of 0.5 saved at pause comes back as 0.5 if a hint is on, and as 1
		// otherwise.
		if (TMInGameTutorialManager.isHintOn) {
			Time.timeScale = _prevTimeScale;
		} else {
        	Time.timeScale = 1f;
		}
	}

    /// <summary>
    /// Closes the menu opened from the level menu; time is untouched because OnShowStart did not
    /// pause in that case.
    /// </summary>
    public void XLevelMenuButtonHandler()
    {
        if (_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(false);

        this.Hide();
        TMUIManager.Instance.ChangeFSMState("OnCloseMenuBtn");
    }

	public void LevelMenuButtonHandler()
	{
        if (_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(false);

        this.Hide();
        Singleton<TMLevel>.Instance.isPaused = false;
		Time.timeScale = 1f;
		// When leaving level "1_1", the stored level-menu state becomes "MM".
		if (Singleton<TMLevel>.Instance.LevelName == "1_1") {
			TMUIManager.Instance.currentLMState = "MM";
		}
		if (CEManager.inCEContent) {
			TMUIManager.Instance.ChangeFSMState("OnCEBtn");
		} else {
			TMUIManager.Instance.ChangeFSMState("OnComplete");
		}
	}

	public void ReplayButtonHandler()
	{
        if (_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(false);

        this.Hide();
        Singleton<TMLevel>.Instance.isPaused = false;
        Time.timeScale = 1f;
		
		if (TMStatics.debug) {
			TMUIManager.Instance.ChangeFSMState("OnTryAgain");
		} else if ((PlayerProfile.Data as TMPlayerData).Hints.Contains("Tutorial_Shop") || Singleton<TMLevel>.Instance.isChallenge) {
			TMInitManager.ActivateShopMode();
			TMUIManager.Instance.ChangeFSMState("OnTryAgain");
		} else {
			TMUIManager.Instance.ChangeFSMState("OnTryAgainNoShop");
			// Overlay.OnComplete reads this flag to turn shop mode off, reinitialize the level and
			// clear the flag again.
			TMUIManager.Instance.isTryAgainNoShop = true;
		}
    }

	public void HowToPlayButtonHandler()
	{
        this.Hide();
		// True when the pause came from gameplay, false when the menu was opened from the level
		// menu.
		ScrollingMenu.fromLevel = !fromLevelMenu;
		HowToPlay.fromLevel = true;
        TMUIManager.Instance.ChangeFSMState("OnHowToPlayBtn");
    }

	public void OurStoriesButtonHandler()
	{
		this.Hide();
		TMUIManager.Instance.ChangeFSMState("OnOurStoriesBtn");
	}

    public void CustomersButtonHandler()
    {
        this.Hide();
        TMUIManager.Instance.ChangeFSMState("OnCustomersBtn");
    }

	public void SettingsButtonHandler()
	{
        this.Hide();
		SettingsMenu.fromLevel = !fromLevelMenu;
		TMUIManager.Instance.ChangeFSMState("OnSettingsBtn");
	}

	public void OnWhoIsWhoButton()
	{
        if (_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(false);

        this.Hide();

        // Unloading the GUI scene is handed to TMUIManager.OnOverlayShow; Overlay.OnComplete calls
        // OnOverlayShowExecute once its fade-in ends.
        TMUIManager.Instance.OnOverlayShow(delegate()
        {
            Singleton<BaseSceneManager>.Instance.UnloadLevel("GUI");
        });

        TMUIManager.Instance.ChangeFSMState("OnWhoIsWhoBtn");
    }

	public void OnCreditsButton()
	{
		ScrollingMenu.fromLevel = !fromLevelMenu;

        if (_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(false);

        this.Hide();
		
        TMUIManager.Instance.OnOverlayShow(delegate()
        {
            Singleton<BaseSceneManager>.Instance.UnloadLevel("GUI");
        });
        TMUIManager.Instance.ChangeFSMState("OnCreditsBtn");
    }

	public void OnCustomerSupport()
	{
        // Builds the support link from LinkParameters and sends the request through
        // GHLinkData.GetResponse as a coroutine on this menu.
        link = new GHLinkGenerator(LinkParameters).ToString();
        Debug.Log(link);
        WWW www = new WWW(link); StartCoroutine(GHLinkData.GetResponse(www));
	}

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !BaseMenu._changingState)
        {
            // Escape acts only while PauseMenu is the active FSM state, so it is ignored while any
            // other state is active.
            if (TMUIManager.Instance.fsm.ActiveStateName != "PauseMenu") return;
            if (!fromLevelMenu)
                this.XButtonHandler();
            else
                this.XLevelMenuButtonHandler();
        }
    }

    public override void OnExitButton()
    {
        if (!fromLevelMenu)
        {
            XButtonHandler();
        }
        else
        {
            XLevelMenuButtonHandler();
        }
    }

    // Note: Sened to restrore Apple IAP purchases
    public void RestoreTransactions()
    {
        IAPManager iapManager = GameObject.FindObjectOfType<IAPManager>();
        if (iapManager != null)
            iapManager.AppleRestoreTransaction();
    }

	/// <summary>
	/// Scale saved by OnShowStart before pausing; it stays 1 until the first in-game pause.
	/// </summary>
	float _prevTimeScale = 1f;

    #region Nested enums

    public enum ConfirmationChoice
    {
        none,
        tryAgain,
        backToMap,
        exitGame
    }

    #endregion
}
