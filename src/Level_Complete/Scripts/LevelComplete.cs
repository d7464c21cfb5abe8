/*
 * Drives the end-of-level results window. When shown, it pauses game time and decides between pass
 * and fail. It then picks and configures a progress bar and animates the score filling it,
 * revealing reward icons in sequence. ProcessProfileData writes stars, money, diamond, mouse, best
 * score and camera counts into the player profile and saves it. It also captures the previously
 * earned values that SetUpIcons and the handlers compare against, so it must run before
 * OnShowComplete, because SetUpIcons reads _profileData, which only it assigns. The bar reports
 * back through StarAcquiredHandler and BarFilledHandler, and hiding restores time and, unless a
 * retry was chosen, destroys all Location and Character objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.UI;
using Engine.Base.UI;
using Engine.Facebook;

public class LevelComplete : TMBaseMenu
{
    public Image headerImage;
    public GameObject completeTitle;
    public GameObject failedTitle;
    public Text tokensAmount;

    private Image _completeTitleImage;
    private Image _failedTitleImage;

    [Space(10)]
    public ProgressBarIcon defaultPhoto;
    public ProgressBarIcon photo1;
    public ProgressBarIcon photo2;
    public ProgressBarIcon photo3;
    public ProgressBarIcon challengeIcon;
    public ProgressBarIcon tokensIcon;
    public ProgressBarIcon mouseIcon;

    public PopIcon newProductIcon;
    /// <summary>
    /// Sprites swapped into the four photo icons in CE content; SetUpIcons reads indices 0 to 3, so
    /// the array needs at least four entries.
    /// </summary>
    [SerializeField]
    private Sprite[] _ceImages;

    [Space(10)]
    public GameObject normalButtonSet;
    public GameObject failedButtonSet;

    [Space(10)]
    public ProgressBar progressBar;
    public ProgressBar challengeProgressBar;

    [Space(10)]
    [SerializeField]
    private GameObject _mouseInputBlocker;

    [Space(10)]
    public List<Image> starsImages;
    public List<Sprite> starsVariants;

    public GameObject coinsContainer;
    public GameObject newProductContainer;
    public GameObject cameraIconsContainer;
    /// <summary>
    /// Camera icons are enabled up to the level's scenesToPlay count and filled up to the scenes
    /// actually played.
    /// </summary>
    public ProgressBarIcon[] cameraIcons;
    public GameObject fbButton;

    private TMPlayerData _profileData;

    /// <summary>
    /// Snapshot of the profile before this run, taken in ProcessProfileData before it writes;
    /// comparing against these values is what separates newly earned rewards from ones already
    /// owned.
    /// </summary>
    private bool _wasMouseCollected;
    private bool _wasChallengeCompleted;
    private bool _finished;
    private int _starsAlreadyEarned;
    private int _tokensAlreadyEarned;
    /// <summary>
    /// Star count reached in this run, from 1 to 3; the scan in ProcessProfileData does not assign
    /// it when the score is below the first range.
    /// </summary>
    private int _starsEarned;
    private int _currentScene;
    private int _currentLevel;
    private int _scenesPlayed;
    private int _scenesToPlay;

    /// <summary>
    /// Either progressBar or challengeProgressBar, chosen in SetUpProgressBar; the delayed fill and
    /// ForceFinish act on whichever was chosen.
    /// </summary>
    private ProgressBar activeProgressBar;
    private int _progressBarSoundId;

    /// <summary>
    /// Pass flags: the first star range was reached, the side objective was completed, and the
    /// level is a challenge.
    /// </summary>
    private bool isStar;
    private bool isSide;
    private bool isChallenge;

    /// <summary>
    /// Set by TryAgain so OnHideComplete keeps the scene's Location and Character objects alive for
    /// the retry.
    /// </summary>
    private bool _shallItryAgainOnceMoreTime = false;

    public override void OnStart()
    {
        base.OnStart();
        LangManager.Instance.TranslateTextObjects(gameObject);

        _completeTitleImage = completeTitle.GetComponent<Image>();
        _failedTitleImage = failedTitle.GetComponent<Image>();

        IconManager.Instance.LoadSprite(_completeTitleImage, "i18n/LevelComplete");
        IconManager.Instance.LoadSprite(_failedTitleImage, "i18n/LevelFailed");

        Show(0f);
    }

    public override void OnShowStart()
    {
        base.OnShowStart();

        // Game time is frozen while the window is up, which is why the coroutines below wait on
        // Time.realtimeSinceStartup instead of scaled time.
        Time.timeScale = 0f;
        if (!_mouseInputBlocker.activeSelf)
        {
            _mouseInputBlocker.SetActive(true);
        }

        // SetUpMenu computes isStar, isSide and isChallenge, so the sound choice below must come
        // after it.
        SetUpMenu();

        SoundManager.Instance.PlayMusic("Silence");

        // A regular level passes once the first star range is reached; a challenge level also
        // needs the side objective.
        if ( isStar && (isSide || !isChallenge) )
        {
            SoundManager.Instance.TryPlaySound("LevelComplete");
        }
        else
        {
            SoundManager.Instance.TryPlaySound("LevelFailed");
        }
    }

    public override void OnShowComplete()
    {
        if (windowAnimationController != null)
        {
            if (isStar && (isSide || !isChallenge ) )
            {
                windowAnimationController.SetBool("LevelFailed", false);
                windowAnimationController.Play("title_enter", 1);
            }
            else 
            {
                windowAnimationController.SetBool("LevelFailed", true);
                windowAnimationController.Play("title_failed_enter", 1);
            }
            windowAnimationController.Play("window_enter", 0);
        }
        // SetUpIcons first shows the rewards already owned; the new ones are revealed later by
        // BarFilledHandler.
        SetUpIcons();
        // After 1.5 seconds, starts the looping fill sound and animates the bar up to the score;
        // the bar's star and filled events arrive at StarAcquiredHandler and BarFilledHandler.
        Utils.DelayedCall(this, 1.5f, () =>
        {
            SoundManager.Instance.TryPlayLoopingSound("LevelCompleteProgressBar", out _progressBarSoundId);
            activeProgressBar.SetValue(TMLevel.Instance.Score, false);
        }, true);
    }

    public override void OnHideStart()
    {
        _animDelay = 2.2f;
        // Tries a sound named after the runtime type (for this class, OnLevelCompleteHide) and
        // falls back to the generic OnMenuHide when that one is not played.
        if (!SoundManager.Instance.TryPlaySound("On" + GetType().FullName + "Hide"))
        {
            SoundManager.Instance.TryPlaySound("OnMenuHide");
        }
        if (windowAnimationController != null)
        {
            windowAnimationController.Play("window_exit", 0);
        }
        // Restores normal time, undoing the freeze from OnShowStart.
        Time.timeScale = 1f;
        if (_mouseInputBlocker.activeSelf)
        {
            _mouseInputBlocker.SetActive(false);
        }
    }

    public override void OnHideComplete()
    {
        base.OnHideComplete();
        // On a normal exit, the level's Location and Character objects are destroyed; on a retry
        // they are kept.
        if( !_shallItryAgainOnceMoreTime )
        {
            foreach (Location location in FindObjectsOfType<Location>())
            {
                Destroy(location.gameObject);
            }

            foreach (Character character in FindObjectsOfType<Character>())
            {
                Destroy(character.gameObject);
            }
        }

        OnComplete();
    }

    public void Continue()
    {
        Hide();
        // Outside CE content the flow goes to the normal completion state; inside it, CEMenu is
        // told it was entered from a level and the CE state is used.
        if (!CEManager.inCEContent)
        {
            TMUIManager.Instance.ChangeFSMState("OnComplete");
        }
        else
        {
            CEMenu.fromLevel = true;
            TMUIManager.Instance.ChangeFSMState("OnCEBtn");
        }
    }

    public void TryAgain()
    {
        Hide();
        _shallItryAgainOnceMoreTime = true;
        // The shop-including retry is used in debug mode, once the Tutorial_Shop hint is in the
        // profile, or on challenge levels; otherwise the no-shop variant is used and flagged on
        // the UI manager.
        if (TMStatics.debug || (PlayerProfile.Data as TMPlayerData).Hints.Contains("Tutorial_Shop") || TMLevel.Instance.isChallenge)
        {
            TMUIManager.Instance.ChangeFSMState("OnTryAgain");
        }
        else
        {
            TMUIManager.Instance.ChangeFSMState("OnTryAgainNoShop");
            TMUIManager.Instance.isTryAgainNoShop = true;
        }
    }

    private void SetUpMenu()
    {
        // These flags are computed the same way in ProcessProfileData; SetUpProgressBar reads
        // isSide, so they must be set before it is called.
        isStar = TMLevel.Instance.Score >= TMLevel.Instance.GetScoreRange(0);
        isSide = TMLevel.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted;
        isChallenge = TMLevel.Instance.isChallenge;

        if ( isStar && (isSide || !isChallenge) )
        {
            normalButtonSet.SetActive(true);
            failedButtonSet.SetActive(false);
            completeTitle.SetActive(true);
            failedTitle.SetActive(false);
        }
        else
        {
            normalButtonSet.SetActive(false);
            failedButtonSet.SetActive(true);
            completeTitle.SetActive(false);
            failedTitle.SetActive(true);
        }

        SetUpProgressBar();

        // Preloads icons for unlocked items so EnumerateProducts can load them into the product
        // icon later.
        foreach (string item in TMLevel.Instance.unlockedItems)
        {
            IconManager.Instance.PreloadSprite(item);
        }
    }

    public void ProcessProfileData()
    {
        Debug.Log("Process Data");
        _profileData = ((TMPlayerData)PlayerProfile.Data);
        _currentScene = TMLevel.Instance.sceneNo;
        _currentLevel = TMLevel.Instance.levelNo;

        isStar = TMLevel.Instance.Score >= TMLevel.Instance.GetScoreRange(0);
        isSide = TMLevel.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted;
        isChallenge = TMLevel.Instance.isChallenge;

        // Reads the stored record before any writes below, so the already-earned fields reflect
        // earlier runs only.
        _wasMouseCollected = _profileData[_currentScene][_currentLevel].mouse;
        _wasChallengeCompleted = _profileData[_currentScene][_currentLevel].diamond;
        _starsAlreadyEarned = _profileData[_currentScene][_currentLevel].stars;
        // Tokens shown for past stars are 100 each, so a level previously finished with 2 stars
        // starts the counter at 200.
        _tokensAlreadyEarned = _starsAlreadyEarned * 100;

        if (TMLevel.Instance.isMouseCollected)  // achi 2 mice
        {
            _profileData[_currentScene][_currentLevel].mouse = true;
        }

        // The diamond is granted once per level. On a challenge level it also needs the first
        // star, and it adds one premium unit.
        if (TMLevel.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted && !_wasChallengeCompleted &&
            (isChallenge && isStar || !isChallenge)
            )  // achi 40 diamond
        {
            _profileData[_currentScene][_currentLevel].diamond = true;
            _profileData.premium++;
        }

        float[] ranges = new float[3];
        ranges[0] = TMLevel.Instance.GetScoreRange(0);
        ranges[1] = TMLevel.Instance.GetScoreRange(1);
        ranges[2] = TMLevel.Instance.GetScoreRange(2);

        // Scans from the highest range down and stops at the first one reached. For example, with
        // ranges 1000, 2000 and 3000 and a score of 2500, i is 1 and 2 stars are earned.
        for (int i = 2; i >= 0 ; i--)
        {
            if (TMLevel.Instance.Score >= ranges[i])  // achi 1-6 stars
            {
                var previousStars = _profileData[_currentScene][_currentLevel].stars;
                _starsEarned = i + 1;
                if(!TMLevel.Instance.isChallenge)
                    _profileData.money += _starsEarned > previousStars ? (_starsEarned - previousStars)*100 : 0;
                if (_starsEarned > previousStars)
                {
                    _profileData[_currentScene][_currentLevel].stars = _starsEarned;
                }
                // The goto chain falls through so reaching star 3 also updates the star 2 and star
                // 1 records. Math.Max keeps the highest difficulty at which each star was ever
                // reached.
                switch (i)
                {
                    case 2:
                           
                           _profileData[_currentScene][_currentLevel].star3dif = Math.Max(_profileData.difficulty, _profileData[_currentScene][_currentLevel].star3dif);
                           goto case 1;
                    case 1:

                           _profileData[_currentScene][_currentLevel].star2dif = Math.Max(_profileData.difficulty, _profileData[_currentScene][_currentLevel].star2dif);
                           goto case 0;
                    case 0:

                           _profileData[_currentScene][_currentLevel].star1dif = Math.Max(_profileData.difficulty, _profileData[_currentScene][_currentLevel].star1dif);
                           break;
                }
                break;
            }
        }

        // The total-score achievement grows by the improvement only; a best of 1500 beaten by 2500
        // adds 1000.
        if (TMLevel.Instance.Score > _profileData[_currentScene][_currentLevel].score)
        {
            AchievementManager.Instance.UpdateAchievementProgress("achi_total_score", TMLevel.Instance.Score - _profileData[_currentScene][_currentLevel].score, true);
            _profileData[_currentScene][_currentLevel].score = TMLevel.Instance.Score;
        }
        // Set when stars had been earned on this level before this run.
        _profileData.wasLastLevelAnimated = _starsAlreadyEarned > 0;
        if (!CEManager.inCEContent)
        {
            _profileData.lastLevel = TMLevel.Instance.LevelName;
        }
        _scenesPlayed = TMLevel.Instance.scenesPlayed;
        // Scenes played is capped at 6, and the stored value is only ever raised.
        if (_scenesPlayed > 6) _scenesPlayed = 6;
        if (_profileData[_currentScene][_currentLevel].scenesPlayed < _scenesPlayed) // achi 35 cameras
        {
            _profileData[_currentScene][_currentLevel].scenesPlayed = _scenesPlayed;
        }
        // The number of camera icons to show comes from the balance sheet entry for this level
        // name.
        _scenesToPlay = Utils.ToInt(BalanceSheet.Instance.levelInfoData[TMLevel.Instance.LevelName].scenesToPlay);

        PlayerProfile.Instance.SaveProfile();
    }

    private void SetUpIcons()
    {

        if (_wasMouseCollected)
        {
            mouseIcon.Show();
            SoundManager.Instance.TryPlaySound("LevelComplete_MouseShow");
        }
        else
        {
            mouseIcon.Hide();
        }
        if (_wasChallengeCompleted)
        {
            challengeIcon.Show();
            SoundManager.Instance.TryPlaySound("LevelComplete_DiamondShow");
        }
        else
        {
            challengeIcon.Hide();
        }

        if (_starsAlreadyEarned > 0)
        {
            tokensIcon.Show();
        }
        else
        {
            tokensIcon.Hide();
        }
        tokensAmount.text = _tokensAlreadyEarned.ToString();

        // In CE content the photo icons use the CE sprites; only the default photo is shown in
        // either case.
        if (CEManager.inCEContent)
        {
            defaultPhoto.completedImage.sprite = _ceImages[0];
            photo1.completedImage.sprite = _ceImages[1];
            photo2.completedImage.sprite = _ceImages[2];
            photo3.completedImage.sprite = _ceImages[3];
        }
        defaultPhoto.Show();
        photo1.Hide();
        photo2.Hide();
        photo3.Hide();

        newProductContainer.SetActive(TMLevel.Instance.unlockedItems.Count > 0);
        
        // Enables the first _scenesToPlay camera icons in their empty state; with 3 scenes and 6
        // icons, icons 0 to 2 are active and 3 to 5 are hidden.
        if (cameraIconsContainer != null  && _scenesToPlay > 0 )
        {
            cameraIconsContainer.SetActive(true);
            for (int i = 0; i < cameraIcons.Length; i++)
            {
                cameraIcons[i].Hide();
                if (i < _scenesToPlay)
                {
                    cameraIcons[i].gameObject.SetActive(true);
                }
                else
                {
                    cameraIcons[i].gameObject.SetActive(false);
                }
            }
        }
        else if (cameraIconsContainer != null)
        {
            cameraIconsContainer.SetActive(false);
        }

        foreach (var starImg in starsImages)
        {
            // The star sprite is chosen by the profile's difficulty, so starsVariants needs an
            // entry for each difficulty value.
            starImg.sprite = starsVariants[_profileData.difficulty];
        }
    }

    private void SetUpProgressBar()
    {
        progressBar.Reset();
        challengeProgressBar.Reset();
        progressBar.gameObject.SetActive(false);
        challengeProgressBar.gameObject.SetActive(false);

        // Challenge levels show no coins or mouse and use a two-range bar. Without the side
        // objective, the first range is Score + 1, so a score of 800 gives 801 and 1300 and the
        // bar stops just short of the first mark.
        if (TMLevel.Instance.isChallenge)
        {
            coinsContainer.SetActive(false);
            mouseIcon.gameObject.SetActive(false);
            activeProgressBar = challengeProgressBar;
            if (isSide)
            {
                activeProgressBar.SetRanges(new float[] { 
                    TMLevel.Instance.GetScoreRange(0),
                    TMLevel.Instance.GetScoreRange(1)+ 500
                });
            }
            else
            {
                activeProgressBar.SetRanges(new float[] { 
                    TMLevel.Instance.Score + 1,
                    TMLevel.Instance.Score + 500
                });
            }
        }
        else
        {
            activeProgressBar = progressBar;
            // The fourth range pads the bar past the third star: +100 when the third range is
            // above 1200, else +50, so 1500 gives 1600 and 1000 gives 1050.
            activeProgressBar.SetRanges(new float[] { 
                TMLevel.Instance.GetScoreRange(0),
                TMLevel.Instance.GetScoreRange(1),
                TMLevel.Instance.GetScoreRange(2),
                TMLevel.Instance.GetScoreRange(2) > 1200 ? TMLevel.Instance.GetScoreRange(2) + 100 : TMLevel.Instance.GetScoreRange(2) + 50
            });
        }

        activeProgressBar.gameObject.SetActive(true);

    }

    public void StarAcquiredHandler(int starNoumber)
    {
        SoundManager.Instance.TryPlaySound("LevelCompleteStarAchieved" + starNoumber);
        // The token counter and icon update only for stars not already counted; with 2 stars
        // already earned, star numbers 2 and up pass this check.
        if (starNoumber + 1 > _starsAlreadyEarned)
        {
            tokensAmount.text = (starNoumber * 100).ToString();
            if (!tokensIcon.CompleteState)
            {
                tokensIcon.ShowComplete();
            }
        }
    }

    public void BarFilledHandler(int barPointsReached)
    {
        // Marks the sequence as done so ForceFinish does nothing afterwards.
        _finished = true;
        SoundManager.Instance.StopLoopingSound("LevelCompleteProgressBar");

        // Reveals are staggered by 0.3 seconds each. With a new diamond, a new mouse and 2
        // products, the diamond shows at 0.2, the mouse at 0.5, products start at 1.1 and cameras
        // at 1.7.
        float delay = 0.2f;

        if (!_wasChallengeCompleted && TMLevel.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted)
        {
            if (isChallenge && isStar || !isChallenge)
            {
                Utils.DelayedCall(this, delay, () =>
                {
                    challengeIcon.ShowComplete();
                    SoundManager.Instance.TryPlaySound("LevelComplete_DiamondShow");
                }, true);
                delay += 0.3f;
            }
        }

        if (!_wasMouseCollected && TMLevel.Instance.isMouseCollected)
        {
            Utils.DelayedCall(this, delay, () =>
            {
                mouseIcon.ShowComplete();
                SoundManager.Instance.TryPlaySound("LevelComplete_MouseShow");
            }, true);
            delay += 0.3f;
        }

        StartCoroutine(EnumerateProducts(TMLevel.Instance.unlockedItems, delay + 0.3f, 0.3f + 0.4f));
        // The delay grows by 0.3 per product even though products are spaced 0.7 apart, so camera
        // reveals can overlap the product pops.
        delay += TMLevel.Instance.unlockedItems.Count * 0.3f;

        if (_scenesToPlay > 0 && _scenesPlayed > 0)
        {
            StartCoroutine(EnumerateCameras(cameraIcons, delay + 0.3f, 0.3f));
        }
        PlayerProfile.Instance.SaveProfile();
    }

    /// <summary>
    /// Waits in real time, then fills camera icons one after another, stopping after _scenesPlayed
    /// icons.
    /// </summary>
    public IEnumerator EnumerateCameras(IEnumerable list, float initialDelay = 0f, float delayStep = 0f)
    {
        var startDelay = Time.realtimeSinceStartup + initialDelay;
        while (Time.realtimeSinceStartup < startDelay)
            yield return null;

        int i = 0;
        foreach (ProgressBarIcon icon in list)
        {
            if (i >= _scenesPlayed) break;
            i++;
            SoundManager.Instance.TryPlaySound("LevelComplete_CameraShow");
            icon.ShowComplete();
            var subDelay = Time.realtimeSinceStartup + delayStep;
            while (Time.realtimeSinceStartup < subDelay)
                yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// The same product icon is reused: each item replaces its sprite and pops it again. The waits
    /// are measured from the start time, so with a 0.7 step the items pop at 0, 0.7, 1.4 seconds
    /// and so on.
    /// </summary>
    public IEnumerator EnumerateProducts(IEnumerable list, float initialDelay = 0f, float delayStep = 0f)
    {
        var startDelay = Time.realtimeSinceStartup + initialDelay;
        var subDelay = startDelay;
        while (Time.realtimeSinceStartup < startDelay)
            yield return null;

        foreach (string item in list)
        {
            IconManager.Instance.LoadSprite(newProductIcon.Image, item);
            newProductIcon.PopIn();
            SoundManager.Instance.TryPlaySound("LevelComplete_ProductShow");
            subDelay += delayStep;
            while (Time.realtimeSinceStartup < subDelay)
                yield return null;
        }
        yield return null;
    }	

    private void Update()
    { }

    /// <summary>
    /// Jumps the window to its final state: it sets the bar to the score, cancels pending
    /// coroutines and replays the reveals with no delay. Unlike BarFilledHandler, it shows the
    /// diamond and mouse whether or not they were owned before.
    /// </summary>
    private void ForceFinish()
    {
        if (_finished)
        {
            return;
        }
        _finished = true;
        activeProgressBar.ForceSet(TMLevel.Instance.Score);
        StopAllCoroutines();
        StartCoroutine(EnumerateCameras(cameraIcons, 0f, 0f));
        StartCoroutine(EnumerateProducts(TMLevel.Instance.unlockedItems, 0f, 0f));
        if (TMLevel.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted &&
            (isChallenge && isStar || !isChallenge) )
        {
            challengeIcon.ShowComplete();
        }
        if (TMLevel.Instance.isMouseCollected)
        {
            mouseIcon.ShowComplete();
        }
    }

    public void UpdateAchievements()
    {
        Debug.Log("UPDATE ACHIEVEMENTS CALLED");
        // Levels 10 in normal content and 12 in CE content end a chapter. It counts as complete if
        // any star exists, so scene 3 reports achi_ch3_complete.
        if (_currentLevel == 10 && !CEManager.inCEContent
            || CEManager.inCEContent && _currentLevel == 12)
        {
            if (_starsAlreadyEarned + _starsEarned > 0)  // achi 7-12 chapters complete
            {
                AchievementManager.Instance.UpdateAchievementProgress("achi_ch" + _currentScene + "_complete", 1);
            }
        }
        // Earning a star on scene 1, level 10, unlocks CE content.
        if (_currentLevel == 10 && _currentScene == 1 && _starsEarned > 0) // achi 38 unlock_ce
        {
            AchievementManager.Instance.UpdateAchievementProgress("achi_unlock_CE", 1, true);
        }

        // Uses the pre-run snapshot, so the diamond achievement counts only the run that first
        // earns the diamond.
        if (!_wasChallengeCompleted && TMLevel.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted &&
            (isChallenge && isStar || !isChallenge)) // achi 39 diamonds
        {
            AchievementManager.Instance.UpdateAchievementProgress("achi_all_diamonds", 1);
        }

        // The stars, challenges and mice achievements each count only the first time the level
        // reaches that state.
        if (_starsAlreadyEarned < 3 && _starsEarned == 3 && !TMLevel.Instance.isChallenge) // achi 36 stars
        {
            AchievementManager.Instance.UpdateAchievementProgress("achi_all_stars", 1);
        }

        if (TMLevel.Instance.isChallenge && _starsAlreadyEarned == 0 && _starsEarned > 0) // achi 37 challenges
        {
            AchievementManager.Instance.UpdateAchievementProgress("achi_challenges_complete", 1);
        }

        if (!_wasMouseCollected && TMLevel.Instance.isMouseCollected)  // achi 2 mauses
        {
            AchievementManager.Instance.UpdateAchievementProgress("achi_all_mice", 1, true);
        }
        PlayerProfile.Instance.SaveProfile();
    }

    public override void OnExitButton()
    {
        // Disabling pause default behaviour
    }

	public void FBShare()
	{
		FacebookManager.Instance.Share();
	}
}
