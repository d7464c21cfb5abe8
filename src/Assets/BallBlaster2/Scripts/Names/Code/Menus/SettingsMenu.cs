/*
 * Drives the settings panel: volume sliders, a hints toggle, difficulty toggles with a
 * description, and a language selector. OnShowStart loads the current values from PlayerProfile
 * into the controls, and OnHideStart writes them back and saves the profile. Choosing expert after
 * the show finishes opens a confirmation menu. _fromConfirm then stops the next OnStart from
 * showing the panel again, and OnNoButton drops the difficulty back to normal. The static
 * fromLevel flag, set from outside, shrinks the panel, hides the difficulty and language parts,
 * and makes leaving return to the game.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : BaseMenu
{
    public WLToggle hintsToggle;
    public WLToggle fullscreenToggle;

    [SerializeField]
    private WLToggleGroup _difficultyToggles;

    public Slider musicSlider;
    public Slider soundSlider;

    public Button crossBtn;

    public Button acceptBtn;

    [SerializeField]
    private GameObject _mouseInputBlocker;

    public static int rememberedWidth, rememberedHeight;

    public Text difficultyDescription;

    [SerializeField]
    private GameObject _difficultyContainer;

    [SerializeField]
    private float _fullHeight;

    [SerializeField]
    private float _smallHeight;

    private bool _isTestSoundPlaying;

    /// <summary>
    /// True while the expert confirmation is open; OnStart returns before Show while it is set.
    /// </summary>
    private bool _fromConfirm = false;

    /// <summary>
    /// Set in OnStart and cleared in OnShowComplete. While it is true, choosing expert difficulty
    /// asks for no confirmation.
    /// </summary>
    private bool _isStarting;

    [SerializeField]
    private GameObject _langSelector;

    public override void OnStart()
    {
        base.OnStart();

        if (_fromConfirm)
            return;

        _isStarting = true;

        Show(0.0f);
    }

    private void Start()
    {
        musicSlider.onValueChanged.AddListener(a =>
        {
            UpdateMusicVolume();
        });

        // The test sound plays only if the slider holds the same value for 0.2 seconds.
        // _isTestSoundPlaying then blocks another play for 1 second, and that reset is scheduled
        // on the SoundManager instance instead of this menu.
        soundSlider.onValueChanged.AddListener(a =>
        {
            UpdateSoundVolume();

            if (!_isTestSoundPlaying)
            {
                float startValue = soundSlider.value;

                Utils.DelayedCall(this, 0.2f, () =>
                {
                    if (soundSlider.value == startValue)
                    {
                        Singleton<SoundManager>.Instance.TryPlaySound("settingsTestSound", 0);

                        _isTestSoundPlaying = true;

                        Utils.DelayedCall(Singleton<SoundManager>.Instance, 1, () =>
                        {
                            _isTestSoundPlaying = false;
                        }, false);
                    }
                }, false);
            }
        });

        // Unsubscribed in OnDestroy, so the static event stops calling this menu after it is
        // destroyed.
        LangManager.OnChangeLanguageEv += LangManager_OnChangeLanguageEv;

        fullscreenToggle.IsOn = Screen.fullScreen;
        fullscreenToggle.OnStateChange += OnChangeFullscreenState;
    }

    public void OnChangeFullscreenState(WLToggle toggle, bool isOn)
    {
        ResolutionAdjust(isOn);
    }

    void OnDestroy()
    {
        LangManager.OnChangeLanguageEv -= LangManager_OnChangeLanguageEv;
    }

    void LangManager_OnChangeLanguageEv()
    {
        // Difficulty 0, 1 and 2 map to the easy, normal and expert texts; any other value leaves
        // the text unchanged.
        switch (PlayerProfile.Data.difficulty)
        {
            case 0:
                if (difficultyDescription)
                {
                    difficultyDescription.text =
                        Singleton<LangManager>.Instance["gui_difficultyDescription_easy"];
                }
                break;
            case 1:
                if (difficultyDescription)
                {
                    difficultyDescription.text =
                        Singleton<LangManager>.Instance["gui_difficultyDescription_normal"];
                }
                break;
            case 2:
                if (difficultyDescription)
                {
                    difficultyDescription.text =
                        Singleton<LangManager>.Instance["gui_difficultyDescription_expert"];
                }
                break;
        }
    }

    public override void OnShowStart()
    {
        musicSlider.value = Singleton<PlayerProfile>.Instance.VolumeMusic;
        soundSlider.value = Singleton<PlayerProfile>.Instance.VolumeSound;

        // Japanese text is left-aligned; every other language is centred.
        if (Singleton<LangManager>.Instance.CurrentLanguage == "ja-JP")
        {
            difficultyDescription.alignment = TextAnchor.MiddleLeft;
        }
        else
        {
            difficultyDescription.alignment = TextAnchor.MiddleCenter;
        }

        // Uses _smallHeight when opened from a level and _fullHeight otherwise.
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, fromLevel ? _smallHeight : _fullHeight);

        _difficultyContainer.SetActive(!fromLevel);

        if (_langSelector)
            _langSelector.SetActive(!fromLevel && Utils.ToBool(Singleton<ConfigFile>.Instance["langselect"]));

        // The saved value is set before DifficultyChanged is attached, so loading it triggers no
        // confirmation. Removing the handler before adding it keeps a single subscription across
        // repeated shows.
        _difficultyToggles.Value = PlayerProfile.Data.difficulty;
        switch(PlayerProfile.Data.difficulty)
        {
            case 0:
                if (difficultyDescription)
                {
                    difficultyDescription.text =
                        Singleton<LangManager>.Instance["gui_difficultyDescription_easy"];
                }
                break;
            case 1:
                if (difficultyDescription)
                {
                    difficultyDescription.text =
                        Singleton<LangManager>.Instance["gui_difficultyDescription_normal"];
                }
                break;
            case 2:
                if (difficultyDescription)
                {
                    difficultyDescription.text =
                        Singleton<LangManager>.Instance["gui_difficultyDescription_expert"];
                }
                break;
        }

        _difficultyToggles.OnValueChanged -= DifficultyChanged;
        _difficultyToggles.OnValueChanged += DifficultyChanged;

        if (hintsToggle)
        {
            hintsToggle.IsOn = PlayerProfile.Data.tutorial;
        }

        // The fullscreen toggle prepared in Start is hidden on every show.
        fullscreenToggle.gameObject.SetActive(false);

        if (!_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(true);

        base.OnShowStart();
    }
    public override void OnShowComplete()
    {
        _isStarting = false;

        base.OnShowComplete();
    }

    public override void OnHideStart()
    {
        // Values are written back and the profile saved before the hide continues, whichever
        // button started it.
        Singleton<PlayerProfile>.Instance.VolumeMusic = musicSlider.value;
        Singleton<PlayerProfile>.Instance.VolumeSound = soundSlider.value;
        if (hintsToggle)
        {
            PlayerProfile.Data.tutorial = hintsToggle.IsOn;
        }

        PlayerProfile.Data.difficulty = _difficultyToggles.Value;

        Singleton<PlayerProfile>.Instance.SaveProfile();

        if (_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(false);

        base.OnHideStart();
    }

    public static bool fromLevel = false;


    /// <summary>
    /// Fullscreen uses the last entry in Screen.resolutions, and nothing changes if the list is
    /// empty. Windowed mode stores the current size when already windowed, or reads the stored size
    /// when leaving fullscreen.
    /// </summary>
    public static void ResolutionAdjust(bool isFullscreen)
    {
        if (isFullscreen)
        {
            if (Screen.resolutions.Length > 0)
            {
                try
                {
                    Resolution resolution = Screen.resolutions.Last<Resolution>();
                    
                    Screen.SetResolution(resolution.width, resolution.height, true);
                }
                catch
                {
                }
            }
        }
        else
        {
            int width, height;
            
            if (!Screen.fullScreen)
            {
                width = Screen.width;
                height = Screen.height;
                Singleton<PlayerProfile>.Instance.SetResolution(width, height, false);
            }
            else
            {
                Singleton<PlayerProfile>.Instance.GetResolution(out width, out height, false);
            }
            
            try
            {
                Resolution resolution = Screen.resolutions.Last<Resolution>();
                // A size that is zero, or larger than three quarters of the last listed
                // resolution, is replaced by that three-quarter size and stored. Example: with
                // 1920 × 1080 last, a stored 1600 × 900 becomes 1440 × 810. Exceptions are
                // swallowed, which leaves the resolution unchanged.
                if (width == 0 || height == 0 || width > 3 * resolution.width / 4 || height > 3 * resolution.height / 4)
                {
                    width = resolution.width * 3 / 4;
                    height = resolution.height * 3 / 4;
                    Singleton<PlayerProfile>.Instance.SetResolution(width, height, false);
                }

                Screen.SetResolution(width, height, false);
            }
            catch
            {
            }
        }
    }

    public void UpdateMusicVolume()
    {
        Singleton<SoundManager>.Instance.musicVolume = musicSlider.value;
    }
    public void UpdateSoundVolume()
    {
        Singleton<SoundManager>.Instance.soundVolume = soundSlider.value;
    }

    public void BackButtonHandler()
    {
        Hide(0);

        if (fromLevel)
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnBackToGame");
        }
        else
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
        }
    }

    public override void OnExitButton()
    {
        BackButtonHandler();
    }

    public void DifficultyChanged(int value)
    {
        switch (value)
        {
            case 0:
                difficultyDescription.text = Singleton<LangManager>.Instance["gui_difficultyDescription_easy"];
                break;
            case 1:
                difficultyDescription.text = Singleton<LangManager>.Instance["gui_difficultyDescription_normal"];
                break;
            case 2:
                difficultyDescription.text = Singleton<LangManager>.Instance["gui_difficultyDescription_expert"];

                // Confirmation opens only after the show has completed. The state machine moves to
                // "OnHardSelect" and _fromConfirm is set.
                if (!_isStarting)
                {
                    Singleton<BaseUIManager>.Instance.GetMenu<ConfirmationMenu>().Confirm("hardMode", this);
                    Singleton<BaseUIManager>.Instance.ChangeFSMState("OnHardSelect");

                    _fromConfirm = true;
                }

                break;
        }
    }

    public override void OnNoButton()
    {
        // Declining sets difficulty to 1, normal, not to the value chosen before expert.
        _difficultyToggles.Value = 1;

        _fromConfirm = false;

        base.OnNoButton();
    }

    public override void OnYesButton()
    {
        _fromConfirm = false;

        base.OnYesButton();
    }
    
    private void Update()
    {
        // Escape acts only while the UI state machine's active state is named "SettingsMenu" and
        // no state change is under way.
        if (Input.GetKeyDown(KeyCode.Escape) && !_changingState && 
            Singleton<BaseUIManager>.Instance.fsm.ActiveStateName == "SettingsMenu")
        {
            BackButtonHandler();
        }
    }
}
