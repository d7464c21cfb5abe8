/*
 * Runs the in-level heads-up display. It keeps three alternative layouts and, whenever its
 * RectTransform changes size, switches on one of them by aspect ratio and stores it as the current
 * layout. Score, time, inventory, toggle and icon calls are then passed to that layout's
 * HudElements. Start subscribes to level and side-objective events, sets up the money and products
 * panel animators, and over two deferred frames syncs the merged toggle and toggle sprites with
 * the shop mode; OnDestroy removes those handlers and the day-end handler added in UpdateState.
 * Inventory wraps an array of InventorySlot components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using Engine.Base;
using Engine.Base.UI;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
namespace Engine.TM.UI
{
    /// <summary>
    /// The RectTransform is required because layout selection reads this object's rect width and
    /// height.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class HUD : MonoBehaviour
    {

        /// <summary>
        /// Assigned only in InitLevel, so it stays null until a level has been initialized through
        /// this HUD.
        /// </summary>
        public static HUD Instance;

        /// <summary>
        /// Reference size whose x/y ratio is the threshold between the horizontal layout and the
        /// two vertical layouts.
        /// </summary>
        public Vector2 GameView;

        /// <summary>
        /// Three alternative layouts; after a resize only the chosen one has its root active.
        /// </summary>
        public HudElements horizontal;
        public HudElements vertical;
        public HudElements verticalNarrow;

        public Button skipBtn;

        public GameObject moneyPanel;
        public Text moneyAmountText;
        public GameObject productsPanel;

        public Camera camera;

        public Sprite sideFailed;
        public Sprite sideFailedBackground;

        /// <summary>
        /// Skip and tap-to-continue objects come in pairs, one for each orientation, and are
        /// switched together with the layout.
        /// </summary>
        public GameObject verticalSkip;
        public GameObject horizontalSkip;
        public GameObject verticalTapToContinue;
        public GameObject horizontalTapToContinue;
        public GameObject tapToContinueGroup;

        /// <summary>
        /// Set by PopDiamond so a later resize can replay the diamond icon on whichever layout
        /// becomes active.
        /// </summary>
        private bool sideDone = false;

        /// <summary>
        /// Stays null until the first resize callback picks a layout; FullHUDEffect returns early
        /// in that case.
        /// </summary>
        private HudElements _currentHUD;
        public HudElements CurrentHUD
        {
            get { return _currentHUD; }
        }

        /// <summary>
        /// Remembered across layout switches so the newly chosen layout's merged toggle is set to
        /// the same mode.
        /// </summary>
        private bool _isToggleShop = false;

        //Money
        public int MoneyAmount
        {
            // Write-only; the text shows the raw integer with no grouping or currency formatting.
            set
            {
                moneyAmountText.text = value.ToString();
            }
        }

        //Lvl End
        public void InitLevel( string levelNumber,
            float[] scoreRanges, float maxTime,
            float score = 0, float time = 0, int inventorySize = 5, bool isChallenge = false)
        {

            // The layout fills its texts, bars and inventory first, and UpdateState then picks
            // shop or game mode on that same layout.
            _currentHUD.InitLevel(levelNumber, scoreRanges, maxTime, score, time, inventorySize, isChallenge);
            Instance = this;
            UpdateState();
        }

        public void UpdateTime(float time)
        {
            _currentHUD.UpdateTime(time);
        }

        public void UpdateState()
        {
            // TMInitManager.showShopHUD decides whether the shop overlay or the gameplay part of
            // the layout is visible.
            if (TMInitManager.showShopHUD)
            {
                _currentHUD.shopMode.SetActive(true);
                _currentHUD.gameMode.SetActive(false);
            }
            else
            {
                
                Debug.Log("UPDATE STATE");
                _currentHUD.shopMode.SetActive(false);
                _currentHUD.gameMode.SetActive(true);

                // The clock starts hidden in game mode; UpdateTime plays HudClockShow once when
                // timing begins.
                _currentHUD.timerAnimator.Play("HudClockHidden");
                _currentHUD.hideClockAnimation = "HudClockHide";
                // Removing before adding keeps a single HideClock subscription when UpdateState
                // runs more than once.
                TMLevel.OnDayEnd -= HideClock;
                TMLevel.OnDayEnd += HideClock;

                Animator moneyPanelAnimator = moneyPanel.GetComponent<Animator>();
                Animator productsPanelAnimator = productsPanel.GetComponent<Animator>();

                // The isHidden flag stops the out animation from replaying on a panel that is
                // already hidden; both panels use the same MoneyPanelOut clip.
                if (moneyPanelAnimator != null && !moneyPanelAnimator.GetBool("isHidden"))
                {
                    moneyPanelAnimator.SetBool("isHidden", true);
                    moneyPanelAnimator.Play("MoneyPanelOut");
                }

                if (productsPanelAnimator != null && !productsPanelAnimator.GetBool("isHidden"))
                {
                    productsPanelAnimator.SetBool("isHidden", true);
                    productsPanelAnimator.Play("MoneyPanelOut");
                }
            }

        }

        /// <summary>
        /// Bridges the parameterless day-end event to the current layout, which hides its clock
        /// after a delay.
        /// </summary>
        private void HideClock()
        {
            _currentHUD.HideClock();
        }

        //Level Hud Functions
        public void UpdateScore(int score, bool instant = false)
        {

            // Challenge levels drive challengeBar and other levels drive scoreBar; nothing changes
            // while the layout root is inactive or the bar is not assigned.
            if (!TMLevel.Instance.isChallenge)
            {
                if (_currentHUD.root.activeSelf && _currentHUD.scoreBar != null)
                {
                    _currentHUD.scoreBar.SetValue(score, instant);
                }
            }

            else
            {
                if (_currentHUD.root.activeSelf && _currentHUD.challengeBar != null)
                {
                    _currentHUD.challengeBar.SetValue(score, instant);
                }
            }
        }

        /// <summary>
        /// The item goes into the first empty slot; when every slot is full it is dropped without
        /// notice.
        /// </summary>
        public void AddItem(string itemId)
        {
            _currentHUD.inventory.Add(itemId);
        }

        public void RefreshItems()
        {
            _currentHUD.inventory.Refresh();
        }

        /// <summary>
        /// forceGrays is indexed in step with ids, so it needs at least as many entries as ids.
        /// </summary>
        public void RefreshItems(List<string> ids, List<bool> forceGrays)
        {
            _currentHUD.inventory.Refresh(ids, forceGrays);
        }

        //Window Resize Function
        void OnRectTransformDimensionsChange()
        {
            // Worked case: a 1440x1000 rect gives 1.44, which falls in the snapped band and
            // becomes 1.6.
            var rt = transform as RectTransform;
            var resolution = rt.rect.width / rt.rect.height;
            var gameViewAspect = GameView.x / GameView.y;
            // Ratios strictly between 1.35 and 1.59 are treated as 1.6. If that beats the
            // game-view aspect, they always get the narrow vertical layout, since 1.6 is not above
            // 1.61.
            if (resolution < 1.59f && resolution > 1.35f)
            {
                resolution = 1.6f;
            }

            // A screen wider than the game view gets a side layout beside the game area; otherwise
            // the horizontal layout is used.
            if (resolution > gameViewAspect)
            {
                HudElements elements = null;
                horizontal.root.SetActive(false);
                if (resolution > 1.61f)
                {
                    elements = vertical;
                    verticalNarrow.root.SetActive(false);
                }
                else
                {
                    elements = verticalNarrow;
                    vertical.root.SetActive(false);
                }
                elements.root.SetActive(true);

                // Each layout has its own icon objects, so the icons are replayed on the new one:
                // the diamond after a side objective ends, the mouse once collected, and neither
                // in challenge levels.
                if (elements.diamond && !TMLevel.Instance.isChallenge && sideDone)
                    elements.diamond.GetComponent<Animator>().Play("icon_In_hud");
                if (elements.mouse && !TMLevel.Instance.isChallenge && TMLevel.Instance.isMouseCollected)
                    elements.mouse.GetComponent<Animator>().Play("icon_In_hud");

                // Carries the remembered shop/menu mode over to the newly active layout's merged
                // toggle.
                SetTogglesStates(elements, _isToggleShop);

                if (resolution > 1.61f)
                {
                    // The wide side layout takes the width left after reserving the game area at
                    // its aspect, e.g. a 2000x1000 rect with aspect 1.5 gives 2000 - 1500 = 500.
                    elements.root.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.width - rt.rect.height * gameViewAspect);
                }

                // Reassigned only after the new layout is set up; every later forwarding call goes
                // to it.
                _currentHUD = elements;

                verticalSkip.SetActive(true);
                horizontalSkip.SetActive(false);
                verticalTapToContinue.SetActive(true);
                horizontalTapToContinue.SetActive(false);
            }
            else
            {
                vertical.root.SetActive(false);
                verticalNarrow.root.SetActive(false);
                horizontal.root.SetActive(true);

                if (horizontal.diamond && !TMLevel.Instance.isChallenge && sideDone)
                    horizontal.diamond.GetComponent<Animator>().Play("icon_In_hud");
                if (horizontal.mouse && !TMLevel.Instance.isChallenge && TMLevel.Instance.isMouseCollected)
                    horizontal.mouse.GetComponent<Animator>().Play("icon_In_hud");

                SetTogglesStates(horizontal, _isToggleShop);

                _currentHUD = horizontal;

                verticalSkip.SetActive(false);
                horizontalSkip.SetActive(true);
                verticalTapToContinue.SetActive(false);
                horizontalTapToContinue.SetActive(true);
            }
            // Each layout has its own score bars, so the score is pushed instantly to the one now
            // active; TMLevel.Instance must exist here.
            UpdateScore(TMLevel.Instance.Score, true);
        }

        public void ChangeShopState(bool state)
        {
            // Stored before any UI access so a later resize applies the mode even if the sprite
            // swap below throws.
            _isToggleShop = state;

            try
            {
                // Swaps the on/off sprites on the current layout and tells TMLevel which side,
                // shop or menu, is now selected.
                if (_isToggleShop)//upgrades on
                {
                    CurrentHUD.shopToggleImage.sprite = CurrentHUD.shopToggleOnSprite;
                    CurrentHUD.menuToggleImage.sprite = CurrentHUD.menuToggleOffSprite;
                    TMLevel.Instance.ShopBtnHandler(false);
                }
                else//machines on
                {
                    CurrentHUD.shopToggleImage.sprite = CurrentHUD.shopToggleOffSprite;
                    CurrentHUD.menuToggleImage.sprite = CurrentHUD.menuToggleOnSprite;
                    TMLevel.Instance.MenuBtnHandler(false);
                }
            }
            catch (Exception)
            {
                //menuToggle is destroying when chandging scenes, therefore exception is thrown when it is not accessible
            }
        }
        /// <summary>
        /// Raises TMLevel's ignore flag around the isOn assignment, because changing a Toggle's
        /// value fires its change callbacks. The flag is cleared again even when the assignment
        /// throws, since the catch swallows the exception.
        /// </summary>
        private void SetTogglesStates(HudElements hudType, bool isUpgradeMode)
        {
            // setting toggles state ignoring SFX sounds in TMLevel.EditMenuToggle()
            TMLevel.Instance.ignoreEditToggleSounds = true;
            try { hudType.mergedToggle.isOn = isUpgradeMode; }
            catch { /*ignoring as menuToggle is destroyed when restarting level (MenuManager resets it to trigger UI change getting picked by TMLevel), changing light switch, then game crash*/ }
            TMLevel.Instance.ignoreEditToggleSounds = false;
        }

        /// <summary>
        /// Adapts the timeline event signature to the current layout's handler.
        /// </summary>
        private void ShowHudOnGameplay(object sender, Hashtable args)
        {
            _currentHUD.ShowHudOnGameplay(sender, args);
        }

        private void Start()
        {
            // Translates text objects under the HUD before any texts are set below.
            Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);

            // Each subscription here is removed again in OnDestroy.
            TMLevel.OnTimelineStart += OnTimelineStart;
            TMLevel.OnTimelineStart += ShowHudOnGameplay;
            SideObjective.OnSideObjectiveEnd += PopDiamond;

            Text productsPanelText = productsPanel.transform.GetComponentInChildren<Text>();
            if (productsPanelText != null)
            {
                productsPanelText.text = Singleton<LangManager>.Instance["gui_chooseProducts"];
            }

            // Shows the profile's money at start; later changes come through MoneyAmount.
            MoneyAmount = PlayerProfile.Data.money;

            // Reads the current layout, so one must already have been chosen by the resize
            // callback before Start runs.
            if (TMLevel.Instance.isChallenge)
            {
                _currentHUD.mouse.gameObject.SetActive(false);
                _currentHUD.diamond.gameObject.SetActive(false);
            }


            // Level "1_1" starts with both side panels switched off.
            if (TMInitManager.currentLevel == "1_1")
            {
                moneyPanel.SetActive(false);
                productsPanel.SetActive(false);
            }

            Animator moneyPanelAnimator = moneyPanel.GetComponent<Animator>();
            Animator productsPanelAnimator = productsPanel.GetComponent<Animator>();

            // Only runs when both panels have animators. Shop-in-menu mode shows the products
            // panel and hides the money panel; otherwise it is the reverse.
            if(moneyPanelAnimator != null && productsPanelAnimator != null)
            {
                if (TMInitManager.isShopInMenuMode)
                {
                    moneyPanelAnimator.SetBool("isHidden", true);
                    moneyPanelAnimator.Play("MoneyPanelHidden");
                    productsPanelAnimator.SetBool("isHidden", false);
                    productsPanelAnimator.Play("MoneyPanelShown");
                }
                else
                {
                    moneyPanelAnimator.SetBool("isHidden", false);
                    moneyPanelAnimator.Play("MoneyPanelShown");
                    productsPanelAnimator.SetBool("isHidden", true);
                    productsPanelAnimator.Play("MoneyPanelHidden");
                }
            }

            // Two nested frame waits: the first lets menuMenuManager switch slot items outside
            // shop-in-menu mode, and the second then sets the merged toggle and shop handler on
            // the following frame.
            Utils.WaitFrame(this, () =>
            {
                if (!TMInitManager.isShopInMenuMode)
                {
                    TMLevel.Instance.menuMenuManager.SwitchSlotItemsState(true);
                }
                
                Utils.WaitFrame(this, () =>
                {
                    
                        SetTogglesStates(_currentHUD, !TMInitManager.isShopInMenuMode);
                        if (!TMInitManager.isShopInMenuMode)
                        {
                            TMLevel.Instance.ShopBtnHandler(true);
                        }
                    

                        // The sprites follow the stored _isToggleShop value rather than the toggle
                        // state set just above.
                        if (_isToggleShop)
                        {
                            CurrentHUD.shopToggleImage.sprite = CurrentHUD.shopToggleOnSprite;
                            CurrentHUD.menuToggleImage.sprite = CurrentHUD.menuToggleOffSprite;
                        }
                        else
                        {
                            CurrentHUD.shopToggleImage.sprite = CurrentHUD.shopToggleOffSprite;
                            CurrentHUD.menuToggleImage.sprite = CurrentHUD.menuToggleOnSprite;
                        }
                }); 
            });

            // Tap-to-continue starts hidden; ShowTapToContinue brings it back.
            HideTapToContinue();

        }

        //Triggers
        private void OnTimelineStart(object sender, Hashtable args)
        {
            // A timeline starting always hides tap-to-continue.
            HideTapToContinue();
        }

        //Buttons
        public void OnPauseButton()
        {
            // Marks the pause as opened from the HUD, not the level menu, before firing the FSM
            // event.
            PauseMenu.fromLevelMenu = false;
            TMUIManager.Instance.ChangeFSMState("OnPauseBtn");
        }

        /// <summary>
        /// Plays the full-tray sound and gives the inventory background a fast-blink material for
        /// time seconds; resetting the material to null brings back the default.
        /// </summary>
        public void FullHUDEffect(float time = 1f)
        {
            if (_currentHUD == null)
                return;

            Singleton<SoundManager>.Instance.TryPlaySound("FullTray", 0);

            _currentHUD.inventory.background.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.BLINKINGFAST];
            Utils.DelayedCall(this, time, () =>
                {
                    _currentHUD.inventory.background.material = null;
                }
            , false);
        }

        /// <summary>
        /// Static events hold references to their handlers, so these must be removed or a destroyed
        /// HUD would still be called.
        /// </summary>
        private void OnDestroy()
        {
            TMLevel.OnDayEnd -= HideClock;
            TMLevel.OnTimelineStart -= OnTimelineStart;
            TMLevel.OnTimelineStart -= ShowHudOnGameplay;
            SideObjective.OnSideObjectiveEnd -= PopDiamond;
        }

        /// <summary>
        /// Uses the same thresholds as the resize callback but activates nothing; keep both in sync
        /// when changing them.
        /// </summary>
        public HudElements GetCurrentHudType()
        {
            var rt = transform as RectTransform;
            var resolution = rt.rect.width / rt.rect.height;
            var gameViewAspect = GameView.x / GameView.y;
            if (resolution < 1.59f && resolution > 1.35f)
            {
                resolution = 1.6f;
            }

            if (resolution > gameViewAspect) // verical
            {
                HudElements elements = null;
                if (resolution > 1.61f)
                    elements = vertical;
                else
                    elements = verticalNarrow;
                return elements;
            }
            else    //horizontal
            {
                return horizontal;
            }
        }

        /// <summary>
        /// Does nothing when the layout has no mouse icon, in challenge levels, or while the layout
        /// root is inactive; it records no flag of its own.
        /// </summary>
        public void PopMouse()
        {
            if (!_currentHUD.mouse)
                return;
            if (TMLevel.Instance.isChallenge)
                return;

            if (_currentHUD.root.activeSelf)
            {
                _currentHUD.mouse.GetComponent<Animator>().Play("icon_PopIn_hud");
            }
        }

        /// <summary>
        /// Handler for the side-objective end. A failed objective swaps the current layout's
        /// diamond sprites before the pop animation.
        /// </summary>
        public void PopDiamond()
        {
            if (!_currentHUD.diamond)
                return;
            if (TMLevel.Instance.isChallenge)
                return;

            if (!TMLevel.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted)
            {
                _currentHUD.diamond.GetComponent<Image>().sprite = sideFailedBackground;
                // Takes the first Image found under the diamond's first child as the foreground
                // icon.
                _currentHUD.diamond.transform.GetChild(0).GetComponentInChildren<Image>().sprite = sideFailed;
            }
            // Set even when the root is inactive, so the resize callback can still show the
            // diamond later.
            sideDone = true;
            if (_currentHUD.root.activeSelf)
            {
                _currentHUD.diamond.GetComponent<Animator>().Play("icon_PopIn_hud");
            }
        }

        /// <summary>
        /// Kept so ShowTapToContinue can stop a fade that is still running before starting a new
        /// one.
        /// </summary>
        private Coroutine _tapCoroutine;

        /// <summary>
        /// Fade-in of every Graphic in the group: alpha 0 for one frame, then alpha equal to
        /// elapsed scaled seconds until 1, and finally a snap to exactly 1.
        /// </summary>
        private IEnumerator STCoroutine()
        {
            var graphics = tapToContinueGroup.GetComponentsInChildren<Graphic>();
            foreach (var g in graphics)
            {
                g.color = new Color(g.color.r, g.color.g, g.color.b, 0f);
            }
            yield return null;

            var t = 0f;
            while (t < 1f)
            {
                foreach (var g in graphics)
                {
                    g.color = new Color(g.color.r, g.color.g, g.color.b, t);
                }
                yield return null;
                t += Time.deltaTime;
            }
            foreach (var g in graphics)
            {
                g.color = new Color(g.color.r, g.color.g, g.color.b, 1f);
            }
        }

        /// <summary>
        /// Fade-out over half a second: alpha is 1 - 2t, so at t = 0.25 it is 0.5. It ends at 0 and
        /// then deactivates the group.
        /// </summary>
        private IEnumerator HTCoroutine()
        {
            var graphics = tapToContinueGroup.GetComponentsInChildren<Graphic>();
            foreach (var g in graphics)
            {
                g.color = new Color(g.color.r, g.color.g, g.color.b, 1f);
            }
            yield return null;

            var t = 0f;
            while (t < 0.5f)
            {
                foreach (var g in graphics)
                {
                    g.color = new Color(g.color.r, g.color.g, g.color.b, 1f - t * 2f);
                }
                yield return null;
                t += Time.deltaTime;
            }
            foreach (var g in graphics)
            {
                g.color = new Color(g.color.r, g.color.g, g.color.b, 0);
            }
            tapToContinueGroup.SetActive(false);
        }
        /// <summary>
        /// The group must be active before the coroutine starts, since inactive children would be
        /// missed by GetComponentsInChildren.
        /// </summary>
        public void ShowTapToContinue()
        {
            if (_tapCoroutine != null)
            {
                StopCoroutine(_tapCoroutine);
            }
            tapToContinueGroup.SetActive(true);
            _tapCoroutine = StartCoroutine(STCoroutine());
        }

        /// <summary>
        /// Hides at once with no fade.
        /// </summary>
        public void HideTapToContinue()
        {
            tapToContinueGroup.SetActive(false);
        }

        /// <summary>
        /// Everything for one layout. The HUD holds three of these and forwards calls to whichever
        /// one is current.
        /// </summary>
        [Serializable]
        public class HudElements
        {
            //other
            public GameObject root;
            public Text levelName;
            public Text levelNumber;
            public Text levelText;
            public Transform clockHand;
            public Image clockFill;
            /// <summary>
            /// When assigned, this counter shows the time and the hand and fill are ignored.
            /// </summary>
            [SerializeField]
            BaseCounter _clock;
            public ProgressBar scoreBar;
            public ProgressBar challengeBar;
            public Inventory inventory;
            public Button playButton;
            [Space(10)]

            //toggles
            public ToggleGroup toggles;
            public Toggle menuToggle;
            public Toggle shopToggle;
            public Toggle mergedToggle;
            public Image menuToggleImage;
            public Image shopToggleImage;
            public Sprite menuToggleOffSprite;
            public Sprite menuToggleOnSprite;
            public Sprite shopToggleOffSprite;
            public Sprite shopToggleOnSprite;
            public GameObject shopMode;
            public GameObject gameMode;
            public GameObject mouse;
            public GameObject diamond;
            [Space(10)]

            public List<Image> starsImages;
            public List<Sprite> starsVariants;

            /// <summary>
            /// Defaults to 1 so UpdateTime's ratio is defined before InitLevel sets the real value.
            /// </summary>
            private float maxTime = 1;

            public Animator timerAnimator;
            public Animator trayAnimator;

            public string hideClockAnimation;

            /// <summary>
            /// Makes HudClockShow play only on the first UpdateTime with an animator.
            /// </summary>
            private bool _timerInitialized = false;
            

            /// <summary>
            /// Set by ToggleHUD; once true, ShowHudOnGameplay returns without doing anything.
            /// </summary>
            private bool _hudShown = false;

            /// <summary>
            /// levelNumber is expected in "A_B" form; the part after the underscore must exist and
            /// parse to an integer.
            /// </summary>
            public void InitLevel(string levelNumber,
            float[] scoreRanges, float maxTime,
            float score, float time, int inventorySize, bool isChallenge = false)
            {

                //Update Level related texts
                if (levelNumber != null)
                {
                    // In CE content or scene 7 the shown number is the second part, lowered by 12
                    // when above 12, so "3_15" shows 15 - 12 = 3.
                    if (CEManager.inCEContent || Singleton<TMLevel>.Instance.sceneNo == 7)
                    {
                        int tmp = Utils.ToInt(levelNumber.Split('_')[1]);
                        tmp = (tmp > 12) ? tmp - 12 : tmp;
                        this.levelNumber.text = tmp.ToString();
                    }
                    else
                    {
                        this.levelNumber.text = Utils.GenerateLevelNumber(levelNumber).ToString();
                    }

                    // The label switches to challenge above 12 in CE content or scene 7 and above
                    // 10 otherwise, e.g. "2_11" is a challenge outside CE.
                    if (Utils.ToInt(levelNumber.Split('_')[1]) > (
                        (CEManager.inCEContent || Singleton<TMLevel>.Instance.sceneNo == 7)?12:10))
                    {
                        levelText.text = Singleton<LangManager>.Instance["gui_challenge"];
                    }
                    else
                    {
                        levelText.text = Singleton<LangManager>.Instance["gui_level"];
                    }

                    // Only the first character forms the location key, so "3_4" reads
                    // "locationName_3".
                    levelName.text = Singleton<LangManager>.Instance["locationName_" + levelNumber[0]];

                    // The shop-mode copies are looked up by name even while inactive and mirror
                    // the number and label set above.
                    Text levelNumberText = Utils.FindChildIncludingDeactivated(shopMode.transform, "LevelNumber").GetComponent<Text>();
                    Text levelLabelText = Utils.FindChildIncludingDeactivated(shopMode.transform, "LevelLabel").GetComponent<Text>();
                    levelNumberText.text = this.levelNumber.text;
                    levelLabelText.text = levelText.text;

                    foreach (var strImg in starsImages)
                    {
                        // Every star image gets the variant indexed by the player's difficulty, so
                        // starsVariants needs an entry for each difficulty value.
                        strImg.sprite = starsVariants[(PlayerProfile.Data as TMPlayerData).difficulty];
                    }
                }

                if (!isChallenge)
                {
                    if (scoreBar != null)
                    {
                        scoreBar.SetRanges(scoreRanges);
                        scoreBar.SetValue(score, false);
                    }
                    if (challengeBar != null)
                    {
                        challengeBar.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (challengeBar != null)
                    {
                        // The challenge bar spans from the first range value to 500 above it, e.g.
                        // {1000} gives {1000, 1500}; scoreRanges needs at least one entry.
                        challengeBar.SetRanges(new float[] { scoreRanges[0], scoreRanges[0] + 500});
                        challengeBar.SetValue(score, false);
                    }
                    if (scoreBar != null)
                    {
                        scoreBar.gameObject.SetActive(false);
                    }
                }

                this.maxTime = maxTime;

                // Init clears every slot's item id, then only the first inventorySize slots stay
                // visible, e.g. 3 of 5 slots hides the last two.
                inventory.Init();
                for (int i = 0; i < inventory.Length; i++)
                {
                    inventory[i].SetActive(i < inventorySize);
                }
            }

            /// <summary>
            /// time is elapsed time. With maxTime 120 and time 90, rate is 0.75, the hand turns
            /// -270 degrees, and 30 s left plays the normal state; at time 105 the 15 s left plays
            /// blinking.
            /// </summary>
            public void UpdateTime(float time)
            {
                var rate = time / maxTime;
                var timeLeft = maxTime - time;
                if (timerAnimator != null && _timerInitialized == false)
                {
                    timerAnimator.Play("HudClockShow");
                    _timerInitialized = true;
                }

                if (_clock)
                {
                    _clock.Value = rate;
                }
                else
                {
                    if (clockHand != null)
                    {
                        clockHand.rotation = Quaternion.Euler(0, 0, -360 * rate);
                    }
                    if (clockFill != null)
                    {
                        clockFill.fillAmount = rate;
                    }
                }

                if (timerAnimator != null)
                {
                    // Blinks in the last 20 seconds. Normal is played after the first second and
                    // until 5 seconds past maxTime; beyond that neither state is replayed.
                    if (timeLeft > 0 && timeLeft <= 20)
                    {
                        timerAnimator.Play("HudClockBlinking");
                    }
                    else if (time > 1 && timeLeft > -5)
                    {
                        timerAnimator.Play("HudClockNormal");
                    }
                }
            }

            /// <summary>
            /// Waits 5 seconds, using TMLevel.Instance as the runner, then plays the clip named by
            /// hideClockAnimation, which UpdateState sets.
            /// </summary>
            public void HideClock()
            {
                Utils.DelayedCall(TMLevel.Instance, 5, () =>
                {
                    timerAnimator.Play(hideClockAnimation);
                    Debug.Log("HIDE CLOCK");
                }, false);

            }

            /// <summary>
            /// Canvas groups named "Overlay" get the inverse alpha of all others. Zero time applies
            /// the alpha instantly; otherwise iTween animates it on unscaled time over the groups
            /// collected at call time.
            /// </summary>
            public void ToggleHUD(bool show, float time)
            {
                _hudShown = show;
                CanvasGroup[] cgs = root.GetComponentsInChildren<CanvasGroup>();
                if (time == 0)
                {
                    var newAlpha = show ? 1 : 0;
                    foreach (var cg in cgs)
                    {
                        cg.alpha = cg.name == "Overlay" ? 1 - newAlpha : newAlpha;
                    }
                    return;
                }
                iTween.ValueTo(root, iTween.Hash(
                    "from", show ? 0 : 1,
                    "to", show ? 1 : 0,
                    "time", time,
                    "onupdate", new Action<object>((object newVal) =>
                    {
                        foreach (var cg in cgs){
                            cg.alpha = cg.name == "Overlay" ? 1 - (float)newVal : (float)newVal;}
                    }),
                    "ignoretimescale", true
                    ));
            }

            /// <summary>
            /// Smoothly shows hud when gameplay timeline starts. Use this if hud is hidden on level load.
            /// </summary>
            public void ShowHudOnGameplay(object sender, Hashtable args)
            {
                // Only a Gameplay timeline, compared by enum name, reveals the HUD, and only the
                // first time.
                if(_hudShown){
                    return;
                }
                if (
                    args["timelineType"].ToString()
                    == TMLevel.TimelineType.Gameplay
                    .ToString())
                {
                    ToggleHUD(true, 0);
                }
            }
        }

    }

    /// <summary>
    /// Slots are filled front to back; an empty or null itemId marks a free slot.
    /// </summary>
    [Serializable]
    public class Inventory
    {
        public InventorySlot[] slots;
        public Image background;

        public void Init()
        {
            foreach (var slot in slots)
            {
                slot.Init();
            }
        }

        public void Refresh()
        {
            foreach (var slot in slots)
            {
                slot.UpdateSlot();
            }
        }

        /// <summary>
        /// Slots past the end of ids are cleared, and ids beyond the slot count are ignored.
        /// </summary>
        public void Refresh(List<string> ids, List<bool> forceGrays)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                if (i < ids.Count)
                {
                    slots[i].itemId = ids[i];
                    slots[i].UpdateSlot(forceGrays[i]);
                }
                else
                {
                    slots[i].itemId = "";
                    slots[i].UpdateSlot();
                }
            }
        }

        /// <summary>
        /// i must be a valid slot index.
        /// </summary>
        public void Remove(int i)
        {
            slots[i].itemId = "";
            slots[i].UpdateSlot();
        }

        /// <summary>
        /// Clears only the first slot holding id; duplicates stay.
        /// </summary>
        public void Remove(string id)
        {
            foreach (var slot in slots)
            {
                if (slot.itemId == id)
                {
                    slot.itemId = "";
                    slot.UpdateSlot();
                    return;
                }
            }
        }

        /// <summary>
        /// Does nothing when no slot is empty.
        /// </summary>
        public void Add(string id)
        {
            foreach (var slot in slots)
            {
                if (slot.IsEmpty())
                {
                    slot.itemId = id;
                    slot.UpdateSlot();
                    return;
                }
            }
        }

        /// <summary>
        /// Like Add but the slot is drawn grayed at half alpha; imageId is not read.
        /// </summary>
        public void AddGhost(string id, string imageId)
        {
            foreach (var slot in slots)
            {
                if (slot.IsEmpty())
                {
                    slot.itemId = id;
                    slot.UpdateSlot(true);
                    return;
                }
            }
        }

        /// <summary>
        /// The indexer and Length expose slots directly, with no bounds handling beyond the array's
        /// own.
        /// </summary>
        public int Length { get { return slots.Length; } }
        public InventorySlot this[int i]
        {
            get { return slots[i]; }
            set { slots[i] = value; }
        }

    }
}
