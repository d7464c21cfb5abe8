/*
 * Drives the extra-content level selection menu. On start it fades in a particle backdrop and
 * waits for the GUI scene. It then shows itself and sets each level button's locked state from the
 * balance sheet and the player's progress. Levels newly unlocked by the last completed level pop
 * in after a delay, and a pending purchased chapter plays a staggered unlock animation on the lock
 * overlays. The close, achievement, trophy, concept and SE buttons each check their own
 * interactable flag before changing the UI state machine or unloading scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MeggieCEMenu : CEMenu
{

	[SerializeField]
	private LevelButton[] _levelButtons;
	[SerializeField]
	private Button _backButton;

	private TMPlayerData _playerData;
	private bool _initialized = false;
	/// <summary>
	/// Set by a level button press; the next GUI load then skips Show once, and Escape is ignored
	/// meanwhile.
	/// </summary>
	private bool _fromLevelInfo = false;

    [SerializeField]
    private GameObject _achievementNotification;
    [SerializeField]
    private Text _achievementCount;
    [SerializeField]
    private GameObject _trophyNotification;

    [SerializeField]
    private ParticleSystem _particles;

    public List<string> LevelUnlockDescriptions;
    public Text LevelUnlockTextField;
    /// <summary>
    /// Static, so the last unlock text found outlives this menu instance.
    /// </summary>
    private static string _lastLevelUnlockedText;

    public Button conceptButton;
    public Button achiButton;
    public Button trophyButton;
    public Button menuButton;
    public Button seButton;

    void Awake()
    {
        // The particle tint starts fully transparent before any fade-in.
        ParticleFade(0);
    }

    public override void OnStart()
    {
        ParticleFade(0);

        // Stops any running fade tween on this object so it cannot overwrite the fade-in started
        // next.
        iTween.Stop(this.gameObject);

        StartParticles();

        _particles.GetComponent<Renderer>().material.color = Color.white;

        CEManager.inCEContent = true;
        
        _instance = this;
        // The menu is shown only after the GUI scene has loaded. fromLevel, set by the achievement
        // and trophy buttons, makes the window play its shown state directly on return.
        Singleton<BaseSceneManager>.Instance.DoWhenSceneLoaded("GUI", () =>
        {
            OnGUILoaded();
            if (fromLevel)
            {
                fromLevel = false;
                GetComponent<Animator>().Play("WindowShown");
            }
        }, true);

        var unseenCount = Singleton<AchievementManager>.Instance.GetUnseenAchievementsCount();

        // The badge appears only when the unseen count is nonzero.
        if (_achievementNotification)
            _achievementNotification.SetActive(unseenCount != 0);

        if (_achievementCount)
            _achievementCount.text = unseenCount.ToString();

        if (_trophyNotification)
            _trophyNotification.SetActive(Singleton<AchievementManager>.Instance.GetTrohpyNotification());
    }

	private void OnGUILoaded()
	{
		if (!_fromLevelInfo)
			Show(1f);
		_fromLevelInfo = false;
		
		Singleton<BaseUIManager>.Instance.GetMenu<LevelMenu>().OnShowStart();
		base.OnStart();
		InitButtons();
	}

	public override void InitButtons()
	{   
		base.InitButtons();
        CheckUnlockedChaptersExtras();
		_playerData = PlayerProfile.Data as TMPlayerData;
        var _levelsToAnimate = new List<LevelButton>();
        foreach (var button in _levelButtons)
		{
            button.Init();
            // Each button's name is its key in levelInfoData. unlockedBy names the prerequisite
            // button; it is empty for levels that are always open and reads locked, in any case,
            // for levels kept shut.
            var levelInfo = Singleton<BalanceSheet>.Instance.levelInfoData[button.name];
			var unlockedBy = levelInfo.unlockedBy;
			
            if (string.IsNullOrEmpty(unlockedBy))
			{
				button.IsUnlocked = true;
			}
			else
			{
				if (unlockedBy.ToLower() == "locked")
				{
					button.IsUnlocked = false;

                    continue;
				}

                // The prerequisite is found by object name, so a missing object leaves b null and
                // the level locked unless DefaultState is set.
                var bGo = GameObject.Find(unlockedBy);
                var b = bGo != null ? bGo.GetComponent<LevelButton>() : null;
                // A prerequisite just completed as the player's last level and not yet animated
                // keeps this button locked for now and queues it to pop in.
                if (b != null
                    && b.IsCompleted
                    && b.name == _playerData.lastLevel
                    && !_playerData.wasLastLevelAnimated)
                {
                    _levelsToAnimate.Add(button);
                    button.IsUnlocked = false;
                    // Here the text key comes from the prerequisite, but in the next branch it
                    // comes from the button itself; the last call in button order sets the shown
                    // text.
                    ChangeLevelText(unlockedBy);
                }
                else if ((b != null && b.IsUnlocked && b.IsCompleted) || button.DefaultState)
                {
                    button.IsUnlocked = true;
                    ChangeLevelText(button.name);
                }
                else
                {
                    button.IsUnlocked = false;
                }
            }
        }


        // Queued buttons pop in three seconds later.
        Utils.DelayedCall(this, 3, () =>
        {
            foreach (var button in _levelsToAnimate)
            {
                button.PopIn();
            }
        });

        UnlockAnimatedChapters();
    }

    /// <summary>
    /// Looks up gui_levelText plus the level name; a missing text leaves the field unchanged.
    /// </summary>
    void ChangeLevelText(string levelName)
    {
        var textkey = "gui_levelText" + levelName;
        var text = Singleton<LangManager>.Instance.GetTextOrNull(textkey);

        if(text != null)
        {
            _lastLevelUnlockedText = text;
            LevelUnlockTextField.text = _lastLevelUnlockedText;
        }
    }


	public void OnCloseBtn()
	{
        // A disabled close button also blocks Escape and the exit button, which both call here.
        if (!menuButton.interactable)
            return;

		TMUIManager.Instance.currentLMState = "MM";
		OnHideStart();
		OnComplete();
	}

	public void OnWallpaperBtn()
	{
		Singleton<BaseUIManager>.Instance.ChangeFSMState("OnWallpaperBtn");
        Hide(2f);
	}

	public void OnConceptBtn()
	{
        if (!conceptButton.interactable)
            return;

        Singleton<BaseUIManager>.Instance.ChangeFSMState("OnConceptBtn");
        Hide(2f);
    }
	
	public override void OnLevelBtn(GameObject level)
	{
        base.OnLevelBtn(level);
        _fromLevelInfo = true;
    }

	public override void OnComplete()
	{
		CEManager.inCEContent = false;
		_instance = null;
		Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
		Singleton<BaseUIManager>.Instance.GetMenu<LevelMenu>().menuAnimator.Play("Splash");
		// CEUI is unloaded one second later, scheduled on the UI manager while the Splash
		// animation plays.
		Utils.DelayedCall(Singleton<BaseUIManager>.Instance, 1f, () =>	
		                                                  {
		                                                    Singleton<BaseSceneManager>.Instance.UnloadLevel("CEUI");
		                                                  });
	}

	void Update ()
	{
		if (_fromLevelInfo) return;
		if (Input.GetKeyDown(KeyCode.Escape) && !_changingState)
			OnCloseBtn();
	}

    public void OnAchiBtn()
    {
        if (!achiButton.interactable)
            return;

        // Stops Escape from closing the menu while the achievement room loads; GUI and CEUI are
        // unloaded only once it has loaded.
        _changingState = true;
		TMUIManager.Instance.ChangeFSMState("OnAchiBtn");
        fromLevel = true;
		Singleton<BaseSceneManager>.Instance.DoWhenSceneLoaded("AchievementRoom", () =>
		{
            Singleton<BaseSceneManager>.Instance.UnloadLevel("GUI");
            Singleton<BaseSceneManager>.Instance.UnloadLevel("CEUI");
        }, false);
    }

    public void OnTrophyBtn()
    {
        if (!trophyButton.interactable)
            return;

        _changingState = true;
        TMUIManager.Instance.ChangeFSMState("OnTrophyBtn");
        fromLevel = true;
        Singleton<BaseSceneManager>.Instance.DoWhenSceneLoaded("TrophyRoom", () =>
        {
            Singleton<BaseSceneManager>.Instance.UnloadLevel("GUI");
            Singleton<BaseSceneManager>.Instance.UnloadLevel("CEUI");
        }, false);
    }

    public void StopParticles()
    {
        // iTween calls ParticleFade with values from 100 down to 0 over one second.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 100, "to", 0, "time", 1f, "onupdate", "ParticleFade"));
    }

    private void StartParticles()
    {
        ParticleFade(0);
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 0, "to", 100, "time", 1f, "onupdate", "ParticleFade"));
    }

    public void ParticleFade(float value)
    {
        foreach (Material m in _particles.GetComponent<ParticleSystemRenderer>().materials)
        {
            // Alpha is value over 255, so the 0 to 100 fade range reaches at most about 0.39
            // opacity.
            m.SetColor("_TintColor", new Color(1, 1, 1, value / 255f));
        }
    }

    public override void OnExitButton()
    {
        OnCloseBtn();
    }

    public void OnSEButton()
    {
        if (!seButton.interactable)
            return;
        
        Hide(1f);
        // Unlike OnComplete, this plays the level menu's enter animation, unloads CEUI after 0.7
        // seconds and leaves _instance as it is.
        TMUIManager.Instance.ChangeFSMState("OnComplete");
        CEManager.inCEContent = false;
        var anim = Singleton<BaseUIManager>.Instance.GetMenu<LevelMenu>().menuAnimator;
        anim.Play("LM_Enter");
        Utils.DelayedCall(Singleton<BaseUIManager>.Instance, 0.7f, () => {
            Singleton<BaseSceneManager>.Instance.UnloadLevel("CEUI");
        });
    }

    public override void OnHideStart()
    {
        base.OnHideStart();
        // Tries a sound named after the full type name, OnMeggieCEMenuHide for this class, and
        // falls back to the generic menu hide sound.
        if (!Singleton<SoundManager>.Instance.TryPlaySound("On" + this.GetType().FullName + "Hide"))
        {
            Singleton<SoundManager>.Instance.TryPlaySound("OnMenuHide");
        }
    }

    public void CheckUnlockedChaptersExtras()
    {
        // Lock overlays stay on every button unless chapter 7 is bought and its unlock animation
        // has already run.
        var lockedFlag = true;
        if (IAPManager.PurchasedChapters.Contains("7") && 
            !IAPManager.ChaptersToAnimate.Contains("7"))
        {
            lockedFlag = false;
        }

        foreach (var ch in _levelButtons)
        {
           ch.Locked_anim.SetActive(lockedFlag);
        }
    }

    public void UnlockAnimatedChapters()
    {
        if (IAPManager.ChaptersToAnimate.Contains("7"))
        {
            var buttonsToReorder = new List<LevelButton>();
            var buttonsToReorderExtras = new List<LevelButton>();

            foreach (var ch in _levelButtons)
            {
                // Buttons ending in 13, 14 or 15 are set aside and reinserted at positions 4, 8
                // and 13, because index goes 4, then 8, then 12, which is bumped to 13.
                // List.Insert needs the list to be at least that long.
                if (ch.name.EndsWith("13") || ch.name.EndsWith("14") || ch.name.EndsWith("15"))
                {
                    buttonsToReorderExtras.Add(ch);
                    continue;
                }

                buttonsToReorder.Add(ch);
            }

            var index = 4;
            foreach (var ch in buttonsToReorderExtras)
            {
                buttonsToReorder.Insert(index, ch);
                index += 4;
                if (index == 12) index++;
            }

            // Buttons animate in the new order, starting at 0.5 seconds and spaced 0.25 seconds
            // apart.
            var i = 0.5f;
            foreach (var ch in buttonsToReorder)
            {
                var thisButton = ch;
                Utils.DelayedCall(this, i, () =>
                {
                    ButtonAnimate(thisButton);
                }, false);

                i += 0.25f;
            }

            // Removing the chapter makes this run once; InitButtons calls
            // CheckUnlockedChaptersExtras first, so the overlays are still shown when the
            // animation starts.
            IAPManager.ChaptersToAnimate.Remove("7");
        }
    }

    void ButtonAnimate(LevelButton button)
    {
        var animObj = button.Locked_anim.GetComponent<Animator>();
        animObj.Play("unlock_anim");
        // The overlay is hidden 1.4 seconds after its unlock animation starts.
        Utils.DelayedCall(this, 1.4f, () => {
            button.Locked_anim.SetActive(false);
        }, false);
    }
}
