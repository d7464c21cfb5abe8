/*
 * Shows the info window for the level named by TMInitManager.currentLevel, a string whose
 * underscore-separated parts are the scene and level numbers. OnStart sets the label, loads the
 * level's balance row into _data and shows the window. OnShowStart then reads the profile, builds
 * the score ranges and stars, and picks the score bar or the challenge bar. The button handlers,
 * Escape and OnExitButton set _playMode and _outAnim before calling Hide, because OnHideStart
 * plays _outAnim and OnHideComplete uses _playMode to pick the next FSM state.
 */
using System.Collections.Generic;
using Engine.Base;
using UnityEngine;
using UnityEngine.UI;

public class LevelInfo : TMBaseMenu {
  /// <summary>
  /// The route taken once the hide animation completes: start play, open the shop, or return to the
  /// menu.
  /// </summary>
  private enum PlayMode {
    normal,
    shop,
    none
  }

  #region Variables
  [Space(10)]
  public Engine.Base.UI.ProgressBar scoreBar;
  public Engine.Base.UI.ProgressBar challengeBar;
  [Space(10)]
  public GameObject mouseIcon;
  public GameObject mouseBackground;
  public GameObject diamondIcon;
  [Space(10)]
  public Text header;
  public Text sideObjectiveTitle;
  public Text sideObjectiveDescription;
  [SerializeField]
  private GameObject _mouseInputBlocker = null;
  [SerializeField]
  private Text _label = null;

  private TMPlayerData _profileData = null;
  private int _sceneNo;
  private int _levelNo;
  private float _score;
  private string _currentLevel;
  public Button _achiButton;
  public Button _trophyButton;
  public Button _menuButton;
  public Button _ceButton;
  public Button _playBtn;
  public Button _shopBtn;

  private LevelButton _levelButton = null;
  [Space(10)]
  public List<Image> starsImages;
  public List<Sprite> starsVariants;
  public GameObject cameraIconsContainer;
  public GameObject[] cameraIcons;

  //Level info Data
  private LevelInfoData _data;
  private int _scenesPlayed;
  private int _scenesToPlay;
  /// <summary>
  /// Score thresholds for the bar. Slots 0 to 2 come from the balance data for the current
  /// difficulty, and slot 3 is a derived top value. The array is reused across shows.
  /// </summary>
  private float[] _scoreRanges = new float[] { 0f, 0f, 0f, 0f };
  private PlayMode _playMode = PlayMode.none;
  /// <summary>
  /// The window-out animation name played in OnHideStart. Every handler resets it before Hide so
  /// that a previous choice does not carry over.
  /// </summary>
  private string _outAnim = "WindowOut";
  #endregion

  public virtual void PlayButtonEvent() {
    // The flag is set to true on this path whether the shop or normal play follows.
    TMInitManager.isShopInMenuMode = true;
    // Shop mode is chosen once the shop tutorial hint is recorded, or beyond scene 1 or level 2.
    // Otherwise play starts directly.
    if ((PlayerProfile.Data as TMPlayerData).Hints.Contains("Tutorial_Shop") || _sceneNo > 1 || _levelNo > 2) {
      _playMode = PlayMode.shop;
    } else {
      _playMode = PlayMode.normal;
    }
    _outAnim = "SpecialWindowOut";
    Hide();
  }

  public virtual void ShopButtonEvent() {
    // The shop opens in menu mode only when the current scene has at least one unlocked product.
    TMInitManager.isShopInMenuMode = _profileData[_sceneNo].UnlockedProducts.Count > 0;
    _playMode = PlayMode.shop;
    _outAnim = "SpecialWindowOut";
    Hide();
  }

  public virtual void CloseButtonEvent() {
    _playMode = PlayMode.none;
    _outAnim = "WindowOut";
    Hide();
  }

