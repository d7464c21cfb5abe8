// Main menu, level map, level info, pause, carousels, Collector's Edition, chapter purchase, developer tools.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainMenuTests : WorldTest, IDisposable
{
    private TMUIManager _ui;

    // The static state the game keeps for the app's life
    public new void Dispose()
    {
        // Static game state outlives a test, so it is reset here to the values Start expects.
        // Without this, one test's purchases, flags and scene names leak into the next.
        foreach (var list in new[] { IAPManager.PurchasedChapters, IAPManager.ChaptersToAnimate, IAPManager.ValidatedChapters }) list.Clear();
        // The store fields go back to null, as they are at app start, so the next test's store
        // starts again rather than reusing this one.
        foreach (string f in new[] { "storeController", "storeExtensions" }) typeof(IAPManager).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Cleared because a test can end while a menu is still changing state. If it stayed set,
        // it could hold the next test's menus.
        typeof(BaseMenu).GetField("_changingState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ((HashSet<BaseMenu>)typeof(BaseMenu).GetField("AnimatingMenus", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        // The chained assignment sets all five flags to false.
        CEManager.inCEContent = TMStatics.debug = LevelButton.isLevelButtonBlocked = PauseMenu.fromLevelMenu = TMInitManager.showShopHUD = false;
        // The debug boot test sets scene and debug, the tavern test changes GUI_SCENE_NAME to
        // "GUI_Tavern", and the selector test sets codeRev to 2.
        TMStatics.scene = string.Empty;
        TMInitManager.GUI_SCENE_NAME = "GUI";
        TMInitManager.codeRev = 0;
        base.Dispose();
    }

    /// <summary>
    /// The failure message lists every logged error, one per line.
    /// </summary>
    private static void NoErrors() { Assert.True(!Loop.Errors.Any(), string.Join("\n", Loop.Errors)); }

    /// <summary>
    /// Fails with the log as its message if done is still false after the given seconds (10 by
    /// default).
    /// </summary>
    private static void Until(Func<bool> done, float seconds = 10) { Assert.True(Loop.RunUntil(done, seconds), Log()); }

    private static void Shown(string menu) { Until(() => GameObject.Find(menu) != null); }

    private static void Click(string name) { Loop.Click(GameObject.Find(name)); }

    /// <summary>
    /// Layer 0 is the base layer. Tests pass 1 or 2 to check the star layers.
    /// </summary>
    private static bool Plays(Animator animator, string state, int layer = 0) { return animator.GetCurrentAnimatorStateInfo(layer).IsName(state); }

    private string State { get { return _ui.fsm.ActiveStateName; } }

    private T Menu<T>() where T : BaseMenu { return _ui.GetMenu<T>(); }

    // The game booted, profile "Ann" selected (unless no profile is given) and the UI manager whose FSM starts in the menu to show
    private void Start(string fsm, Action<TMPlayerData> profile = null, bool level = false)
    {
        Boot();
        MainMenuScene.Add();
        if (level) LevelScene.Add();
        TMInitManager.currentLevel = "1_1";
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        if (profile != null)
        {
            NewProfile("Ann");
            profile((TMPlayerData)PlayerProfile.Data);
        }
        if (fsm != null) _ui = MainMenuScene.UI(fsm);
        Loop.Run(1.5f);
    }

    /// <summary>
    /// Makes Start create "Ann" without changing her data.
    /// </summary>
    private static void Any(TMPlayerData p) { }

    // ---- main menu and promo screen

    [Fact]
    public void MainMenuWelcomesTheProfileItsButtonsSendTheirEventsAndExitAsksThenQuits()
    {
        // The FSM text is a list of "from event to" entries separated by ';'. "start" names the
        // first state and "*" matches any state. The wildcards let the five button clicks chain
        // from whatever state the previous click left, so they end in MainMenu_5.
        Start("start MainMenu;* OnProfileBtn MainMenu_1;* OnSettingsBtn MainMenu_2;* OnHowToPlayBtn MainMenu_3;* OnWhoIsWhoBtn MainMenu_4;* OnCreditsBtn MainMenu_5;"
            + "MainMenu_5 OnExitBtn ConfirmationMenu;ConfirmationMenu OnBackToMainMenu MainMenu;MainMenu OnExitBtn MainMenu_6", Any);
        MainMenu menu = Menu<MainMenu>();
        Assert.Equal("Welcome Ann", menu.welcomeText.text);
        string[] buttons = { "ProfileBtn", "SettingsBtn", "HowToPlayBtn", "WhoIsWhoBtn", "CreditsBtn" };
        // Each button is clicked in turn, and the state is read right after its click.
        Assert.Equal(Enumerable.Range(1, 5).Select(i => "MainMenu_" + i), buttons.Select(b => { Click(b); return State; }));
        Click("PlayBtn");
        Assert.True(Plays(menu.levelMenu.menuAnimator, "MM_LM"));

        Click("ExitBtn");
        Shown("ConfirmationMenu");
        ConfirmationMenu confirm = Menu<ConfirmationMenu>();
        Assert.Equal("Exit: Leave the game?", confirm.title.text + ": " + confirm.question.text);
        Loop.Click(confirm.yesBtn.gameObject);
        // Yes must end in MainMenu_6, which the MainMenu OnExitBtn entry provides.
        Assert.True(State == "MainMenu_6" && Loop.QuitRequested);
        NoErrors();
    }

    [Fact]
    public void WithoutAProfileTheMainMenuAsksForOneAndThePromoScreenQuitsOnAKey()
    {
        // (the new-profile menu has its own test: here the promo screen follows)
        Start("start Splash;Splash OnComplete MainMenu;MainMenu OnNoProfile PromoScreen");
        PlayerProfileNew form = Menu<MainMenu>().playerMenu.enterNameMenu;
        Assert.Equal("No profile", Menu<MainMenu>().welcomeText.text);
        Assert.True(State == "PromoScreen" && form.textField.text == "Player Name" && !form.cancelButton.interactable && !Loop.QuitRequested);
        Loop.PressKey(KeyCode.Space);
        // The key press is only handled on the next frame, so one frame must pass before the quit
        // is checked.
        Loop.Step();
        Assert.True(Loop.QuitRequested);
        NoErrors();
    }

    // ---- level map

    [Fact]
    public void LevelMapShowsLevelsByProfileAndSceneSheetAndAChosenLevelOpensItsInfo()
    {
        // Giving 1_1 stars makes 1_2 playable. star2dif 2 marks the second star as "hard".
        Start("start LevelMenu;LevelMenu OnLevelBtn LevelInfo", p => { p[1][1].stars = 2; p[1][1].star2dif = 2; });
        List<LevelButton> levels = Menu<LevelMenu>().levelButtons; // 1_1 1_2 1_3 1_11 2_1 3_1
        // 1_3 and 1_11 stay disabled. The chapter 2 and 3 buttons are enabled but show the lock,
        // so clicking them offers the store.
        Assert.Equal(new[] { true, true, false, false, true, true }, levels.Select(b => b.button.interactable));
        Assert.Equal(new[] { false, false, false, false, true, true }, levels.Select(b => b.Locked_anim.activeSelf));
        Assert.Equal(new[] { "easy", "hard" }, levels[0].starsImages.Take(2).Select(i => i.sprite.name));
        Assert.True(Plays(levels[0].animator, "S2Active", 2) && Plays(levels[1].animator, "S1Inactive", 1));

        // A disabled button changes neither the state nor the current level.
        Loop.Click(levels[2].gameObject);
        Assert.True(State == "LevelMenu" && TMInitManager.currentLevel == "1_1");
        Loop.Click(levels[1].gameObject);
        Assert.True(State == "LevelInfo" && TMInitManager.currentLevel == "1_2" && TMInitManager.choosenTimeline == TMLevel.TimelineType.Intro);
        NoErrors();
    }

    [Fact]
    public void TavernMapPlaysItsFirstLevelAndOpensTheShopForTheOthers()
    {
        Start("start TavernMenu;TavernMenu OnLevelBtn TavernMenu_Play;TavernMenu_Play OnComplete TavernMenu_Shop", Any);
        Assert.Equal("GUI_Tavern", TMInitManager.GUI_SCENE_NAME);
        // Tavern levels map to "7_n". Only level 1 is played directly; any other turns on shop
        // mode.
        Menu<TavernLevelMenu>().OnLevelButton(1);
        Assert.True(State == "TavernMenu_Play" && TMInitManager.currentLevel == "7_1" && !TMInitManager.isShopModeActivated);
        Menu<TavernLevelMenu>().OnLevelButton(3);
        Assert.True(State == "TavernMenu_Shop" && TMInitManager.currentLevel == "7_3" && TMInitManager.isShopModeActivated);
        NoErrors();
    }

    // ---- level info

    [Fact]
    public void LevelInfoShowsScoreStarsAndObjectiveOfTheLevelAndPlayStartsIt()
    {
        Start("start LevelMenu;LevelMenu OnLevelBtn LevelInfo;LevelInfo OnPlayBtn Overlay", p =>
        {
            p.difficulty = 0;
            p[1][1].stars = 1;
            PlayerProfileNS.Level l = p[1][2];
            l.stars = 2; l.score = 120; l.star2dif = 2; l.mouse = true; l.scenesPlayed = 1;
        });
        Click("1_2");
        Loop.Run(0.5f);
        LevelInfo info = Menu<LevelInfo>();
        Assert.Equal("Level 2", info.header.text);
        // With a score of 120, the 50 and 100 points are complete and the 150 point is not.
        Assert.Equal("50 100 150", string.Join(" ", info.scoreBar.Points.Take(3).Select(p => p.valueText.text)));
        Assert.Equal(new[] { true, true, false }, info.scoreBar.Points.Take(3).Select(p => p.CompleteState));
        Assert.Equal(new[] { "easy", "hard", "easy" }, info.starsImages.Take(3).Select(i => i.sprite.name));
        Assert.True(info.mouseIcon.activeSelf && !info.diamondIcon.activeSelf);
        // One scene played lights only the first camera icon. The parents show which icons exist.
        Assert.Equal(new[] { true, true, false }, info.cameraIcons.Select(c => c.transform.parent.gameObject.activeSelf));
        Assert.Equal(new[] { true, false, false }, info.cameraIcons.Select(c => c.activeSelf));
        Assert.Equal("Side objective: Serve two teas", info.sideObjectiveTitle.text + ": " + info.sideObjectiveDescription.text);

        Loop.Click(info._playBtn.gameObject);
        Until(() => State == "Overlay", 3);
        Assert.False(TMInitManager.isShopModeActivated);
        NoErrors();
    }

    [Fact]
    public void AChallengeShowsItsOwnBarAndPlaysThroughTheShop()
    {
        Start("start LevelMenu;LevelMenu OnLevelBtn LevelInfo;LevelInfo OnShopBtn Overlay", p => p.difficulty = 0);
        // The 1_11 button is disabled on the map, so the level is set and the event is sent
        // directly.
        TMInitManager.currentLevel = "1_11";
        _ui.ChangeFSMState("OnLevelBtn");
        Loop.Run(0.5f);
        LevelInfo info = Menu<LevelInfo>();
        Assert.Equal("Challenge 1: Challenge", info.header.text + ": " + info.sideObjectiveTitle.text);
        Assert.True(info.challengeBar.gameObject.activeSelf && !info.scoreBar.gameObject.activeSelf);
        Assert.Equal(new[] { 50f, 200f }, info.challengeBar.Ranges);
        Loop.Click(info._playBtn.gameObject);
        Until(() => State == "Overlay", 3);
        // Unlike a normal level, a challenge's play goes through shop mode.
        Assert.True(TMInitManager.isShopModeActivated);
        NoErrors();
    }

    // ---- pause and in-level states

    private static TMLevel Level(TMLevel.TimelineType timeline = TMLevel.TimelineType.Gameplay)
    {
        TMLevel level = null;
        // The assignment inside the lambda keeps the last level found. Loading can take up to 60
        // seconds.
        Until(() => (level = UnityEngine.Object.FindObjectOfType<TMLevel>()) != null && level.currentTimelineType == timeline, 60);
        return level;
    }

    [Fact]
    public void EscapePausesTheLevelAndReplayAfterConfirmationRestartsIt()
    {
        Start("start StateInGame;StateInGame OnPauseBtn PauseMenu;PauseMenu OnReplayBtn ConfirmationMenu;ConfirmationMenu OnBackToPauseMenu PauseMenu;"
            + "PauseMenu OnTryAgainNoShop Overlay;Overlay OnComplete StateInGame", Any, true);
        TMLevel level = Level();
        Loop.PressKey(KeyCode.Escape);
        Shown("PauseMenu");
        PauseMenu pause = Menu<PauseMenu>();
        Assert.Equal("Pause", ((Text)pause.Get("_labelToSwap")).text);
        float time = level.LevelTime;
        Loop.Run(1f);
        // While paused, the level clock must not advance over a whole second.
        Assert.True(level.isPaused && Time.timeScale == 0 && level.LevelTime == time);

        Loop.Click(pause.replayBtn.gameObject);
        Assert.Equal("Try again", Menu<ConfirmationMenu>().title.text);
        Loop.Click(Menu<ConfirmationMenu>().yesBtn.gameObject);
        Assert.True(State == "Overlay" && Time.timeScale == 1);
        TMLevel again = Level(TMLevel.TimelineType.Intro);
        // A destroyed Unity object compares equal to null, so this checks that the old level was
        // removed.
        Assert.True(level == null && again.LevelName == "1_1");
        Until(() => GameObject.Find("Overlay") == null);
        Assert.Equal("StateInGame", State);
        NoErrors();
    }

    [Fact]
    public void HudPauseButtonThenBackToMapAsksAndOnYesRemovesTheLevel()
    {
        Start("start StateInGame;StateInGame OnPauseBtn PauseMenu;* OnBackToMapButton ConfirmationMenu;ConfirmationMenu OnBackToPauseMenu PauseMenu;"
            + "PauseMenu OnComplete Overlay;Overlay OnComplete LevelMenu", Any, true);
        TMLevel level = Level();
        Engine.TM.UI.HUD.Instance.OnPauseButton();
        Shown("PauseMenu");
        Loop.Click(Menu<PauseMenu>().levelMenuBtn.gameObject);
        Assert.Equal("Back to map", Menu<ConfirmationMenu>().title.text);
        // No must return to the pause menu without unpausing the level.
        Loop.Click(Menu<ConfirmationMenu>().noBtn.gameObject);
        Assert.True(State == "PauseMenu" && level.isPaused);

        Loop.Click(Menu<PauseMenu>().levelMenuBtn.gameObject);
        Loop.Click(Menu<ConfirmationMenu>().yesBtn.gameObject);
        Until(() => State == "LevelMenu" && GameObject.Find("Overlay") == null);
        Assert.True(level == null && GameObject.Find(LevelScene.Name) == null && Time.timeScale == 1 && !Singleton<DevUtils>.Instance.LevelLoaded);
        Assert.Equal("MM", _ui.currentLMState);
        NoErrors();
    }

    [Fact]
    public void LevelEditLoadsTheShopAndItsPlayButtonEndsTheEdition()
    {
        // Shop mode has to be on before the level loads for level edit to bring up the shop.
        TMInitManager.ActivateShopMode();
        Start("start StateInLevelEdit;StateInLevelEdit OnComplete StateInGame", Any, true);
        Level(TMLevel.TimelineType.PRESENT);
        Assert.True(TMInitManager.showShopHUD);
        Menu<StateInLevelEdit>().OnComplete();
        Assert.True(State == "StateInGame" && !TMInitManager.isShopInMenuMode);
        Assert.Contains("<content>coffee</content>", PlayerPrefs.GetString("PlayerProfile_Ann"));
        NoErrors();
    }

    // ---- carousels and scrolling screens

    [Fact]
    public void HowToPlayPagesWrapAndFollowSwipesWithTheirDotsAndBackLeaves()
    {
        Start("start HowToPlay;HowToPlay OnComplete MainMenu", Any);
        HowToPlay menu = Menu<HowToPlay>();
        Func<string> page = () => ((Text)menu.Get("_currentContent").Get("_text")).text;
        Func<string> dots = () => string.Join(" ", ((Image[])GameObject.Find("Dots").GetComponent<DotController>().Get("_dots")).Select(d => d.sprite.name));
        Assert.Equal("Click a station", page());
        // From the first page, -1 wraps to the last page, which is the third dot.
        menu.Change(-1);
        Loop.Run(1f);
        Assert.Equal("Take the money: dot dot selected", page() + ": " + dots());
        // A leftward drag of 30 moves forward and wraps back to the first page.
        Loop.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(-30, 0) });
        Loop.Run(1f);
        Assert.Equal("Click a station", page());
        // GoTo is zero-based, so 1 selects the second page and the second dot.
        menu.GoTo(1);
        Loop.Run(1f);
        Assert.Equal("Serve the customer: dot selected dot", page() + ": " + dots());
        menu.OnBackButton();
        Assert.Equal("MainMenu", State);
        NoErrors();
    }

    [Fact]
    public void OurStoriesOpenFromTheMapsMenuWithEachGamesPage()
    {
        Start("start LevelMenu;LevelMenu OnPauseBtn PauseMenu;PauseMenu OnOurStoriesBtn OurStories", Any);
        Menu<LevelMenu>().OnPauseButton();
        Shown("PauseMenu");
        PauseMenu pause = Menu<PauseMenu>();
        // Opened from the map, the pause menu reads "Menu" and swaps the replay button for Our
        // Stories.
        Assert.Equal("Menu", ((Text)pause.Get("_labelToSwap")).text);
        Assert.True(pause.ourStoriesBtn.gameObject.activeSelf && !pause.replayBtn.gameObject.activeSelf);
        pause.OurStoriesButtonHandler();
        Shown("OurStories");
        Loop.Run(1f);
        OurStories stories = Menu<OurStories>();
        Func<string> header = () => ((Text)stories.Get("_currentContent").Get("_header")).text;
        Assert.Equal("Meggie", header());
        stories.Change(1);
        Loop.Run(1f);
        Assert.Equal("Dora", header());
        NoErrors();
    }

    [Fact]
    public void CreditsAreTranslatedScrollToTheEndGrantTheirAchievementAndLeave()
    {
        Start("start Credits;Credits OnComplete MainMenu", Any);
        Assert.Equal("Our team\nJane Doe", ((Text)Menu<CreditsMenu>().Get("_creditsText")).text);
        // The credits must reach their end and leave on their own within 5 seconds.
        Until(() => State == "MainMenu", 5);
        Assert.True(PlayerProfile.Data.HasAchievement("achi_watch_credits"));
        NoErrors();
    }

    [Fact]
    public void WhoIsWhoCentresTheChosenFaceAndReopensAtIt()
    {
        Start("start MainMenu;MainMenu OnWhoIsWhoBtn WhoIsWho;WhoIsWho OnComplete MainMenu", Any);
        Click("WhoIsWhoBtn");
        Loop.Run(2f);
        WhoIsWhoMenu menu = Menu<WhoIsWhoMenu>();
        Func<string, Transform> face = n => menu.goPhotos.transform.Find(n);
        Assert.InRange(face("2").position.x, -90, -40); // 40 left of the view's middle
        Loop.Click(face("4").gameObject);
        Loop.Run(2f);
        Assert.InRange(face("4").position.x, -90, -40);
        Assert.True(GameObject.Find("Card4") != null && GameObject.Find("Card2") == null);

        menu.OnExitButton();
        Loop.Run(0.5f);
        Assert.Equal("MainMenu", State);
        Click("WhoIsWhoBtn");
        // Worked example: if face 4 sat at local x 300, the strip would be at -100 × (5 − 3) / 2 =
        // -100.
        Assert.Equal(-100 * (5 - face("4").localPosition.x / 100) / 2, menu.goPhotos.transform.localPosition.x);
        NoErrors();
    }

    // ---- Collector's Edition

    [Fact]
    public void CollectorsEditionShowsBadgesItsLockedLevelOffersTheStoreAndSpecialEditionLeadsToTheMap()
    {
        Start("start CEMenu;CEMenu OnIAP IAPMenu;IAPMenu OnCompleteCE CEMenu;CEMenu OnComplete LevelMenu", p =>
        {
            p.premium = 10;
            p.UpdateAchievement("achi_watch_credits", 1, true);
        });
        MeggieCEMenu ce = Menu<MeggieCEMenu>();
        Assert.True(((GameObject)ce.Get("_achievementNotification")).activeSelf && ((GameObject)ce.Get("_trophyNotification")).activeSelf);
        Assert.Equal("1", ((Text)ce.Get("_achievementCount")).text);
        LevelButton level = GameObject.Find("7_1").GetComponent<LevelButton>();
        // 7_1 can be clicked while still locked, which routes it to the store.
        Assert.True(level.button.interactable && level.Locked_anim.activeSelf);

        Loop.Click(level.gameObject);
        Shown("IAPMenu");
        IAPMenu iap = Menu<IAPMenu>();
        // The store opened from here hides the chapter list and shows only the full price.
        Assert.True(!iap.ChaptersContainter.activeSelf && iap.fullPriceText.text == "All chapters $0.99");
        Loop.Run(0.5f);
        iap.OnExitButton();
        Until(() => State == "CEMenu");

        Loop.Run(1.5f);
        Loop.Click(ce.seButton.gameObject);
        Assert.True(State == "LevelMenu" && Plays(Menu<LevelMenu>().menuAnimator, "LM_Enter") && !Plays(ce.GetComponent<Animator>(), "LM_Enter"));
        Until(() => GameObject.Find("CEMenu") == null && !CEManager.inCEContent, 2);
        NoErrors();
    }

    [Fact]
    public void GalleryPreviewsWrapAndAWallpaperIsCopiedToTheDesktop()
    {
        Start("start CEMenu;CEMenu OnConceptBtn ConceptMenu;ConceptMenu OnComplete CEMenu;CEMenu OnWallpaperBtn WallpaperMenu", Any);
        Loop.Click(Menu<MeggieCEMenu>().conceptButton.gameObject);
        Loop.Run(2.5f);
        ConceptMenu concept = Menu<ConceptMenu>();
        // Only two sketches exist, so the third button is inactive and yields null.
        Assert.Equal(new[] { "sketch1", "sketch2", null }, ((List<Button>)concept.Get("_buttons")).Select(b => b.gameObject.activeSelf ? b.image.sprite.name : null));
        Image preview = (Image)concept.Get("_previewImage");
        concept.OnButton(1);
        Assert.Equal("sketch2", preview.sprite.name);
        Loop.Run(1f);
        // From the second sketch, +1 wraps to the first.
        concept.ChangePreview(1);
        Loop.Run(1.5f);
        Assert.Equal("sketch1", preview.sprite.name);
        concept.OnBackButton();
        Loop.Run(1f);
        // Back is needed twice before the state returns to CEMenu.
        concept.OnBackButton();
        Until(() => State == "CEMenu", 3);

        // HOME is pointed at a temp directory so the wallpaper lands in its Desktop folder, named
        // "wall_<resolution>.jpg".
        string home = Environment.GetEnvironmentVariable("HOME"), desktop = Path.Combine(Path.GetTempPath(), "mainmenus-home", "Desktop");
        Directory.CreateDirectory(desktop);
        try
        {
            Environment.SetEnvironmentVariable("HOME", Path.GetDirectoryName(desktop));
            Menu<MeggieCEMenu>().OnWallpaperBtn();
            Menu<WallpaperMenu>().OnWallpaperButton(GameObject.Find("wall").GetComponent<Image>());
            Menu<WallpaperMenu>().OnSaveBtn("1920x1080");
            Assert.True(File.Exists(Path.Combine(desktop, "wall_1920x1080.jpg")));
        }
        finally
        {
            // Restored and deleted in finally so a failed assertion still leaves HOME and the disk
            // as they were.
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.Delete(Path.GetDirectoryName(desktop), true);
        }
        NoErrors();
    }

    // ---- chapter purchase

    [Fact]
    public void ALockedChapterOffersTheStoreWhosePurchaseIsAnsweredUnpaidAndTheChapterStaysLocked()
    {
        Start("start LevelMenu;LevelMenu OnIAP IAPMenu", p => p[1][1].stars = 1);
        Click("2_1");
        Shown("IAPMenu");
        IAPMenu iap = Menu<IAPMenu>();
        Assert.Equal("Chapter $0.99|All chapters $0.99", iap.chapterPriceText.text + "|" + iap.fullPriceText.text);
        Assert.Equal(new[] { true, false }, iap.ProductsToBuy.Select(p => p.ChapterContent.activeSelf));
        // The purchase is attempted exactly once. The store is unavailable, so it fails, and the
        // chapter's pref stays "false".
        iap.Buy("mm.chapter_2");
        Assert.Equal(new[] { "mm.chapter_2" }, StandInStore.PurchaseAttempts);
        Assert.Equal("Payment failed: Purchasing is unavailable", iap.NotificationTitle.text + ": " + iap.NotificationDesc.text);
        Assert.Empty(IAPManager.PurchasedChapters);
        Assert.True(GameObject.Find("2_1").GetComponent<LevelButton>().Locked_anim.activeSelf && PlayerPrefs.GetString("unlockedChapter_2") == "false");
        NoErrors();
    }

    [Fact]
    public void APurchaseCompletedByTheTestIsRefusedByTheReceiptValidatorAndTheChapterStaysLocked()
    {
        Start("start LevelMenu;LevelMenu OnIAP IAPMenu", p => p[1][1].stars = 1);
        Func<string, bool> locked = n => GameObject.Find(n).GetComponent<LevelButton>().Locked_anim.activeSelf;
        Assert.True(locked("2_1") && locked("3_1"));
        Click("3_1");
        Shown("IAPMenu");
        IAPMenu iap = Menu<IAPMenu>();

        // The store reports success, but the receipt check refuses it, so neither chapter unlocks.
        StandInStore.CompletePurchaseForTest("mm.chapter_3");
        Assert.Equal("Purchase error: The receipt is not valid", iap.NotificationTitle.text + ": " + iap.NotificationDesc.text);
        Assert.Empty(IAPManager.PurchasedChapters);
        Assert.True(locked("2_1") && locked("3_1"));
        NoErrors();
    }

    // ---- developer tools

    [Fact]
    public void CheatKeysInALevelChangeScoreMoneyDiamondsAndLevelsAndSave()
    {
        // DevUtils has to exist when Init loads, before Start boots the game.
        OnSceneLoaded("Init", () => new GameObject("DevUtils").AddComponent<DevUtils>());
        Start("start StateInGame;StateInGame OnComplete LevelComplete", Any, true);
        TMLevel level = Level();
        int score = level.Score;
        // Keys in one group are pressed in the same frame, and one frame runs after each group.
        foreach (KeyCode[] keys in new[] { new[] { KeyCode.LeftShift, KeyCode.RightShift }, new[] { KeyCode.F7 }, new[] { KeyCode.F8 }, new[] { KeyCode.F9 }, new[] { KeyCode.F11 } })
        {
            foreach (KeyCode key in keys) Loop.PressKey(key);
            Loop.Step();
        }
        Assert.Equal(score + 500, level.Score);
        string saved = PlayerPrefs.GetString("PlayerProfile_Ann");
        Assert.Contains("money=\"500\" premium=\"10\"", saved);
        // 70 level entries end up with one star each in the saved profile.
        Assert.Equal(70, Regex.Matches(saved, "<stars>1</stars>").Count);

        Loop.PressKey(KeyCode.E);
        Loop.Step();
        Assert.True(State == "LevelComplete" && level.StarsAcquired == 3);
        NoErrors();
    }

    [Fact]
    public void TypedCommandsRunTheirCheatsAndTabJumpsToTheNextField()
    {
        // Boots with a profile but without a UI manager. The console scene below is built by hand.
        Start(null, Any);
        CommandLine console = null;
        InputField next = null;
        LoadScene("Console", () =>
        {
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            console = MainMenuScene.Go("Console", null).AddComponent<CommandLine>();
            console.inputField = MainMenuScene.Go("Command", console.transform).AddComponent<InputField>();
            console.inputField.onValueChanged.AddListener(text => console.OnTextUpdate());
            next = MainMenuScene.Go("Next", console.transform).AddComponent<InputField>();
            console.inputField.gameObject.AddComponent<InputFieldJump>().Set("_targetField", next);
        });
        // Surrounding spaces and letter case do not stop a command. The field is cleared after
        // every command, unknown ones included.
        foreach (string command in new[] { " Add Money ", "ACHI log", "no such command" })
        {
            console.inputField.text = command;
            console.ConfirmCommand();
            Assert.Equal("", console.inputField.text);
        }
        Assert.Equal(500, PlayerProfile.Data.money);
        Assert.Contains("Log: 1: achi_watch_credits [0/1] False\n2: ", Log());

        Loop.Click(console.inputField.gameObject);
        Loop.PressKey(KeyCode.Tab);
        Loop.Run(0.1f);
        Assert.Same(next.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        NoErrors();
    }

    [Fact]
    public void ALoneLevelSceneBootsInDebugAndTheSelectorSetsLevelAndTimeline()
    {
        OnSceneLoaded("InitSelector", () => { InitScene(); _ui = MainMenuScene.UI("start Selector;Selector OnPlayBtn Selector_Debug;Selector_Debug OnComplete Selector_Played"); });
        MainMenuScene.Add();
        GameObject location = null;
        LoadScene(LevelScene.Name, () => new GameObject("Init").AddComponent<MeggieInitManager>().transform.SetParent((location = new GameObject(LevelScene.Name)).AddComponent<Location>().transform));
        // Loading the level scene alone switches to debug at once and hides the location.
        Assert.True(TMStatics.debug && TMStatics.scene == LevelScene.Name && !location.activeSelf);
        Loop.Run(1f);
        // Within a second the location is removed and the selector is up.
        Assert.True(location == null && State == "Selector_Debug");

        // Entry "0" picks 1_1 with the gameplay timeline and sets codeRev to 2.
        Click("0");
        Assert.True(State == "Selector_Played" && TMInitManager.currentLevel == "1_1" && TMInitManager.currentScene == LevelScene.Name && TMInitManager.codeRev == 2);
        Assert.Equal(TMLevel.TimelineType.Gameplay, TMInitManager.choosenTimeline);
        // The selector is gone one frame after the choice.
        Loop.Step();
        Assert.Null(GameObject.Find("Selector"));
        NoErrors();
    }

    [Fact]
    public void AnimationTestersPlayTheirStatesOnHotKeys()
    {
        Animator frame = null;
        LoadScene("AnimationTest", () =>
        {
            frame = new GameObject("Frame").AddComponent<Animator>();
            frame.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "MenuShow", length = 0.5f } } };
            frame.gameObject.AddComponent<MechAnimTester>();
            var tester = frame.gameObject.AddComponent<AnimationTester>();
            tester.S2 = frame;
            tester.star123 = "StarPop";
        });
        Loop.PressKey(KeyCode.S);
        Loop.Run(1f);
        // S starts the show states on both layers; H below starts the hide states.
        Assert.True(Plays(frame, "MenuShow") && Plays(frame, "InfoShow", 1));
        Loop.PressKey(KeyCode.H);
        Loop.Run(1f);
        Assert.True(Plays(frame, "MenuHide") && Plays(frame, "InfoHide", 1));
        // Alpha2 plays whichever state star123 names on S2.
        Loop.PressKey(KeyCode.Alpha2);
        Loop.Step();
        Assert.True(Plays(frame, "StarPop"));
        NoErrors();
    }
}
