/*
 * Main menu screen: most buttons switch the UI state machine by firing "On" plus the button
 * object's name through TMUIManager. OnStart sets the welcome text from the current profile, shows
 * the menu and runs one-time button setup. That setup fetches the ConfirmationMenu once the
 * PersistentUI scene has loaded and hides the exit button on iPhone. When the show animation
 * finishes, and again when Play is pressed, a missing profile sends the user to the OnNoProfile
 * state with cleared name fields. Exit asks for confirmation, and the yes answer quits.
 */
#region Usings


using Engine.TM.UI;

using UnityEngine;
using UnityEngine.UI;

#endregion

public class MainMenu : TMBaseMenu
{
	#region Fields

	public Button playBtn			= null;
	public Button creditsBtn		= null;
	public Button exitBtn			= null;	
	public Button settingsButton	= null;
	public Button profileButton		= null;
	public Button whoIsWhoButton	= null;
	public Button howToPlayButton	= null;

	public Text welcomeText = null;

	public PlayerProfileMenu playerMenu = null;
	public ConfirmationMenu confirmationMenu = null;

	public Animator ambinetAnimator = null;

	public LevelMenu levelMenu;
	
	#endregion

	#region Methods

	void Start()
	{

	}

	public override void OnShowComplete()
	{
		base.OnShowComplete();

		if (ambinetAnimator != null){
			ambinetAnimator.Play("MainMenuAmbient");
		}

		// Without a current profile, the name entry is reset and the UI moves to profile creation
		// instead of staying here.
		if (!Singleton<PlayerProfile>.Instance.HasCurrentProfile())
		{
			playerMenu.enterNameMenu.ResetFields(true);
			TMUIManager.Instance.ChangeFSMState("OnNoProfile");
		}

		Singleton<LangManager>.Instance.TranslateTextObjects(null);
	}

	public override void OnStart()
	{
		if (PlayerProfile.Data != null)
		{
			// The localized string serves as a format string with the profile name as argument 0.
			welcomeText.text = string.Format(Singleton<LangManager>.Instance["gui_welcomePlayer"], PlayerProfile.Data.ProfileName);
			// Exceptions from collectibles setup are discarded, so the notification, Show and
			// InitButtons below still run.
			try
			{
				playerMenu.InitializeCollectiblesDate(true);
			}
			catch{}

			// Update inapp notification
			if (PlayerProfileMenu.OnPlayerSelectEv != null)
				PlayerProfileMenu.OnPlayerSelectEv();
		}
		else
		{
			welcomeText.text = Singleton<LangManager>.Instance["gui_noProfile"];
		}
		

		Show();
		InitButtons();
	}

	public void UpdateWelcomeText(string profileName = "")
	{
		// Any value other than the empty string, null included, takes the welcome branch; the
		// default argument shows the no-profile text.
		if(profileName != string.Empty)
		{
			welcomeText.text = string.Format(Singleton<LangManager>.Instance["gui_welcomePlayer"], profileName);
		}
		else
		{
			welcomeText.text = Singleton<LangManager>.Instance["gui_noProfile"];
		}
	}

	public override void InitButtons()
	{
		if (!_isInit)
		{
			// confirmationMenu stays null until PersistentUI has loaded, and OnExitButton depends
			// on it.
			Singleton<BaseSceneManager>.Instance.DoWhenSceneLoaded("PersistentUI", () =>
			{
				this.confirmationMenu = TMUIManager.Instance.GetMenu<ConfirmationMenu>();
			}, true);
			_isInit = true;
			
			if (Application.platform == RuntimePlatform.IPhonePlayer)
				this.exitBtn.gameObject.SetActive(false);
			else
				this.exitBtn.gameObject.SetActive(true);
		}
	}

	public override void OnYesButton()
	{
		base.OnYesButton();
		TMUIManager.Instance.ChangeFSMState("On" + this.exitBtn.gameObject.name);
		Application.Quit();
	}

	public void ForcePlayButton(float delay = 0f)
	{
		Utils.DelayedCall(this, delay, () =>
		{
			OnPlayButton();
		}, true);
	}

	public void OnProfileButton()
	{
		TMUIManager.Instance.ChangeFSMState("On" + this.profileButton.gameObject.name);
	}

	public void OnSettingsButton()
	{
		SettingsMenu.fromLevel = false;
		TMUIManager.Instance.ChangeFSMState("On" + this.settingsButton.gameObject.name);
	}

	public void OnHowToPlayButton()
	{
		ScrollingMenu.fromLevel = false;
		HowToPlay.fromLevel = false;
		TMUIManager.Instance.ChangeFSMState("OnHowToPlayBtn");
	}

	public void OnWhoIsWhoButton()
	{
        TMUIManager.Instance.ChangeFSMState("OnWhoIsWhoBtn");
	}

	public void OnPlayButton()
	{
		// The level-menu state is set and "MM_LM" is played on the level menu animator before the
		// profile check, so both happen even when the user is then redirected.
		TMUIManager.Instance.currentLMState = "LM";
		levelMenu.menuAnimator.Play("MM_LM");

		if (!Singleton<PlayerProfile>.Instance.HasCurrentProfile())
		{
			playerMenu.enterNameMenu.ResetFields(true);
			TMUIManager.Instance.ChangeFSMState("OnNoProfile");
		}
	}

	public override void OnExitButton()
	{
		this.confirmationMenu.Confirm("exitGame", this);
		TMUIManager.Instance.ChangeFSMState("On" + this.exitBtn.gameObject.name);
	}

	public void OnCreditsButton()
	{
		TMUIManager.Instance.ChangeFSMState("On" + this.creditsBtn.gameObject.name);
	}

	#endregion
}
