/*
 * Runs the level-select map and its main-menu state. OnStart picks an entry animation from the
 * current UI state and fills the welcome text and notification badges. OnShowStart calls
 * InitButtons, which works out each level button's lock state from balance-sheet data and player
 * progress, scrolls to the last chapter played and queues newly unlocked levels to pop in.
 * OnShowComplete saves the profile and plays the lock-removal animation for chapters listed in
 * IAPManager.ChaptersToAnimate. Button handlers mostly switch TMUIManager FSM states, often named
 * "On" plus the button object's name.
 */
using System.Collections;
using System.Collections.Generic;
using Engine.Base;
using UnityEngine;
using UnityEngine.UI;

public class LevelMenu : TMBaseMenu {
  #region Variables
  /// <summary>
  /// Cached player data; InitButtons compares it by reference with PlayerProfile.Data to skip
  /// rebuilding when the profile has not changed.
  /// </summary>
  protected TMPlayerData _playerData;
  public RectTransform mapRect;
  public Button achiButton;
  public Button trophyButton;
  public Button menuButton;
  public List<LevelButton> levelButtons;
  public Sprite unlockedSprite;
  public Sprite unlockedSelectedSprite;
  public Sprite completedSprite;
  public Sprite completedSelectedSprite;
  public Sprite challengeUnlockedSprite;
  public Sprite challengeUnlockedSelectedSprite;
  public Sprite challengeCompletedSprite;
  public Sprite challengeCompletedSelectedSprite;
  public GameObject unlockedParticles;
  [Space(5)]
  public Button playBtn;
  public Button creditsBtn;
  public Button exitBtn;
  public Button settingsButton;
  public Button profileButton;
  public Button whoIsWhoButton;
  public Button howToPlayButton;
  public Text welcomeText;
  public PlayerProfileMenu playerMenu;
  public ConfirmationMenu confirmationMenu;

  public Animator menuAnimator;

  public ScrollRect scrollRect;

  /// <summary>
  /// Set by ForcePlayButton; while true, InitCoroutine leaves the overlay up instead of hiding it.
  /// </summary>
  protected bool _firstTimePlay = false;

  /// <summary>
  /// Last unlocked level in levelButtons order; used for scrolling when the player data has no last
  /// played level.
  /// </summary>
  protected LevelButton _lastLevel = null;
  protected LevelButton _highlightedIcon = null;

  [SerializeField]
  private GameObject _trophyNotification = null;
  [SerializeField]
  private GameObject _achievementNotification = null;
  [SerializeField]
  private Text _achievementCount = null;
  #endregion

  #region Properties
  public TMPlayerData PlayerData {
    get {
      return _playerData;
    }
  }

  public LevelButton HighlightedIcon {
    get {
      return _highlightedIcon;
    }

    // The previous icon is unhighlighted first; the new value must not be null because
    // EnableHighlight(true) is called on it directly.
    set {
      if (_highlightedIcon != null) {
        _highlightedIcon.EnableHighlight(false);
      }
      _highlightedIcon = value;
      _highlightedIcon.EnableHighlight(true);
    }
  }
  #endregion

  #region New profile event callbacks
  /// <summary>
  /// Subscribing here and unsubscribing in OnDestroy keeps these static events from calling into a
  /// destroyed menu.
  /// </summary>
  private void Start() {
    PlayerProfileMenu.OnPlayerNameSelectEv += UpdateWelcomeText;
    PlayerProfileNew.OnNewPlayer += ForcePlayButton;
  }

  private void OnDestroy() {
    PlayerProfileMenu.OnPlayerNameSelectEv -= UpdateWelcomeText;
    PlayerProfileNew.OnNewPlayer -= ForcePlayButton;
  }
  #endregion

