/*
 * Name-entry menu that creates a profile with a chosen difficulty, then moves the UI state machine
 * on according to where it was opened from. ConfirmButtonHandler, also run by the Return key in
 * Update, calls CreatePlayerProfile. That creates and selects the profile, stores the difficulty
 * and the intro flag, and a frame later updates achievements and saves. The static fromIntro flag
 * and _isFirstProfile, which ResetFields sets, decide the next state and whether closing is
 * allowed. Picking the hardest difficulty asks for confirmation, and a refusal resets the toggle
 * to normal.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Assets.Scripts.sdk.GooglePlayGames;

		
public delegate void PlayerProfileEvHanlder();
public delegate String PlayerProfileNameEvHanlder();

public delegate void InputValueChangedEvHandler(string newValue);
		
public class PlayerProfileNew : BaseMenu 
{
    /// <summary>
    /// Raised when a first profile is confirmed after the intro was already watched.
    /// </summary>
    public static PlayerProfileEvHanlder OnNewPlayer = null;

    public Button backButton;
    public Button cancelButton;
    public Button confirmButton;

    public PlayerProfileMenu playerMenu;

    public Text textField;

    [SerializeField]
    private WLToggleGroup _difficultyToggles;
    public Text difficultyDescription;

    [SerializeField]
    private GameObject _mouseInputBlocker;
    public Text nameTaken;

    public InputField inputField;

	/// <summary>
	/// Set by ResetFields when no profile exists; it blocks CloseButtonHandler and chooses the
	/// OnClose path on confirm.
	/// </summary>
	private bool _isFirstProfile;
    /// <summary>
    /// Static; both close and confirm clear it after choosing the OnFirstProfile state.
    /// </summary>
    public static bool fromIntro = false;

	/// <summary>
	/// While true, picking the hardest difficulty skips the confirmation.
	/// </summary>
	private bool _isStarting = false;

	/// <summary>
	/// True while the hard-mode confirmation is open; OnStart then returns early, skipping the
	/// blocker, translation and Show.
	/// </summary>
	private bool _fromConfirm = false;

	/// <summary>
	/// A duplicate name shows the name-taken label and the exception is rethrown, so
	/// ConfirmButtonHandler stops before changing state. The difficulty and intro flag are written
	/// to the loaded data. The second SelectProfile then saves that data through SaveProfile before
	/// reloading it.
	/// </summary>
	public void CreatePlayerProfile( string name, int difficulty )
	{
        try
        {
            Singleton<PlayerProfile>.Instance.CreateProfile(name);
        }
        catch (ArgumentException e)
        {
            nameTaken.gameObject.SetActive(true);
            throw e;
        }
		
		Singleton<PlayerProfile>.Instance.SelectProfile( name );
		PlayerProfile.Data.difficulty = difficulty;

        PlayerProfile.Data.introWatched = Intro.WasIntroWatched;

        Singleton<PlayerProfile>.Instance.SelectProfile(name);
		// The achievement update and the final save wait one frame.
		Utils.WaitFrame(this, () => 
		{
			Singleton<AchievementManager>.Instance.UpdateProfileAchievementData(PlayerProfile.Data);  
			Singleton<PlayerProfile>.Instance.SaveProfile();
		});

	}

	public void CloseButtonHandler( )
	{
		// While no other profile exists, the menu cannot be closed.
		if( _isFirstProfile ) 
			return;

        if (fromIntro) {
            fromIntro = false;

            SetUpInitValues();
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnFirstProfile");
        }
        else
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
        }

        Hide(0.1f);
	}

	public void ConfirmButtonHandler()
	{ 
		// An empty name is ignored and the menu stays open.
		if( textField.text != string.Empty )
		{

			CreatePlayerProfile( textField.text, GetDifficulty() );

            if (fromIntro)
            {
                fromIntro = false;

                SetUpInitValues();
                Singleton<BaseUIManager>.Instance.ChangeFSMState("OnFirstProfile");
            }
            else if (!Intro.WasIntroWatched)
            {
                Intro.overlayAtStart = false;
                Singleton<BaseUIManager>.Instance.ChangeFSMState("OnSkipToIntro");

                Singleton<BaseSceneManager>.Instance.UnloadLevel("GUI");
            }
            else if (_isFirstProfile)
            {
                if (_mouseInputBlocker.activeSelf)
                    _mouseInputBlocker.SetActive(false);

                Singleton<BaseUIManager>.Instance.ChangeFSMState("OnClose");

                if (PlayerProfileNew.OnNewPlayer != null)
                    PlayerProfileNew.OnNewPlayer();
            }
            else
            {
                Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
            }

            Hide(0.1f);
		}
	}

    #region SetupInit
    protected virtual void SetUpInitValues()
    {
    }
    #endregion

    public void DifficultyChanged(int value)
	{
		// Toggle values 0, 1 and 2 map to the easy, normal and expert descriptions; any other
		// value leaves the text unchanged.
		switch (value) 
		{
			case 0:
				difficultyDescription.text = LangManager.Instance[ "gui_difficultyDescription_easy" ];
				break;
			case 1:
				difficultyDescription.text = LangManager.Instance[ "gui_difficultyDescription_normal" ];
				break;
			case 2:
				difficultyDescription.text = LangManager.Instance[ "gui_difficultyDescription_expert" ];

				if (!_isStarting)
				{
					// This menu is the receiver, so the answer comes back to OnNoButton or
					// OnYesButton here.
					Singleton<BaseUIManager>.Instance.GetMenu<ConfirmationMenu>().Confirm("hardMode", this);
					Singleton<BaseUIManager>.Instance.ChangeFSMState("OnHardSelect");
					_fromConfirm = true;
				}
				break;
		}
	}

	public override void OnNoButton ()
	{
		// Refusing expert puts the toggle back to normal (1).
		_difficultyToggles.Value = 1;
		_fromConfirm = false;

		base.OnNoButton ();
	}

	public override void OnYesButton ()
	{
		_fromConfirm = false;
		base.OnYesButton ();

	}

	private int GetDifficulty()
	{
		return _difficultyToggles.Value;
	}

	/// <summary>
	/// noProfiles disables cancel and back and greys their outlines (50/255 grey instead of black).
	/// </summary>
	public void ResetFields(bool noProfiles = false )
	{
		textField.text = "Player Name";
		_difficultyToggles.Value = 1;

		_isFirstProfile = noProfiles;

		cancelButton.interactable = !noProfiles;
		backButton.interactable = !noProfiles;

		Outline outline = cancelButton.GetComponentInChildren<Outline>( true );

		if( outline != null )
		{
			if( cancelButton.interactable == false )
			{
				outline.effectColor = new Color( 50f / 255f, 50f / 255f, 50f / 255f, 1f );
			}
			else 
			{
				outline.effectColor = new Color( 0f, 0f, 0f, 1f );
			}
		}

		outline = backButton.GetComponentInChildren<Outline>( true );
		
		if( outline != null )
		{
			if( backButton.interactable == false )
			{
				outline.effectColor = new Color( 50f / 255f, 50f / 255f, 50f / 255f, 1f );
			}
			else
			{
				outline.effectColor = new Color( 0f, 0f, 0f, 1f );
			}
		}
	}

	void Start()
	{
		// Any edit to the name hides the name-taken label.
		inputField.onValueChanged.AddListener( (string a) => { ResetNameChangedInfo(); } );
		_difficultyToggles.OnValueChanged += DifficultyChanged;
	}

	public override void OnStart ()
	{
		base.OnStart ();

		if( _fromConfirm ) return;

		if( !_mouseInputBlocker.activeSelf )
			_mouseInputBlocker.SetActive( true );

        Singleton<LangManager>.Instance.TranslateTextObjects(this.gameObject);

		Show( 0.1f );

		// Connects to Google Play Games each time the menu starts.
		TMGooglePlayGamesManager.Instance.ConnectToGPGames();
	}

	public override void OnShowStart ()
	{     
        base.OnShowStart();

		nameTaken.gameObject.SetActive( false );

		// When opened from the intro, cancel and back are hidden, because this menu has to produce
		// a profile.
		if (fromIntro) {
			cancelButton.gameObject.SetActive( false );
			backButton.gameObject.SetActive( false );
		}

		_difficultyToggles.Value = 1;
		difficultyDescription.text = LangManager.Instance[ "gui_difficultyDescription_normal" ];

		// For the ja-JP language the description is left-aligned; all other languages are
		// centered.
		if ( LangManager.Instance.CurrentLanguage == "ja-JP" ) 
		{
			difficultyDescription.alignment = TextAnchor.MiddleLeft;
		} 
		else 
		{
			difficultyDescription.alignment = TextAnchor.MiddleCenter;
		}
	}

	public override void OnShowComplete()
	{
		base.OnShowComplete();

		textField.text = "New Player";

		inputField.text = string.Empty;

		// Selecting the field and simulating a click focuses the input, so typing goes straight
		// into it.
		EventSystem.current.SetSelectedGameObject( inputField.gameObject, null );
		inputField.OnPointerClick( new PointerEventData( EventSystem.current ) );
	}

    public override void OnHideStart()
    {
        base.OnHideStart();
    }

	public override void OnHideComplete ()
	{
        Debug.Log("OnHideComplete profile new");

		base.OnHideComplete ();

        OnComplete();

		// The blocker is turned off once hiding has finished.
		if( _mouseInputBlocker.activeSelf )
			_mouseInputBlocker.SetActive( false );
	}

	public override void OnComplete ()
	{
    }

	private void ResetNameChangedInfo()
	{
		nameTaken.gameObject.SetActive( false );
	}

    public void Update()
    {
		// Pressing Return runs the same path as the confirm button.
		if (Input.GetKeyDown (KeyCode.Return)) {
			ConfirmButtonHandler();
		} 
	}
	
	public override void OnExitButton()
	{
		// Exit is ignored during an inherited state change and when the menu was opened from the
		// intro.
		if ( _changingState || fromIntro) return;

		CloseButtonHandler();
	}
}
