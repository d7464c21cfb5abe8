// Jobs J13-J20: main menu, level map, level info, pause, carousels, Collector's Edition, chapter purchase, developer tools.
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
    // Static state the game keeps for the app's life
    public new void Dispose()
    {
        foreach (var list in new[] { IAPManager.PurchasedChapters, IAPManager.ChaptersToAnimate, IAPManager.ValidatedChapters }) list.Clear();
        foreach (string f in new[] { "storeController", "storeExtensions" }) typeof(IAPManager).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(BaseMenu).GetField("_changingState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ((HashSet<BaseMenu>)typeof(BaseMenu).GetField("AnimatingMenus", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        CEManager.inCEContent = TMStatics.debug = LevelButton.isLevelButtonBlocked = PauseMenu.fromLevelMenu = false;
        TMInitManager.GUI_SCENE_NAME = "GUI";
        TMStatics.scene = string.Empty;
        TMInitManager.codeRev = 0;
        TMInitManager.ActivatePlayMode();
        if (PlayerProfile.Data != null) PlayerProfile.Instance.DeleteProfile(PlayerProfile.Data.ProfileName);
        base.Dispose();
    }

    private static string Log() { return string.Join("\n", Loop.Log); }

    private static void NoErrors() { Assert.True(!Loop.Errors.Any(), string.Join("\n", Loop.Errors)); }

    // The game booted with profile "Ann" selected and the UI manager whose FSM starts in the menu to show
    private static TMUIManager Start(string fsm, Action<TMPlayerData> profile = null, bool level = false)
    {
        Boot();
        MainMenuScene.Add();
        if (level) LevelScene.Add();
        TMInitManager.currentLevel = "1_1";
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        if (profile != null)
        {
            PlayerProfile.Instance.CreateProfile("Ann");
            PlayerProfile.Instance.SelectProfile("Ann");
            AchievementManager.Instance.UpdateProfileAchievementData(PlayerProfile.Data);
            PlayerProfile.Data.introWatched = true;
            profile((TMPlayerData)PlayerProfile.Data);
        }
        TMUIManager ui = fsm == null ? null : MainMenuScene.UI(fsm);
        Loop.Run(1.5f);
        return ui;
    }

    private static void Any(TMPlayerData p) { }

    private static string State(TMUIManager ui) { return ui.fsm.ActiveStateName; }

    // ---- J13 main menu and promo screen

    [Fact]
    public void MainMenuWelcomesTheProfileItsButtonsSendTheirEventsAndExitAsksThenQuits()
    {
        TMUIManager ui = Start("start MainMenu;* OnProfileBtn MainMenu_1;* OnSettingsBtn MainMenu_2;* OnHowToPlayBtn MainMenu_3;* OnWhoIsWhoBtn MainMenu_4;"
            + "* OnCreditsBtn MainMenu_5;MainMenu_5 OnExitBtn ConfirmationMenu;ConfirmationMenu OnBackToMainMenu MainMenu;MainMenu OnExitBtn MainMenu_6", Any);
        MainMenu menu = ui.GetMenu<MainMenu>();
        Assert.Equal("Welcome, Ann!", menu.welcomeText.text);

        string[] buttons = { "ProfileBtn", "SettingsBtn", "HowToPlayBtn", "WhoIsWhoBtn", "CreditsBtn" };
        for (int i = 0; i < buttons.Length; i++)
        {
            Loop.Click(GameObject.Find(buttons[i]));
            Assert.Equal("MainMenu_" + (i + 1), State(ui));
        }
        Loop.Click(menu.playBtn.gameObject);
        Assert.True(menu.levelMenu.menuAnimator.GetCurrentAnimatorStateInfo(0).IsName("MM_LM"));

        Loop.Click(menu.exitBtn.gameObject);
        Assert.True(Loop.RunUntil(() => GameObject.Find("ConfirmationMenu") != null), Log());
        ConfirmationMenu confirm = ui.GetMenu<ConfirmationMenu>();
        Assert.Equal("Exit: Leave the game?", confirm.title.text + ": " + confirm.question.text);
        Loop.Click(confirm.yesBtn.gameObject);
        Assert.Equal("MainMenu_6", State(ui));
        Assert.True(Loop.QuitRequested);
        NoErrors();
    }

    [Fact]
    public void WithoutAProfileTheMainMenuSaysSoAndAsksForOne()
    {
        // (the new-profile menu is J09's: the promo screen stands for it here)
        TMUIManager ui = Start("start Splash;Splash OnComplete MainMenu;MainMenu OnNoProfile PromoScreen");
        MainMenu menu = ui.GetMenu<MainMenu>();
        Assert.Equal("No profile", menu.welcomeText.text);
        Assert.Equal("PromoScreen", State(ui));
        Assert.Equal("Player Name", menu.playerMenu.enterNameMenu.textField.text);
        Assert.False(menu.playerMenu.enterNameMenu.cancelButton.interactable);
        NoErrors();
    }

    [Fact]
    public void PromoScreenQuitsOnAnyKey()
    {
        TMUIManager ui = Start("start PromoScreen", Any);
        Assert.False(Loop.QuitRequested);
        Loop.PressKey(KeyCode.Space);
        Loop.Step();
        Assert.True(Loop.QuitRequested);
        NoErrors();
    }

    // ---- J14 level map

    [Fact]
    public void LevelMapShowsLevelsByProfileAndSceneSheetAndAChosenLevelOpensItsInfo()
    {
        TMUIManager ui = Start("start LevelMenu;LevelMenu OnLevelBtn LevelInfo", p => { p[1][1].stars = 2; p[1][1].star2dif = 2; });
        LevelMenu map = ui.GetMenu<LevelMenu>();
        Func<string, LevelButton> level = n => map.levelButtons.First(b => b.name == n);
        Assert.Equal(new[] { true, true, false, false, true, true }, map.levelButtons.Select(b => b.button.interactable));
        Assert.Equal(new[] { "easy", "hard" }, level("1_1").starsImages.Take(2).Select(i => i.sprite.name));
        Assert.True(level("1_1").animator.GetCurrentAnimatorStateInfo(2).IsName("S2Active") && level("1_2").animator.GetCurrentAnimatorStateInfo(1).IsName("S1Inactive"));
        Assert.Equal(new[] { false, false, false, false, true, true }, map.levelButtons.Select(b => b.Locked_anim.activeSelf));

        Loop.Click(level("1_3").gameObject);
        Assert.True(State(ui) == "LevelMenu" && TMInitManager.currentLevel == "1_1");
        Loop.Click(level("1_2").gameObject);
        Assert.Equal("LevelInfo", State(ui));
        Assert.Equal("1_2", TMInitManager.currentLevel);
        Assert.Equal(TMLevel.TimelineType.Intro, TMInitManager.choosenTimeline);
        NoErrors();
    }

    // ---- J15 level info

    [Fact]
    public void LevelInfoShowsScoreStarsAndObjectiveOfTheLevelAndPlayStartsIt()
    {
        TMUIManager ui = Start("start LevelMenu;LevelMenu OnLevelBtn LevelInfo;LevelInfo OnPlayBtn Overlay", p =>
        {
            p.difficulty = 0;
            p[1][1].stars = 1;
            var l = p[1][2];
            l.stars = 2; l.score = 120; l.star2dif = 2; l.mouse = true; l.scenesPlayed = 1;
        });
        Loop.Click(GameObject.Find("1_2"));
        Loop.Run(0.5f);
        LevelInfo info = ui.GetMenu<LevelInfo>();
        Assert.Equal("Level 2", info.header.text);
        Assert.Equal(new[] { "50", "100", "150" }, info.scoreBar.Points.Take(3).Select(p => p.valueText.text));
        Assert.Equal(new[] { true, true, false }, info.scoreBar.Points.Take(3).Select(p => p.CompleteState));
        Assert.Equal(new[] { "easy", "hard", "easy" }, info.starsImages.Take(3).Select(i => i.sprite.name));
        Assert.True(info.mouseIcon.activeSelf && !info.diamondIcon.activeSelf);
        Assert.Equal(new[] { true, true, false }, info.cameraIcons.Select(c => c.transform.parent.gameObject.activeSelf));
        Assert.Equal(new[] { true, false, false }, info.cameraIcons.Select(c => c.activeSelf));
        Assert.Equal("Side objective: Serve two teas", info.sideObjectiveTitle.text + ": " + info.sideObjectiveDescription.text);

        Loop.Click(info._playBtn.gameObject);
        Assert.True(Loop.RunUntil(() => State(ui) == "Overlay", 3), Log());
        Assert.False(TMInitManager.isShopModeActivated);
        NoErrors();
    }

    // ---- J16 pause and in-level states

    private static TMLevel Level(TMLevel.TimelineType timeline = TMLevel.TimelineType.Gameplay)
    {
        TMLevel level = null;
        Assert.True(Loop.RunUntil(() => (level = UnityEngine.Object.FindObjectOfType<TMLevel>()) != null && level.currentTimelineType == timeline), Log());
        return level;
    }

    [Fact]
    public void EscapePausesTheLevelAndReplayAfterConfirmationRestartsIt()
    {
        TMUIManager ui = Start("start StateInGame;StateInGame OnPauseBtn PauseMenu;PauseMenu OnReplayBtn ConfirmationMenu;ConfirmationMenu OnBackToPauseMenu PauseMenu;"
            + "PauseMenu OnTryAgainNoShop Overlay;Overlay OnComplete StateInGame", Any, true);
        TMLevel level = Level();
        Loop.PressKey(KeyCode.Escape);
        Assert.True(Loop.RunUntil(() => GameObject.Find("PauseMenu") != null), Log());
        Assert.Equal("PauseMenu", State(ui));
        PauseMenu pause = ui.GetMenu<PauseMenu>();
        Assert.Equal("Pause", ((Text)pause.Get("_labelToSwap")).text);
        float time = level.LevelTime;
        Loop.Run(1f);
        Assert.True(level.isPaused && Time.timeScale == 0 && level.LevelTime == time);

        Loop.Click(pause.replayBtn.gameObject);
        ConfirmationMenu confirm = ui.GetMenu<ConfirmationMenu>();
        Assert.Equal("Try again", confirm.title.text);
        Loop.Click(confirm.yesBtn.gameObject);
        Assert.Equal("Overlay", State(ui));
        Assert.Equal(1, Time.timeScale);
        TMLevel again = Level(TMLevel.TimelineType.Intro);
        Assert.True(level == null && again.LevelName == "1_1");
        Assert.True(Loop.RunUntil(() => GameObject.Find("Overlay") == null), Log());
        Assert.Equal("StateInGame", State(ui));
        NoErrors();
    }

    [Fact]
    public void HudPauseButtonThenBackToMapAsksAndOnYesRemovesTheLevel()
    {
        TMUIManager ui = Start("start StateInGame;StateInGame OnPauseBtn PauseMenu;* OnBackToMapButton ConfirmationMenu;ConfirmationMenu OnBackToPauseMenu PauseMenu;"
            + "PauseMenu OnComplete Overlay;Overlay OnComplete LevelMenu", Any, true);
        TMLevel level = Level();
        Engine.TM.UI.HUD.Instance.OnPauseButton();
        Assert.True(Loop.RunUntil(() => GameObject.Find("PauseMenu") != null), Log());
        PauseMenu pause = ui.GetMenu<PauseMenu>();
        Loop.Click(pause.levelMenuBtn.gameObject);
        Assert.Equal("Back to map", ui.GetMenu<ConfirmationMenu>().title.text);
        Loop.Click(ui.GetMenu<ConfirmationMenu>().noBtn.gameObject);
        Assert.True(State(ui) == "PauseMenu" && level.isPaused);

        Loop.Click(pause.levelMenuBtn.gameObject);
        Loop.Click(ui.GetMenu<ConfirmationMenu>().yesBtn.gameObject);
        Assert.True(Loop.RunUntil(() => State(ui) == "LevelMenu" && GameObject.Find("Overlay") == null), Log());
        Assert.True(level == null && GameObject.Find(LevelScene.Name) == null && Time.timeScale == 1 && !Singleton<DevUtils>.Instance.LevelLoaded);
        Assert.Equal("MM", ui.currentLMState);
        NoErrors();
    }

    [Fact]
    public void LevelEditLoadsTheShopAndItsPlayButtonEndsTheEdition()
    {
        TMInitManager.ActivateShopMode();
        TMUIManager ui = Start("start StateInLevelEdit;StateInLevelEdit OnComplete StateInGame", Any, true);
        TMLevel level = Level(TMLevel.TimelineType.PRESENT);
        Assert.True(TMInitManager.showShopHUD);
        ui.GetMenu<StateInLevelEdit>().OnComplete();
        Assert.Equal("StateInGame", State(ui));
        Assert.False(TMInitManager.isShopInMenuMode);
        Assert.Contains("<content>coffee</content>", PlayerPrefs.GetString("PlayerProfile_Ann"));
        NoErrors();
    }

    // ---- J17 carousels and scrolling screens

    [Fact]
    public void HowToPlayPagesWrapAndFollowSwipesWithTheirDotsAndBackLeaves()
    {
        TMUIManager ui = Start("start HowToPlay;HowToPlay OnComplete MainMenu", Any);
        HowToPlay menu = ui.GetMenu<HowToPlay>();
        Func<string> page = () => ((Text)menu.Get("_currentContent").Get("_text")).text;
        Func<string> dot = () => string.Join(" ", ((Image[])GameObject.Find("Dots").GetComponent<DotController>().Get("_dots")).Select(d => d.sprite?.name));
        Assert.Equal("Click a station", page());
        menu.Change(-1);
        Loop.Run(1f);
        Assert.Equal("Take the money", page());
        Assert.Equal("dot dot selected", dot());
        Loop.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(-30, 0) });
        Loop.Run(1f);
        Assert.Equal("Click a station", page());
        menu.GoTo(1);
        Loop.Run(1f);
        Assert.Equal("Serve the customer", page());
        Assert.Equal("dot selected dot", dot());
        menu.OnBackButton();
        Assert.Equal("MainMenu", State(ui));
        NoErrors();
    }

    [Fact]
    public void OurStoriesOpenFromTheMapsMenuWithEachGamesPage()
    {
        TMUIManager ui = Start("start LevelMenu;LevelMenu OnPauseBtn PauseMenu;PauseMenu OnOurStoriesBtn OurStories", Any);
        ui.GetMenu<LevelMenu>().OnPauseButton();
        Assert.True(Loop.RunUntil(() => GameObject.Find("PauseMenu") != null), Log());
        PauseMenu pause = ui.GetMenu<PauseMenu>();
        Assert.Equal("Menu", ((Text)pause.Get("_labelToSwap")).text);
        Assert.True(pause.ourStoriesBtn.gameObject.activeSelf && !pause.replayBtn.gameObject.activeSelf);
        pause.OurStoriesButtonHandler();
        Assert.True(Loop.RunUntil(() => GameObject.Find("OurStories") != null), Log());
        OurStories stories = ui.GetMenu<OurStories>();
        Func<string> header = () => ((Text)stories.Get("_currentContent").Get("_header")).text;
        Loop.Run(1f);
        Assert.Equal("Meggie", header());
        stories.Change(1);
        Loop.Run(1f);
        Assert.Equal("Dora", header());
        NoErrors();
    }

    [Fact]
    public void CreditsAreTranslatedScrollToTheEndGrantTheirAchievementAndLeave()
    {
        TMUIManager ui = Start("start Credits;Credits OnComplete MainMenu", Any);
        Assert.Equal("Our team\nJane Doe", ((Text)ui.GetMenu<CreditsMenu>().Get("_creditsText")).text);
        Assert.True(Loop.RunUntil(() => State(ui) == "MainMenu", 5), Log());
        Assert.True(PlayerProfile.Data.HasAchievement("achi_watch_credits"));
        NoErrors();
    }

    [Fact]
    public void WhoIsWhoCentresTheChosenFaceAndReopensAtIt()
    {
        TMUIManager ui = Start("start MainMenu;MainMenu OnWhoIsWhoBtn WhoIsWho;WhoIsWho OnComplete MainMenu", Any);
        Loop.Click(GameObject.Find("WhoIsWhoBtn"));
        Loop.Run(2f);
        WhoIsWhoMenu menu = ui.GetMenu<WhoIsWhoMenu>();
        Func<string, Transform> face = n => menu.goPhotos.transform.Find(n);
        Assert.InRange(face("2").position.x, -90, -40);
        Loop.Click(face("4").gameObject);
        Loop.Run(2f);
        Assert.InRange(face("4").position.x, -90, -40);
        Assert.True(GameObject.Find("Card4") != null && GameObject.Find("Card2") == null);

        menu.OnExitButton();
        Loop.Run(0.5f);
        Assert.Equal("MainMenu", State(ui));
        Loop.Click(GameObject.Find("WhoIsWhoBtn"));
        Assert.Equal(-100 * (5 - face("4").localPosition.x / 100) / 2, menu.goPhotos.transform.localPosition.x);
        NoErrors();
    }

    // ---- J18 Collector's Edition

    private static void Fan(TMPlayerData p)
    {
        p.premium = 10;
        p.UpdateAchievement("achi_watch_credits", 1, true);
    }

    [Fact]
    public void CollectorsEditionShowsBadgesItsLockedLevelOffersTheStoreAndSpecialEditionLeadsToTheMap()
    {
        TMUIManager ui = Start("start CEMenu;CEMenu OnIAP IAPMenu;IAPMenu OnCompleteCE CEMenu;CEMenu OnComplete LevelMenu", Fan);
        MeggieCEMenu ce = ui.GetMenu<MeggieCEMenu>();
        Assert.True(((GameObject)ce.Get("_achievementNotification")).activeSelf && ((GameObject)ce.Get("_trophyNotification")).activeSelf);
        Assert.Equal("1", ((Text)ce.Get("_achievementCount")).text);
        LevelButton level = GameObject.Find("7_1").GetComponent<LevelButton>();
        Assert.True(level.button.interactable && level.Locked_anim.activeSelf);

        Loop.Click(level.gameObject);
        Assert.True(Loop.RunUntil(() => GameObject.Find("IAPMenu") != null), Log());
        IAPMenu iap = ui.GetMenu<IAPMenu>();
        Assert.True(!iap.ChaptersContainter.activeSelf && iap.fullPriceText.text == "All chapters $0.99");
        Loop.Run(0.5f);
        iap.OnExitButton();
        Assert.True(Loop.RunUntil(() => State(ui) == "CEMenu"), Log());
        Assert.DoesNotContain("7", IAPManager.PurchasedChapters);

        Loop.Run(1.5f);
        Loop.Click(ce.seButton.gameObject);
        Assert.Equal("LevelMenu", State(ui));
        Assert.True(ui.GetMenu<LevelMenu>().menuAnimator.GetCurrentAnimatorStateInfo(0).IsName("LM_Enter"));
        Assert.False(ce.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("LM_Enter"));
        Assert.True(Loop.RunUntil(() => GameObject.Find("CEMenu") == null, 2) && !CEManager.inCEContent, Log());
        NoErrors();
    }

    [Fact]
    public void GalleryPreviewsWrapAndAWallpaperIsCopiedToTheDesktop()
    {
        TMUIManager ui = Start("start CEMenu;CEMenu OnConceptBtn ConceptMenu;ConceptMenu OnComplete CEMenu;CEMenu OnWallpaperBtn WallpaperMenu", Any);
        Loop.Click(ui.GetMenu<MeggieCEMenu>().conceptButton.gameObject);
        Loop.Run(2.5f);
        ConceptMenu concept = ui.GetMenu<ConceptMenu>();
        var buttons = (List<Button>)concept.Get("_buttons");
        Assert.Equal(new[] { "sketch1", "sketch2", null }, buttons.Select(b => b.gameObject.activeSelf ? b.image.sprite.name : null));
        Image preview = (Image)concept.Get("_previewImage");
        concept.OnButton(1);
        Assert.Equal("sketch2", preview.sprite.name);
        Loop.Run(1f);
        concept.ChangePreview(1);
        Loop.Run(1.5f);
        Assert.Equal("sketch1", preview.sprite.name);
        concept.OnBackButton();
        Loop.Run(1f);
        concept.OnBackButton();
        Assert.True(Loop.RunUntil(() => State(ui) == "CEMenu", 3), Log());

        string home = Environment.GetEnvironmentVariable("HOME"), desktop = Path.Combine(Path.GetTempPath(), "mainmenus-home", "Desktop");
        Directory.CreateDirectory(desktop);
        try
        {
            Environment.SetEnvironmentVariable("HOME", Path.GetDirectoryName(desktop));
            ui.GetMenu<MeggieCEMenu>().OnWallpaperBtn();
            ui.GetMenu<WallpaperMenu>().OnWallpaperButton(GameObject.Find("wall").GetComponent<Image>());
            ui.GetMenu<WallpaperMenu>().OnSaveBtn("1920x1080");
            Assert.True(File.Exists(Path.Combine(desktop, "wall_1920x1080.jpg")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.Delete(Path.GetDirectoryName(desktop), true);
        }
        NoErrors();
    }

    // ---- J19 chapter purchase

    [Fact]
    public void ALockedChapterOffersTheStoreWhosePurchaseIsAnsweredUnpaidAndTheChapterStaysLocked()
    {
        TMUIManager ui = Start("start LevelMenu;LevelMenu OnIAP IAPMenu", p => p[1][1].stars = 1);
        Loop.Click(GameObject.Find("2_1"));
        Assert.True(Loop.RunUntil(() => GameObject.Find("IAPMenu") != null), Log());
        IAPMenu iap = ui.GetMenu<IAPMenu>();
        Assert.Equal("Chapter $0.99|All chapters $0.99", iap.chapterPriceText.text + "|" + iap.fullPriceText.text);
        Assert.Equal(new[] { true, false }, iap.ProductsToBuy.Select(p => p.ChapterContent.activeSelf));
        iap.Buy("mm.chapter_2");
        Assert.Equal(new[] { "mm.chapter_2" }, StandInStore.PurchaseAttempts);
        Assert.Equal("Payment failed: Purchasing is unavailable", iap.NotificationTitle.text + ": " + iap.NotificationDesc.text);
        Assert.Empty(IAPManager.PurchasedChapters);
        Assert.True(GameObject.Find("2_1").GetComponent<LevelButton>().Locked_anim.activeSelf);
        Assert.Equal("false", PlayerPrefs.GetString("unlockedChapter_2"));
        NoErrors();
    }

    [Fact]
    public void ChaptersSavedAsBoughtOpenOnTheMapUntilAReceiptIsRefused()
    {
        PlayerPrefs.SetString("unlockedChapter_2", "true");
        TMUIManager ui = Start("start LevelMenu;LevelMenu OnIAP IAPMenu", p => p[1][1].stars = 1);
        Func<string, bool> locked = n => GameObject.Find(n).GetComponent<LevelButton>().Locked_anim.activeSelf;
        Assert.True(!locked("2_1") && locked("3_1"));
        Loop.Click(GameObject.Find("3_1"));
        Assert.True(Loop.RunUntil(() => GameObject.Find("IAPMenu") != null), Log());
        IAPMenu iap = ui.GetMenu<IAPMenu>();
        Assert.Equal(new[] { false, true }, iap.ProductsToBuy.Select(p => p.ChapterContent.activeSelf));

        StandInStore.CompletePurchaseForTest("mm.chapter_3");
        Assert.Equal("Purchase error: The receipt is not valid", iap.NotificationTitle.text + ": " + iap.NotificationDesc.text);
        Assert.Empty(IAPManager.PurchasedChapters);
        Assert.True(locked("2_1") && locked("3_1"));
        Assert.Equal("false", PlayerPrefs.GetString("unlockedChapter_2"));
        NoErrors();
    }

    // ---- J20 developer tools

    [Fact]
    public void CheatKeysInALevelChangeScoreMoneyDiamondsAndLevelsAndSave()
    {
        TMUIManager ui = Start("start StateInGame;StateInGame OnComplete LevelComplete", Any, true);
        TMLevel level = Level();
        int score = level.Score;
        Loop.PressKey(KeyCode.LeftShift);
        Loop.PressKey(KeyCode.RightShift);
        Loop.Step();
        foreach (KeyCode key in new[] { KeyCode.F7, KeyCode.F8, KeyCode.F9, KeyCode.F11 })
        {
            Loop.PressKey(key);
            Loop.Step();
        }
        Assert.Equal(score + 500, level.Score);
        string saved = PlayerPrefs.GetString("PlayerProfile_Ann");
        Assert.Contains("money=\"500\" premium=\"10\"", saved);
        Assert.Equal(70, Regex.Matches(saved, "<stars>1</stars>").Count);

        Loop.PressKey(KeyCode.E);
        Loop.Step();
        Assert.Equal("LevelComplete", State(ui));
        Assert.Equal(3, level.StarsAcquired);
        NoErrors();
    }

    [Fact]
    public void TypedCommandsRunTheirCheatsAndTabJumpsToTheNextField()
    {
        Start(null, Any);
        CommandLine console = null;
        InputField next = null;
        LoadScene("Console", () =>
        {
            var events = new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            console = MainMenuScene.Go("Console", null).AddComponent<CommandLine>();
            console.inputField = MainMenuScene.Go("Command", console.transform).AddComponent<InputField>();
            console.inputField.onValueChanged.AddListener(text => console.OnTextUpdate());
            next = MainMenuScene.Go("Next", console.transform).AddComponent<InputField>();
            console.inputField.gameObject.AddComponent<InputFieldJump>().Set("_targetField", next);
        });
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
        TMUIManager ui = null;
        OnSceneLoaded("InitSelector", () => { InitScene(); ui = MainMenuScene.UI("start Selector;Selector OnPlayBtn Selector_Debug;Selector_Debug OnComplete Selector_Played"); });
        MainMenuScene.Add();
        GameObject location = null;
        LoadScene(LevelScene.Name, () => new GameObject("Init").AddComponent<MeggieInitManager>().transform.SetParent((location = new GameObject(LevelScene.Name)).AddComponent<Location>().transform));
        Assert.True(TMStatics.debug && TMStatics.scene == LevelScene.Name && !location.activeSelf);
        Loop.Run(1f);
        Assert.True(location == null);
        Assert.Equal("Selector_Debug", ui.fsm.ActiveStateName);

        Loop.Click(GameObject.Find("0"));
        Assert.Equal("Selector_Played", ui.fsm.ActiveStateName);
        Assert.True(TMInitManager.currentLevel == "1_1" && TMInitManager.currentScene == LevelScene.Name && TMInitManager.codeRev == 2);
        Assert.Equal(TMLevel.TimelineType.Gameplay, TMInitManager.choosenTimeline);
        Loop.Step();
        Assert.Null(GameObject.Find("Selector"));
        NoErrors();
    }

    [Fact]
    public void AnimationTestersPlayTheirStatesOnHotKeys()
    {
        Animator frame = null, star = null;
        LoadScene("AnimationTest", () =>
        {
            frame = new GameObject("Frame").AddComponent<Animator>();
            frame.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "MenuShow", length = 0.5f }, new AnimationClip { name = "InfoHide", length = 0.3f } } };
            frame.gameObject.AddComponent<MechAnimTester>();
            var tester = new GameObject("Tester").AddComponent<AnimationTester>();
            star = tester.gameObject.AddComponent<Animator>();
            foreach (FieldInfo f in typeof(AnimationTester).GetFields().Where(f => f.FieldType == typeof(Animator))) f.SetValue(tester, star);
            tester.star123 = "StarPop";
            tester.windowIN_Q = "WindowIn";
            tester.hide = new List<GameObject> { new GameObject("Hidden") };
            tester.show = new List<GameObject>();
        });
        Loop.PressKey(KeyCode.S);
        Loop.Run(1f);
        Assert.True(frame.GetCurrentAnimatorStateInfo(0).IsName("MenuShow") && frame.GetCurrentAnimatorStateInfo(1).IsName("InfoShow"));
        Loop.PressKey(KeyCode.H);
        Loop.Run(1f);
        Assert.True(frame.GetCurrentAnimatorStateInfo(0).IsName("MenuHide") && frame.GetCurrentAnimatorStateInfo(1).IsName("InfoHide"));
        Assert.Null(GameObject.Find("Hidden"));
        Loop.PressKey(KeyCode.Alpha2);
        Loop.Step();
        Assert.True(star.GetCurrentAnimatorStateInfo(0).IsName("StarPop"));
        Loop.PressKey(KeyCode.Q);
        Loop.Step();
        Assert.True(star.GetCurrentAnimatorStateInfo(0).IsName("WindowIn"));
        NoErrors();
    }
}