  /// <summary>
  /// There are three entry cases. If a MeggieCEMenu exists, LM_Enter plays with scrolling on. If
  /// the last state was "MM", scrolling is off and the Splash animation waits until the overlay
  /// finishes hiding. Otherwise the animator jumps straight to "LM".
  /// </summary>
  public override void OnStart() {
    if (FindObjectOfType<MeggieCEMenu>() != null) {
      menuAnimator.Play("LM_Enter");
      scrollRect.horizontal = true;
    } else
    if (TMUIManager.Instance.currentLMState == "MM") {
      scrollRect.horizontal = false;
      Overlay.HideCompleted += PlayEntry;
    } else {
      menuAnimator.Play("LM");
      scrollRect.horizontal = true;
    }

    if (PlayerProfile.Data != null) {
      welcomeText.text = string.Format(Singleton<LangManager>.Instance["gui_welcomePlayer"], PlayerProfile.Data.ProfileName);
      // Any exception from collectibles setup is swallowed so the rest of OnStart still runs.
      try {
        playerMenu.InitializeCollectiblesDate(true);
      } catch {
      }

      if (PlayerProfileMenu.OnPlayerSelectEv != null) {
        PlayerProfileMenu.OnPlayerSelectEv();
      }
    } else {
      welcomeText.text = Singleton<LangManager>.Instance["gui_noProfile"];
    }

    // The ConfirmationMenu reference is filled once the PersistentUI scene is loaded; OnExitButton
    // relies on it.
    Singleton<BaseSceneManager>.Instance.DoWhenSceneLoaded("PersistentUI", () => {
      confirmationMenu = TMUIManager.Instance.GetMenu<ConfirmationMenu>();
    }, true);

    if (_trophyNotification) 
      _trophyNotification.SetActive(Singleton<AchievementManager>.Instance.GetTrohpyNotification());
    
    // The badge object shows only for a nonzero count, while the count text is written even when
    // it is zero.
    var messages = Singleton<AchievementManager>.Instance.GetUnseenAchievementsCount();
    if (_achievementNotification) 
      _achievementNotification.SetActive(messages != 0);

    if (_achievementCount) 
      _achievementCount.text = messages.ToString();

    Show(0);
  }

  /// <summary>
  /// Unsubscribes itself so the Splash animation plays once per OnStart subscription.
  /// </summary>
  private void PlayEntry() {
    try {
      menuAnimator.Play("Splash");
    } catch (System.Exception) {
    }
    Overlay.HideCompleted -= PlayEntry;
  }

