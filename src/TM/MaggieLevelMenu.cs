using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.sdk.GooglePlayGames;
using PaperPlaneTools;
using Engine.Facebook;

public class MeggieLevelMenu : LevelMenu
{
    [SerializeField]
    protected float[] _positions;

    [SerializeField]
    protected float _threshold;

    [SerializeField]
    protected Image _logoImage;

    [SerializeField]
    protected Image[] _imagesToTranslate;

    [SerializeField]
    protected GameObject[] _CEContent;

    [SerializeField]
    private GameObject _eventSystem;

    private bool _acceptUserInput;

    private bool _scrolling;

    private float _prevX;

    public Text LevelUnlockTextField;

    static private string _lastLevelUnlockedText = null;

    [SerializeField]
    private GameObject _FBLogInButton;

    [SerializeField]
    private GameObject _FBLogOutButton;

    public TMRateDialogs rateDialogs;

    public Chapters[] ChapterViewer;

    private int _currentState = 1;

    public int CurrentState
    {
        get
        {
            return _currentState;
        }
        set
        {
            if(value < 1)
            {
                value = 1;
            }
            if(value > _positions.Length)
            {
                value = _positions.Length;
            }
            _currentState = value;
        }
    }

    [System.Serializable]
    public struct Chapters
    {
        public int ChapterIndex;
        public GameObject[] ChapterContent;
    }

    protected override IEnumerator InitCoroutine()
    {
        UpdateCEButton();

        LevelButton lastActivated = null;

        foreach (LevelButton levelButton in levelButtons)
        {
            if (!levelButton.gameObject.activeSelf)
            {
                continue;
            }

            yield return null;

            levelButton.Init();

            // get all unlockings
            string unlockedByName = Singleton<BalanceSheet>.Instance.levelInfoData[levelButton.name].unlockedBy;

            if (string.IsNullOrEmpty(unlockedByName))
            {
                levelButton.IsUnlocked = true;

                continue;
            }

            if (unlockedByName.ToLower() == "locked")
            {
                levelButton.IsUnlocked = false;

                continue;
            }

            GameObject unlockedByObject = GameObject.Find(unlockedByName);
            LevelButton unlockedBy = unlockedByObject != null ? unlockedByObject.GetComponent<LevelButton>() : null;

            if (unlockedBy != null && unlockedBy.IsCompleted && unlockedBy.name == _playerData.lastLevel && !_playerData.wasLastLevelAnimated)
            {
                _levelsToAnimate.Add(levelButton);

                levelButton.IsUnlocked = false;

                //change text label
                ChangeLevelText(unlockedByName);
            }
            else if ((unlockedBy != null && unlockedBy.IsUnlocked && unlockedBy.IsCompleted) || levelButton.DefaultState)
            {
                levelButton.IsUnlocked = true;
                _lastLevel = levelButton;

                if (!levelButton.IsChallenge)
                {
                    lastActivated = levelButton;

                    //change text label
                    ChangeLevelText(levelButton.name);
                }
            }
            else
            {
                levelButton.IsUnlocked = false;
            }
        }



        yield return null;
        Debug.Log("LEVEL MENU: trying to find last level");
        if (_lastLevel)
        {
            string lastLevel = (PlayerProfile.Data as TMPlayerData).lastLevel;
            Debug.Log("LEVEL MENU: last level "+ lastLevel);
            if (lastLevel == "1_7")
                EnableRateScreen();

            if (lastLevel.Length > 0)
                ScrollTo(Utils.ToInt(lastLevel.Split('_')[0]));
            else
                ScrollTo(Utils.ToInt(_lastLevel.name.Split('_')[0]));
        }

        if (_levelsToAnimate.Count > 0)
        {
            lastActivated = null;
        }
        else if (lastActivated != null)
        {
            ((LevelButton)lastActivated).EnableHighlight(true);

            _highlightedIcon = lastActivated;
        }

        _playerData.wasLastLevelAnimated = true;

        Overlay overlay = FindObjectOfType<Overlay>();

        if (overlay && overlay.isActiveAndEnabled)
        {
            overlay.Hide();
        }

        _acceptUserInput = true;

        Utils.DelayedCall(this, 1, () =>
        {
            foreach(LevelButton b  in _levelsToAnimate)
            {
                if (!b.IsChallenge)
                {
                    b.PopIn();
                    _highlightedIcon = b;
                    ShowUnlockParticles(b);
                }
                else
                {
                    b.PopIn();
                }
            }

            HideChaptersWithException(_currentState);

            Singleton<TMGooglePlayGamesManager>.Instance.ConnectToGPGames();
        });

        Utils.DelayedCall(this, 2.5f, () => {
            ShowRateScreen();
        });
    }