  public override void OnStart() {
    // Levels numbered above this threshold are treated as challenges. The threshold is 10, or 12
    // when CEManager.inCEContent is set.
    var level_no = 10;
    if (CEManager.inCEContent) {
      level_no = 12;
    }
    if (Utils.ToInt(TMInitManager.currentLevel.Split(Utils.Separators.Underscore)[1]) > level_no) {
      _label.text = Singleton<LangManager>.Instance["levelInfo_Challenge"];
    } else {
      _label.text = Utils.GenerateLevelNumber(TMInitManager.currentLevel).ToString();
    }
    InitButtons();
    // _data must be filled here before Show, because ReadProfileData in OnShowStart reads the
    // score columns from it.
    _data = Singleton<BalanceSheet>.Instance.levelInfoData[TMInitManager.currentLevel];
    if (!_mouseInputBlocker.activeSelf) {
      _mouseInputBlocker.SetActive(true);
    }
    Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);
    Show(0);
  }

  public override void InitButtons() {
    if (_isInit) return;
    _isInit = true;
  }

  public override void OnShowStart() {
    // This blocks level buttons while the window is open. OnHideComplete re-enables them through
    // UnlockLevelButtons.
    LevelButton.isLevelButtonBlocked = true;
    var level_no = 10;
    if (CEManager.inCEContent) {
      level_no = 12;
    }
    base.OnShowStart();
    _achiButton.gameObject.SetActive(false);
    _trophyButton.gameObject.SetActive(false);
    _menuButton.gameObject.SetActive(false);
    _ceButton.gameObject.SetActive(false);
    // ReadProfileData must run first because ApplyProfileData and the bar setup below use the
    // scene, level, score and ranges it fills.
    ReadProfileData();
    ApplyProfileData();
    scoreBar.Reset();
    challengeBar.Reset();
    if (_levelNo <= level_no) {
      scoreBar.SetRanges(_scoreRanges);
      mouseBackground.SetActive(true);
      // Setting the value waits a frame after Reset and SetRanges.
      Utils.WaitFrame(this, () => { scoreBar.Value = _score; scoreBar.Value = _score; scoreBar.Value = _score; });
      sideObjectiveTitle.text = Singleton<LangManager>.Instance["levelInfo_SideObjective"];
    } else {
      // The challenge bar gets two ranges, the first slot and the second slot plus 100. For
      // example, 300 and 500 give {300, 600}.
      challengeBar.SetRanges(new float[] { _scoreRanges[0], _scoreRanges[1]+100});
      mouseBackground.SetActive(false);
      Utils.WaitFrame(this, () => { challengeBar.Value = _score; });
      sideObjectiveTitle.text = Singleton<LangManager>.Instance["levelInfo_Challenge"];
    }
    if ((PlayerProfile.Data as TMPlayerData).Hints.Contains("Tutorial_Shop")) {
      _shopBtn.gameObject.SetActive(true);
    } else {
      _shopBtn.gameObject.SetActive(false);
    }
    sideObjectiveDescription.text = Singleton<LangManager>.Instance["sideObjective_description_" + TMInitManager.currentLevel];
  }

  public override void OnHideStart() {
    base.OnHideStart();
    if (!Singleton<SoundManager>.Instance.TryPlaySound("On" + GetType().FullName + "Hide")) {
      Singleton<SoundManager>.Instance.TryPlaySound("OnMenuHide");
    }
    if (windowAnimationController != null) {
      windowAnimationController.Play(_outAnim);
    }
  }

  public override void OnHideComplete() {
    base.OnHideComplete();
    OnComplete();
    if (_mouseInputBlocker.activeSelf) {
      _mouseInputBlocker.SetActive(false);
    }
    // The mode set by the handler that called Hide chooses the state. PlayMode.none returns to the
    // level menu and shows its buttons again, or goes to the CE state when CE content is active.
    if (_playMode != PlayMode.none) {
      if (_playMode == PlayMode.normal) {
        TMUIManager.Instance.ChangeFSMState("OnPlayBtn");
        TMInitManager.ActivatePlayMode();
      } else if (_playMode == PlayMode.shop) {
        TMUIManager.Instance.ChangeFSMState("OnShopBtn");
        TMInitManager.ActivateShopMode();
      }
    } else if (!CEManager.inCEContent) {
      TMUIManager.Instance.ChangeFSMState("OnComplete");
      _achiButton.gameObject.SetActive(true);
      _trophyButton.gameObject.SetActive(true);
      _menuButton.gameObject.SetActive(true);
      _ceButton.gameObject.SetActive(true);
    } else {
      TMUIManager.Instance.ChangeFSMState("OnCEBtn");
    }
    _levelButton = FindObjectOfType<LevelButton>();
    // This reverses the block set in OnShowStart, after a 0.25 delay.
    _levelButton.UnlockLevelButtons(0.25f);
  }
  #region Private methods
  private void ReadProfileData() {
    _profileData = (TMPlayerData)PlayerProfile.Data;
    _currentLevel = TMInitManager.currentLevel;
    string[] nameSplit = _currentLevel.Split(Utils.Separators.Underscore);
    _sceneNo = Utils.ToInt(nameSplit[0]);
    _levelNo = Utils.ToInt(nameSplit[1]);

    // Difficulty 0, 1 and 2 pick the matching column set. Any other value leaves slots 0 to 2 as
    // they were, which is zero on the first show.
    switch (_profileData.difficulty) {
      case 0:
        _scoreRanges[0] = Utils.ToInt(_data.score0e);
        _scoreRanges[1] = Utils.ToInt(_data.score1e);
        _scoreRanges[2] = Utils.ToInt(_data.score2e);
        break;
      case 1:
        _scoreRanges[0] = Utils.ToInt(_data.score0);
        _scoreRanges[1] = Utils.ToInt(_data.score1);
        _scoreRanges[2] = Utils.ToInt(_data.score2);
        break;
      case 2:
        _scoreRanges[0] = Utils.ToInt(_data.score0h);
        _scoreRanges[1] = Utils.ToInt(_data.score1h);
        _scoreRanges[2] = Utils.ToInt(_data.score2h);
        break;
    }
    // The top range adds 100 when slot 2 is above 1200, otherwise 50. For example, 1500 gives 1600
    // and 1000 gives 1050.
    _scoreRanges[3] = _scoreRanges[2] + (_scoreRanges[2] > 1200 ? 100 : 50);

    _score = _profileData[_sceneNo][_levelNo].score;
    // A saved score above the top range becomes the new top, so the bar is not overfilled. For
    // example, 1700 against 1600 makes the top 1700.
    if (_score > _scoreRanges[3]) {
      _scoreRanges[3] = _score;
    }

    // Each star's difficulty value is used as an index into starsVariants.
    starsImages[0].sprite = starsVariants[_profileData[_sceneNo][_levelNo].star1dif];
    starsImages[1].sprite = starsVariants[_profileData[_sceneNo][_levelNo].star2dif];
    starsImages[2].sprite = starsVariants[_profileData[_sceneNo][_levelNo].star3dif];
    starsImages[3].sprite = starsVariants[_profileData[_sceneNo][_levelNo].star1dif];
    _scenesPlayed = _profileData[_sceneNo][_levelNo].scenesPlayed;
    _scenesToPlay = Utils.ToInt(_data.scenesToPlay);
  }

  private void ApplyProfileData() {
    var level_no = 10;
    if (CEManager.inCEContent) {
      level_no = 12;
    }
    if (Utils.ToInt(TMInitManager.currentLevel.Split(Utils.Separators.Underscore)[1]) <= level_no) {
      header.text = Singleton<LangManager>.Instance["gui_level"] + " " + Utils.GenerateLevelNumber(_currentLevel).ToString();
      scoreBar.gameObject.SetActive(true);
      challengeBar.gameObject.SetActive(false);
    } else {
      header.text = Singleton<LangManager>.Instance["gui_challenge"] + " " + Utils.GenerateLevelNumber(_currentLevel).ToString();
      scoreBar.gameObject.SetActive(false);
      challengeBar.gameObject.SetActive(true);
    }

    if (_profileData[_sceneNo][_levelNo].mouse) {
      mouseIcon.SetActive(true);
    } else {
      mouseIcon.SetActive(false);
    }
    if (_profileData[_sceneNo][_levelNo].diamond) {
      diamondIcon.SetActive(true);
    } else {
      diamondIcon.SetActive(false);
    }

    // Each camera slot's parent is shown for indices below _scenesToPlay, and the icon itself for
    // indices below _scenesPlayed. For example, 3 to play and 1 played show slots 0 to 2 with only
    // icon 0 lit.
    if (_scenesToPlay > 0) {
      cameraIconsContainer.SetActive(true);

      for (int i = 0; i < cameraIcons.Length; i++) {
        if (i < _scenesToPlay) {
          cameraIcons[i].gameObject.transform.parent.gameObject.SetActive(true);
        } else {
          cameraIcons[i].gameObject.transform.parent.gameObject.SetActive(false);
        }
        if (i < _scenesPlayed) {
          cameraIcons[i].gameObject.SetActive(true);
        } else {
          cameraIcons[i].gameObject.SetActive(false);
        }
      }
    } else {
      cameraIconsContainer.SetActive(false);
    }
  }
  #endregion

  public override void OnExitButton() {
    // This ignores the exit while a state change is in progress, so Hide is not started twice.
    if (_changingState) {
      return;
    }
    _playMode = PlayMode.none;
    _outAnim = "WindowOut";
    Hide();
  }

  private void Update() {
    // Escape closes the window like the close button, but only when no state change is running.
    if (Input.GetKeyDown(KeyCode.Escape) && !_changingState) {
      _playMode = PlayMode.none;
      _outAnim = "WindowOut";
      Hide();
    }
  }
}
