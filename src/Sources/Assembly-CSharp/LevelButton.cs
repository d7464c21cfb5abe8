/*
 * Drives one map level button named "chapter_level", such as "7_13". Init loads the level's saved
 * data from the player profile, hooks a press trigger and picks sprites by completion and
 * challenge status. Setting IsUnlocked then calls ChangeState, which either shows stars, mouse,
 * tick and map objects at once or, for the profile's last level, stages them through AnimateIcons.
 * PopIn reveals a newly unlocked button. Init must run before IsUnlocked is set, since ChangeState
 * reads _levelData.
 */
using PlayerProfileNS;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class LevelButton : MonoBehaviour
{
    [SerializeField]
    private bool _defaultState;
    public GameObject Locked_anim;
    [SerializeField]
    private string _levelName;
    private Level _levelData;
    private bool _isUnlocked = false;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private Button _button;
    [SerializeField]
    private Text _levelNoumber;
    [Space(15)]
    public List<Sprite> starsVariants;
    public List<Image> starsImages;
    public LevelButton unlockedBy;
    public List<GameObject> objectsToUnlock;
    public LevelMenu levelMenu;

    /// <summary>
    /// Static, so one flag blocks every level button; UnlockLevelButtons clears it after a delay.
    /// </summary>
    public static Boolean isLevelButtonBlocked = false;

    public bool DefaultState
    {
        get { return _defaultState; }
    }

    public string LevelName
    {
        get { return _levelName; }
    }

    public Level LevelData
    {
        get { return _levelData; }
    }

    public bool IsUnlocked
    {
        get { return _isUnlocked; }
        set
        {
            _isUnlocked = value;
             ChangeState();
        }
    }

    public bool IsCompleted
    {
        get
        {
            // A regular level counts as done with one star; a challenge also needs its diamond.
            if (!IsChallenge)
                return _levelData.stars > 0;

            return _levelData.diamond && _levelData.stars > 0;
        }
    }

    public bool IsChallenge
    {
        get
        {
            // Chapter 7 has challenges at levels 13 to 15 and other chapters at 11 to 13, tested
            // on the name's ending: "7_14" and "3_11" are challenges, "3_14" is not.
            string[] split = _levelName.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            if(Utils.ToInt(split[0])==7)
            {
                if (_levelName.EndsWith("13") || _levelName.EndsWith("14") || _levelName.EndsWith("15"))
                {
                    return true;
                }
            }
            else
            {
                if (_levelName.EndsWith("11") || _levelName.EndsWith("12") || _levelName.EndsWith("13"))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public Animator animator
    {
        get { return _animator; }
    }

    public Button button
    {
        get { return _button; }
    }

    /// <summary>
    /// Wires references for a button built from code; the label shows Utils.GenerateLevelNumber of
    /// the name, and resetLists starts objectsToUnlock and starsImages empty.
    /// </summary>
    public void ToolInitialization(string levelName,Animator animator,Text text,Button button,bool resetLists = true)
    {
        _levelName = levelName;
        _button = button;
        _animator = animator;
        _levelNoumber = text;
        if (text != null)
        {
            _levelNoumber.text = Utils.GenerateLevelNumber(levelName).ToString();
        }

        if(resetLists)
        {
            objectsToUnlock = new List<GameObject>();
            starsImages = new List<Image>();
        }
    }

    public void PopIn()
    {
        // Sets the field rather than IsUnlocked, so ChangeState does not run and reset the
        // animator during the pop.
        _isUnlocked = true;

        animator.Play("LevelPopIn");
        // The button becomes clickable halfway through the "LevelPopIn" clip.
        Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, "LevelPopIn") * 0.5f, () =>
       {
           Singleton<SoundManager>.Instance.TryPlaySound("LevelUnlocked");
           _button.interactable = true;
           EnableHighlight(false);
           // Reads the GameObject name, not _levelName; when the level part is "1", the first of a
           // chapter, the menu scrolls to that chapter.
           string[] split = this.name.Split('_');
           if (split[1] == "1" && levelMenu)
           {
               levelMenu.ScrollTo(Utils.ToInt(split[0]), true);
           }

       }, true);
    }

    public void Init()
    {
        string[] split = _levelName.Split(new string[]{"_"},StringSplitOptions.RemoveEmptyEntries);
        // Both name parts index the profile data directly, chapter first, then level.
        _levelData = (PlayerProfile.Data as TMPlayerData)[Utils.ToInt(split[0])][Utils.ToInt(split[1])];

        bool isChallenge = false;

        // A PointerDown trigger acts on press rather than release; the check keeps repeated Init
        // calls from adding a second trigger.
        if (!button.GetComponent<UnityEngine.EventSystems.EventTrigger>())
        {
            var eventTrigger = new UnityEngine.EventSystems.EventTrigger.Entry();
            eventTrigger.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;
            eventTrigger.callback.AddListener((eventData) => { OnButtonClicked(); });
            button.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>().triggers.Add(eventTrigger);
        }

        if (Utils.ToInt(split[0]) == 7)
        {
            if (_levelName.EndsWith("13") || _levelName.EndsWith("14") || _levelName.EndsWith("15"))
            {
                isChallenge = true;
            }
        }
        else
        {
            if (_levelName.EndsWith("11") || _levelName.EndsWith("12") || _levelName.EndsWith("13"))
            {
                isChallenge = true;
            }
        }

        var image = GetComponent<Image>();

        if (image != null)
        {
            // Highlighted and pressed share one selected sprite, across four sets: completed or
            // not, challenge or not. If the LevelMenu lookup throws, the error is logged and the
            // unchanged sprite state is written back.
            SpriteState state = _button.spriteState;
            try
            {
                levelMenu = Singleton<BaseUIManager>.Instance.GetMenu<LevelMenu>();

                if (IsCompleted)
                {
                    if (isChallenge)
                    {
                        image.sprite = levelMenu.challengeCompletedSprite;
                        state.highlightedSprite = levelMenu.challengeCompletedSelectedSprite;
                        state.pressedSprite = levelMenu.challengeCompletedSelectedSprite;
                    }
                    else
                    {
                        image.sprite = levelMenu.completedSprite;
                        state.highlightedSprite = levelMenu.completedSelectedSprite;
                        state.pressedSprite = levelMenu.completedSelectedSprite;
                    }
                }
                else
                {
                    if (isChallenge)
                    {
                        image.sprite = levelMenu.challengeUnlockedSprite;
                        state.highlightedSprite = levelMenu.challengeUnlockedSelectedSprite;
                        state.pressedSprite = levelMenu.challengeUnlockedSelectedSprite;
                    }
                    else
                    {
                        image.sprite = levelMenu.unlockedSprite;
                        state.highlightedSprite = levelMenu.unlockedSelectedSprite;
                        state.pressedSprite = levelMenu.unlockedSelectedSprite;
                    }
                }
            }
            catch (Exception e )
            {
                Debug.LogError(e);
            }

            _button.spriteState = state;
        }

        // Challenge buttons keep their current material, so a highlight set earlier survives Init.
        if (!isChallenge)
        {
             EnableHighlight(false);
        }
    }

    private void AnimateIcons()
    {
        if (!_isUnlocked) return;
        // Each earned star adds 0.5 s before it is scheduled; mouse and tick use the current delay
        // and then add 0.5 s; map objects pop last. Two stars, mouse and diamond on a regular
        // level give stars at 1.5 and 2.0, mouse 2.0, tick 2.5, objects 3.0.
        float delayTime = 1.0f;

        if (IsCompleted)
        {
            // Only three star slots exist; animator layers 1 to 3 hold the stars, 4 the mouse and
            // 5 the tick. Stars are skipped for a challenge without its diamond, since IsCompleted
            // is then false.
            for (int i = 0; i < _levelData.stars; i++)
            {
                if (i == 0)
                {
                    delayTime += 0.5f;
                    Utils.DelayedCall(this, delayTime, () =>
                    {
                        this.starsImages[0].sprite = starsVariants[_levelData.star1dif];
                        animator.Play("S1PopIn", 1);
                    }, true);
                }
                else if (i == 1)
                {
                    delayTime += 0.5f;
                    Utils.DelayedCall(this, delayTime, () =>
                    {
                        starsImages[1].sprite = starsVariants[_levelData.star2dif];
                        animator.Play("S2PopIn", 2);
                    }, true);
                }
                else if (i == 2)
                {
                    delayTime += 0.5f;
                    Utils.DelayedCall(this, delayTime, () =>
                    {
                        starsImages[2].sprite = starsVariants[_levelData.star3dif];
                        animator.Play("S3PopIn", 3);
                    }, true);
                }
            }
        }

        if (_levelData.mouse)
        {
            Utils.DelayedCall(this, delayTime, () =>
            {
                animator.Play("MousePopIn", 4);
            }, true);

            delayTime += 0.5f;
        }

        if (!IsChallenge)
        {
            if (_levelData.diamond)
            {
                Utils.DelayedCall(this, delayTime, () =>
                {
                    animator.Play("TickPopIn", 5);
                }, true);

                delayTime += 0.5f;
            }
        }

        if (_levelData.stars > 0)
        {
            // Hidden first so the delayed pop starts from an empty map.
            foreach (GameObject o in objectsToUnlock)
                ToggleGameObject(o, false);

            Utils.DelayedCall(this, delayTime, () =>
               {
                   foreach (GameObject o in objectsToUnlock)
                       UnlockGameObject(o);
               }, true);
        }
    }

    private void ChangeState()
    {
        // Inactive buttons are left as they are until ChangeState runs again while active.
        if(!gameObject.activeSelf)
        {
            return;
        }

        animator.Play("LevelIdle");
        _button.interactable = _isUnlocked;

        LevelMenu lm = Singleton<BaseUIManager>.Instance.GetMenu<LevelMenu>();

        // Compares the GameObject name with the profile's last played level; that button stages
        // its icons while wasLastLevelAnimated is false, and "1_1" also calls ShowOff through the
        // levelMenu field set in Init.
        if (lm.PlayerData.lastLevel == this.name && !lm.PlayerData.wasLastLevelAnimated)
        {
            if (this.name == "1_1")
            {
                levelMenu.ShowOff();
            }

            AnimateIcons();
        }
        else
        {
            if (_levelData.mouse)
                animator.Play("MouseActive", 4);
            else
                animator.Play("MouseInactive", 4);

            if (!IsChallenge)
            {
                if (_levelData.diamond)
                    animator.Play("TickActive", 5);
                else
                    animator.Play("TickInactive", 5);
            }

            if (_levelData.stars >= 1)
            {
                // Each star's sprite is starsVariants indexed by that star's difficulty; the first
                // slot is used without a count check, the second and third are checked.
                starsImages[0].sprite = starsVariants[_levelData.star1dif];
                animator.Play("S1Active", 1);
            }
            else
                animator.Play("S1Inactive", 1);

            if (_levelData.stars >= 2)
            {
                if (starsImages.Count > 1)
                {
                    starsImages[1].sprite = starsVariants[_levelData.star2dif];
                }
                animator.Play("S2Active", 2);
            }
            else
                animator.Play("S2Inactive", 2);

            if (_levelData.stars >= 3)
            {
                if (starsImages.Count > 2)
                {
                    starsImages[2].sprite = starsVariants[_levelData.star3dif];
                }
                animator.Play("S3Active", 3);
            }
            else
                animator.Play("S3Inactive", 3);

            // Map objects appear only for an unlocked level with at least one star.
            foreach (GameObject o in objectsToUnlock)
            {
                if (_isUnlocked && _levelData.stars > 0)
                    ToggleGameObject(o, true);
                else
                    ToggleGameObject(o, false);
            }
            
        }

    }

    private void ToggleGameObject(GameObject go, bool state)
    {
        go.SetActive(state);
        // Each map object needs its own Animator.
        go.GetComponent<Animator>().Play(state ? "MapObjectIdle" : "MapObjectHidden");
    }

    private void UnlockGameObject(GameObject go)
    {
        go.SetActive(true);
        go.GetComponent<Animator>().Play("MapObjectPop");
    }

    private void OnButtonClicked()
    {
        
        if (isLevelButtonBlocked)
        {
            return;
        }
        

        // In CE content the press goes to CEMenu instead of LevelMenu.
        if (!CEManager.inCEContent)
            levelMenu.OnLevelBtn(gameObject);
        else
            CEMenu.Instance.OnLevelBtn(gameObject);
    }

    public void EnableHighlight(bool state)
    {
        Image img = GetComponent<Image>();
        if (img == null)
        {
            return;
        }

        // Switches between MaterialManager's slow blinking material and the default one; does
        // nothing without an Image.
        if (state)
        {
            img.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.BLINKINGSLOW];
        }

        else
        {
            img.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
        }
    }

    public void UnlockLevelButtons(float time)
    {
        Utils.DelayedCall(this, time, () =>
        {
            isLevelButtonBlocked = false;

        }, true);
    }

}