  public override void OnShowStart() {
    base.OnShowStart();
    // A new list on every show means that, when InitButtons returns early, nothing is queued and
    // no pop-in repeats.
    _levelsToAnimate = new List<LevelButton>();

    if (!Singleton<PlayerProfile>.Instance.HasCurrentProfile()) {
      playerMenu.enterNameMenu.ResetFields(true);
      TMUIManager.Instance.ChangeFSMState("OnNoProfile");
    }
    Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);
    InitButtons();
  }

  protected List<LevelButton> _levelsToAnimate;
  public override void InitButtons() {
    // Same profile object means the buttons are already set up; the coroutine is skipped entirely.
    if (_playerData == (PlayerProfile.Data as TMPlayerData)) {
      return;
    }
    _playerData = PlayerProfile.Data as TMPlayerData;
    CheckUnlockedChapters();
    StartCoroutine(InitCoroutine());
  }

  /// <summary>
  /// Yields a frame before each button so Init calls spread over frames. Rules in order: an empty
  /// unlockedBy means unlocked, and "locked" (any case) means locked. If the unlocking level is
  /// completed, is the player's last level and its unlock has not been animated yet, this level
  /// starts locked and is queued to pop in. Otherwise it is unlocked when the unlocker is unlocked
  /// and completed, or when DefaultState is set.
  /// </summary>
  protected virtual IEnumerator InitCoroutine() {
    LevelButton lastActivated = null;
    foreach (LevelButton level in levelButtons) {
      yield return null;
      level.Init();
      string unlocked_by_name = Singleton<BalanceSheet>.Instance.levelInfoData[level.name].unlockedBy;

      if (string.IsNullOrEmpty(unlocked_by_name)) {
        level.IsUnlocked = true;
        continue;
      } else if (unlocked_by_name.ToLower() == "locked") {
        level.IsUnlocked = false;
        continue;
      }

      // The unlocking button is found by scene object name; if it is missing, the level stays
      // locked unless DefaultState is set.
      var unlocked_by_go = GameObject.Find(unlocked_by_name);
      var unlocked_by = unlocked_by_go != null ? unlocked_by_go.GetComponent<LevelButton>() : null;

      if (unlocked_by != null && unlocked_by.IsCompleted && unlocked_by.name == _playerData.lastLevel && !_playerData.wasLastLevelAnimated) {
        _levelsToAnimate.Add(level);
        level.IsUnlocked = false;
      } else if (unlocked_by != null && (unlocked_by.IsUnlocked && unlocked_by.IsCompleted) || level.DefaultState) {
        level.IsUnlocked = true;
        _lastLevel = level;
        if (!level.IsChallenge) {
          lastActivated = level;
        }
      } else {
        level.IsUnlocked = false;
      }
    }

    yield return null;
    if (_lastLevel) {
      string last_level = (PlayerProfile.Data as TMPlayerData).lastLevel;
      if (last_level.Length > 0) {
        // The part of the name before the first underscore separator is read as the chapter, e.g.
        // "3_05" scrolls to chapter 3.
        ScrollTo(Utils.ToInt(last_level.Split(Utils.Separators.Underscore)[0]));
      } else {
        ScrollTo(Utils.ToInt(_lastLevel.name.Split(Utils.Separators.Underscore)[0]));
      }
    }

    // When levels are queued, no highlight is set here; the delayed pop-in assigns
    // _highlightedIcon instead.
    if (_levelsToAnimate.Count > 0) {
      lastActivated = null;
    } else if (lastActivated != null) {
      lastActivated.EnableHighlight(true);
      _highlightedIcon = lastActivated;
    }

    // Marks the unlock animation as used, so on the next build the level unlocks through the
    // ordinary branch.
    _playerData.wasLastLevelAnimated = true;

    if (!_firstTimePlay) {
      Overlay overlay = FindObjectOfType<Overlay>();
      if (overlay) {
        overlay.Hide();
      }
    }
    // After one second each queued button pops in; non-challenge ones also get particles and
    // become the highlighted icon, so the last such button wins.
    Utils.DelayedCall(this, 1f, () => {
      foreach (LevelButton button in _levelsToAnimate) {
        if (!button.IsChallenge) {
          button.PopIn();
          _highlightedIcon = button;
          ShowUnlockParticles(button);
        } else {
          button.PopIn();
        }
      }
    }, true);
  }

  public override void OnShowComplete() {
    // In debug mode the map is offset by one screen width per chapter, taken from the second
    // character of TMStatics.scene (a '3' gives x = -2 × Screen.width). Only levels whose scene
    // matches are unlocked.
    if (TMStatics.debug) {
      foreach (LevelButton icon in levelButtons) {
        mapRect.position = new Vector3(-Screen.width * (int.Parse(TMStatics.scene[1].ToString()) - 1), mapRect.position.y, mapRect.position.z);
        if (Singleton<BalanceSheet>.Instance.levelInfoData[icon.name].scene == TMStatics.scene) {
          icon.IsUnlocked = true;
        } else {
          icon.IsUnlocked = false;
        }
      }
    } else {
      Singleton<PlayerProfile>.Instance.SaveProfile();
      ShowButtons();
      UnlockAnimatedChapters();
    }
  }

  protected void ShowUnlockParticles(LevelButton icon) {
    GameObject particles = Instantiate(unlockedParticles);
    particles.transform.SetParent(icon.transform);
    // Places the particles 75 local units below the icon's pivot, with scale reset after
    // parenting.
    particles.transform.localPosition = 75 * Vector3.down;
    particles.transform.localScale = Vector3.one;
    particles.GetComponentInChildren<ParticleSystem>().Play();
  }

  #region Button events
  /// <summary>
  /// The chapter is the first character of the object name. Unpurchased chapters other than "1"
  /// switch to the IAP state. A second segment above 10 selects the Gameplay timeline, e.g. "2_12";
  /// otherwise Intro is used. "OnLevelBtn" fires only for purchased chapters or chapter 1.
  /// </summary>
  public void OnLevelBtn(GameObject level) {
    string name = level.gameObject.name[0].ToString();

    if (!IAPManager.PurchasedChapters.Contains(name)) {
      if (name != 1.ToString()) {
        TMUIManager.Instance.ChangeFSMState("OnIAP");
      }
    }   
    if (!level.GetComponent<Button>().IsInteractable())
        return;

    HighlightedIcon = level.GetComponent<LevelButton>();
    TMInitManager.currentLevel = level.gameObject.name;
    if (Utils.ToInt(level.gameObject.name.Split(Utils.Separators.Underscore)[1]) > 10) {
      TMInitManager.choosenTimeline = TMLevel.TimelineType.Gameplay;
    } else {
      TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
    }
    if (IAPManager.PurchasedChapters.Contains(name) || name == 1.ToString()) {
      TMUIManager.Instance.ChangeFSMState("OnLevelBtn");
    }
  }

  public void ShowButtons() {
    achiButton.gameObject.SetActive(true);
    trophyButton.gameObject.SetActive(true);
    menuButton.gameObject.SetActive(true);
    // Calls the base show-start again and clears _changingState so that FSM changes can go
    // through.
    base.OnShowStart();
    _changingState = false;
  }

  public void OnAchiButton() {
    if (!achiButton.interactable) {
      return;
    }
    // The GUI scene is unloaded once the overlay is shown, after the state change below begins.
    TMUIManager.Instance.OnOverlayShow(() => {
      Singleton<BaseSceneManager>.Instance.UnloadLevel("GUI");
    });
    TMUIManager.Instance.ChangeFSMState("On" + achiButton.gameObject.name);
  }

  public void OnTrophyButton() {
    if (!trophyButton.interactable) {
      return;
    }
    TMUIManager.Instance.OnOverlayShow(() => {
      Singleton<BaseSceneManager>.Instance.UnloadLevel("GUI");
    });
    TMUIManager.Instance.ChangeFSMState("On" + trophyButton.gameObject.name);
  }

  public void OnMenuButton() {
    if (!menuButton.interactable) {
      return;
    }
    // Input stays blocked for the length of the LM_MM clip; horizontal scrolling is turned off
    // while the main menu is up.
    TMUIManager.Instance.currentLMState = "MM";
    menuAnimator.Play("LM_MM");
    float delay = Utils.GetAnimationClipDuration(menuAnimator, "LM_MM");
    UserInputBlocker(delay);
    scrollRect.horizontal = false;
  }

  public void OnProfileButton() {
    TMUIManager.Instance.ChangeFSMState("On" + profileButton.gameObject.name);
  }

  public void OnSettingsButton() {
    SettingsMenu.fromLevel = false;
    TMUIManager.Instance.ChangeFSMState("On" + settingsButton.gameObject.name);
  }

  public void OnPauseButton() {
    PauseMenu.fromLevelMenu = true;
    TMUIManager.Instance.ChangeFSMState("OnPauseBtn");
  }

  public void OnHowToPlayButton() {
    ScrollingMenu.fromLevel = false;
    HowToPlay.fromLevel = false;
    TMUIManager.Instance.ChangeFSMState("OnHowToPlayBtn");
  }

  public virtual void OnFBButton() {

  }

  public virtual void OnPlayButton() {
    if (!Singleton<PlayerProfile>.Instance.HasCurrentProfile()) {
      playerMenu.enterNameMenu.ResetFields(true);
      TMUIManager.Instance.ChangeFSMState("OnNoProfile");
    } else {
      // If the player data entry at [1][1] has no stars, the new-profile path runs instead of the
      // menu transition.
      if ((PlayerProfile.Data as TMPlayerData)[1][1].stars == 0) {
        ForcePlayButton();
        return;
      }
      TMUIManager.Instance.currentLMState = "LM";
      menuAnimator.Play("MM_LM");
      float delay = Utils.GetAnimationClipDuration(menuAnimator, "MM_LM");
      UserInputBlocker(delay);
    }
  }

  public override void OnExitButton() {
    // exitState stays true until OnNoButton clears it; OnYesButton quits the application instead.
    confirmationMenu.Confirm("exitGame", this);
    TMUIManager.Instance.exitState = true;
    TMUIManager.Instance.ChangeFSMState("On" + exitBtn.gameObject.name);
  }

  public override void OnYesButton() {
    base.OnYesButton();
    TMUIManager.Instance.ChangeFSMState("On" + exitBtn.gameObject.name);
    Application.Quit();
  }

  public override void OnNoButton() {
    TMUIManager.Instance.exitState = false;
    base.OnNoButton();
  }

  public void UpdateWelcomeText(string profileName = "") {
    // An empty name, the default, shows the no-profile text.
    if (profileName != string.Empty) {
      welcomeText.text = string.Format(Singleton<LangManager>.Instance["gui_welcomePlayer"], profileName);
    } else {
      welcomeText.text = Singleton<LangManager>.Instance["gui_noProfile"];
    }
  }

  public void ForcePlayButton() {
    _firstTimePlay = true;
    // OnNewProfile runs a frame later; here it does nothing and subclasses may override it.
    Utils.WaitFrame(this, () => OnNewProfile());
  }

  public virtual void OnNewProfile() {
    
  }
  #endregion
  protected virtual void Update() {

  }

  #region Public methods
  /// <summary>
  /// Each chapter is 2048 units wide, so chapter 3 gives a left inset of -4096. The animated path
  /// tweens from the current offsetMin.x over 2 seconds, calling ITweenScroll on every update.
  /// </summary>
  public virtual void ScrollTo(int chapter, bool animate = false) {
    if (!animate) {
      scrollRect.content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, (chapter - 1) * -2048, scrollRect.content.rect.width);
    } else {
      iTween.ValueTo(gameObject, iTween.Hash("from", scrollRect.content.offsetMin.x, "to", (chapter - 1) * -2048, "time", 2f, "onupdate", "ITweenScroll", "easetype", iTween.EaseType.easeInOutCubic));
    }
  }

  protected virtual void ITweenScroll(float value) {
    scrollRect.content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, value, scrollRect.content.rect.width);
  }

  public virtual void ShowOff() {
  }
  #endregion

  #region Private methods

  /// <summary>
  /// Chapters 2–6 count as unlocked only when purchased and not still waiting for their unlock
  /// animation. Any level outside chapter "1" whose chapter is not unlocked, including chapters
  /// missing from the dictionary because TryGetValue yields false, shows its lock overlay.
  /// </summary>
  public void CheckUnlockedChapters() {
    Dictionary<string, bool> chaptersUnlocked = new Dictionary<string, bool>();
    for (int i = 2; i < 7; i++) {
      if (IAPManager.PurchasedChapters.Contains(i.ToString()) && !IAPManager.ChaptersToAnimate.Contains(i.ToString())) {
        chaptersUnlocked.Add(i.ToString(), true);
      } else {
        chaptersUnlocked.Add(i.ToString(), false);
      }
    }

    foreach (var level in levelButtons) {
      var name_ = level.name[0].ToString();
      if (name_ != "1") {
        bool state;
        chaptersUnlocked.TryGetValue(name_, out state);
        level.Locked_anim.SetActive(!state);
      }
    }
  }

  public void UnlockAnimatedChapters() {
    if (IAPManager.ChaptersToAnimate.Count > 0 ) {
      HashSet<string> AnimatedChapterNames = new HashSet<string>();
      List<LevelButton> regularButtons = new List<LevelButton>();
      List<LevelButton> easterEggButtons = new List<LevelButton>();

      foreach (var level in levelButtons) {
        var name_ = level.name[0].ToString();
        if (IAPManager.ChaptersToAnimate.Contains(name_)) {
          AnimatedChapterNames.Add(name_);    
          // Levels ending in 11, 12 or 13 go into easterEggButtons and are interleaved into the
          // regular order below.
          if (level.name.EndsWith("11")|| level.name.EndsWith("12")|| level.name.EndsWith("13")) {
            easterEggButtons.Add(level);
          } else {
            regularButtons.Add(level);
          }
        } 
      }


      // Easter-egg buttons are inserted at indices 3, 7, 11, then 16, 20, 24, then 29. After every
      // third insert the step is 5 instead of 4.
      var index = 3;
      var counter = 3;
      foreach(var egg in easterEggButtons) {
        regularButtons.Insert(index, egg);
        index = index + 4;
        counter--;
        if (counter == 0) {
          index = index + 1;
          counter = 3;
        }
      }

      // Unlocks are staggered: the first starts at 0.5 s and each next one 0.25 s later, so the
      // fifth starts at 1.5 s.
      float delay = 0.5f;
      foreach(var button in regularButtons) {
        var thisButton = button;
        Utils.DelayedCall(this, delay, ()=> ButtonAnimate(thisButton), false);
        delay += 0.25f;
      }

      // Removing the animated chapters makes this animation play only once, and
      // CheckUnlockedChapters then treats them as unlocked.
      foreach(var chapterName in AnimatedChapterNames) {
        if (IAPManager.ChaptersToAnimate.Contains(chapterName)) {
          IAPManager.ChaptersToAnimate.Remove(chapterName);
        }
      }
    }
  }

  private void ButtonAnimate(LevelButton button) {
    var animator = button.Locked_anim.GetComponent<Animator>();
    animator.Play("unlock_anim");

    // The lock overlay is hidden 1.4 s after unlock_anim starts.
    Utils.DelayedCall(this, 1.4f, () => button.Locked_anim.SetActive(false), false);
  }

  #endregion

  public void OnLangButton() {
    TMUIManager.Instance.ChangeFSMState("OnLangBtn");
  }
}