    void ChangeLevelText(string levelName)
    {
        string levelText = "gui_levelText" + levelName;

        string levelText_name = Singleton<LangManager>.Instance.GetTextOrNull(levelText);
        if (levelText_name != null)
        {
            _lastLevelUnlockedText = levelText_name;
            LevelUnlockTextField.text = _lastLevelUnlockedText;
        }
    }

    public override void OnPlayButton()
    {
        base.OnPlayButton();
        scrollRect.horizontal = true;
    }

    public override void OnNewProfile()
    {
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        TMInitManager.currentLevel = "1_1";
        TMInitManager.currentScene = "01_louisiana_studio";
        TMInitManager.isShopInMenuMode = false;
        TMInitManager.isShopModeActivated = false;

        TMUIManager.Instance.ChangeFSMState("OnNewProfile");
        TMUIManager.Instance.currentLMState = "LM";
        base.OnNewProfile();
    }

    public void OnCEButton(Button ceBtn)
    {
        if(ceBtn.interactable == false)
        {
            return;
        }
        if (TMUIManager.Instance.currentLMState == "MM")
        {
            menuAnimator.Play("MM_Exit");
        }
        else
        {
            menuAnimator.Play("LM_Exit");
        }
        TMUIManager.Instance.currentLMState = "LM";
        TMUIManager.Instance.ChangeFSMState("OnCEBtn");
    }

    public override void OnStart()
    {
        _eventSystem.SetActive(false);
        _eventSystem.SetActive(true);

        if (_imagesToTranslate != null)
        {
            foreach (Image image in _imagesToTranslate)
            {
                Singleton<IconManager>.Instance.LoadSprite(image, "i18n/" + image.name);
            }
        }

        foreach (GameObject ce in _CEContent)
        {
            ce.SetActive(true);
        }

        UpdateCEButton();

        Singleton<FacebookManager>.Instance.LoggedInStateChanged -= OnFBLoggedInStateChanged;
        Singleton<FacebookManager>.Instance.LoggedInStateChanged += OnFBLoggedInStateChanged;

        OnFBLoggedInStateChanged();

        base.OnStart();
    }

    private void OnFBLoggedInStateChanged()
    {
        bool isLoggedIn = Singleton<FacebookManager>.Instance.IsLoggedIn;

        _FBLogInButton.SetActive(!isLoggedIn);

        _FBLogOutButton.SetActive(isLoggedIn);
    }

    private void UpdateCEButton()
    {
    }

    public void OnFBLoginButton()
    {
        Singleton<FacebookManager>.Instance.Login();
    }

    public void OnFBLogoutButton()
    {
        Singleton<FacebookManager>.Instance.Logout();
    }

    public override void OnFBButton()
    {
        Application.OpenURL("http://studio.example/link_facebook_maggie");
    }

    protected override void Update()
    {
#if !UNITY_WINRT
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!_changingState && TMUIManager.Instance.fsm.ActiveStateName == "LevelMenu")
            {
                if(TMUIManager.Instance.currentLMState == "LM")
                    OnMenuButton();
                else
                    OnExitButton();
            }
        }
#endif
        if (!_acceptUserInput)
        {
            return;
        }

        var velocity = Mathf.Abs(scrollRect.content.offsetMin.x - _prevX) / Time.deltaTime;
        _prevX = scrollRect.content.offsetMin.x;

        // drag
        if (_positions[CurrentState - 1] - Screen.width * 0.5f - _threshold > scrollRect.content.offsetMin.x - Screen.width * _scaleFactor)
        {
            ScrollTo(CurrentState + 1, true, velocity);
        }
        else if (_positions[CurrentState - 1] - Screen.width * 0.5f + _threshold < scrollRect.content.offsetMin.x - Screen.width * _scaleFactor)
        {
            ScrollTo(CurrentState - 1, true, velocity);
        }
    }

    [SerializeField]
    protected float _minVelocity = 3000f;
    [SerializeField]
    protected float _maxVelocity = 3000f;

    protected float _scaleFactor = 0.5f;

    private bool _isShowOff = false;
    public override void ShowOff()
    {
        Debug.Log("SHOWOFF");
        _isShowOff = true;
        _acceptUserInput = false;
        scrollRect.inertia = false;
        _scrolling = true;
        iTween.ValueTo(this.gameObject, iTween.Hash("from", _positions.Last() - Screen.width * 0.5f, "to", scrollRect.content.offsetMin.x, "time", 4.0f, "onupdate", "ITweenScroll", "easetype", iTween.EaseType.easeInOutCubic, "oncomplete", "ITweenScrollOnComplete"));

    }

    public override void ScrollTo(int chapter, bool animate = false)
    {
        Debug.Log("LEVEL MENU: Scroll to " + chapter);
        Debug.Log("LEVEL MENU: timescale " + Time.timeScale);
        ScrollTo(chapter, animate, _maxVelocity);
    }

    public void ScrollTo(int chapter, bool animate = false, float velocity = 1)
    {
        if (chapter > 0 && chapter < 7)
        {
            ShowChapters(chapter, _currentState, animate);
        }
        CurrentState = chapter;
        if (chapter == 0)
        {
            chapter = 1;
        }
        if (chapter == 7)
        {
            chapter = 6;
        }

        if (velocity < _minVelocity)
        {
            velocity = _minVelocity;
        }
        if (velocity > _maxVelocity)
        {
            velocity = _maxVelocity;
        }

        if (!animate)
        {
            ITweenScroll(_positions[CurrentState - 1]);
        }
        else if (!_scrolling)
        {
            scrollRect.inertia = false;
            _scrolling = true;
            _acceptUserInput = false;

            iTween.ValueTo(this.gameObject, iTween.Hash("from", scrollRect.content.anchoredPosition.x, "to", _positions[CurrentState - 1], "speed", velocity, "onupdate", "ITweenScroll", "easetype", iTween.EaseType.easeOutCubic, "oncomplete", "ITweenScrollOnComplete"));
        }
    }

    protected override void ITweenScroll(float value)
    {
        scrollRect.content.anchoredPosition = new Vector2(value, scrollRect.content.anchoredPosition.y);
    }

    private void ITweenScrollOnComplete()
    {
        if (_isShowOff)
        {
            _isShowOff = false;
            HideChaptersWithException(1);
            Debug.Log("IS SHOW OFF COMPLETE");
        }
        _acceptUserInput = true;
        scrollRect.inertia = true;
        _scrolling = false;        
    }

    private void ShowChapters(int chapterToShow, int chapterToHide, bool delayed = false)
    {
        if (_isShowOff)
            return;

        if (chapterToShow == chapterToHide)
        {
            chapterToHide = 0;
        }


        foreach (Chapters item in ChapterViewer)
        {
            if (item.ChapterIndex == chapterToShow)
            {
                foreach (GameObject go in item.ChapterContent)
                {
                    go.gameObject.SetActive(true);
                }
            }

            if (item.ChapterIndex == chapterToHide)
            {
                if (delayed)
                {
                    if(delayedHide!=null)
                    {
                        StopCoroutine(delayedHide);
                    }
                    delayedHide = DelayedHidePrevious(1.0f, () =>
                    {
                        foreach (GameObject go in item.ChapterContent)
                        {
                            go.gameObject.SetActive(false);
                        }
                    });
                    StartCoroutine(delayedHide);
                }
                else
                {
                    foreach (GameObject go in item.ChapterContent)
                    {
                        go.gameObject.SetActive(false);
                    }
                }
                
            }
        }        
    }

    IEnumerator delayedHide;

    IEnumerator DelayedHidePrevious(float time, System.Action Function)
    {
        yield return new WaitForSecondsRealtime(time);
        Function();
    }

    private void HideChaptersWithException(int exception = 0)
    {
        if (_isShowOff)
            return;

        foreach (Chapters item in ChapterViewer)
        {
            if(item.ChapterIndex == exception)
            {
                continue;
            }

            foreach (GameObject go in item.ChapterContent)
            {
                go.gameObject.SetActive(false);
            }
        }
    }

    public void EnableRateScreen()
    {
        RateBox.Instance.IncrementCustomCounter(1);
    }

    public void ShowRateScreen()
    {
        if (RateBox.Instance.CheckConditionsAreMet())
        {
            rateDialogs.ShowWelcomeRatingScreen();
        }
    }

}
