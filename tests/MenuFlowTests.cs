/*
 * Drives the app's menu and scene flow through a simulated frame loop and checks the result at
 * each stage. Each test builds the app in one of two ways: from the Init scene (StartApp), or
 * straight into a level with a selected profile (StartLevel). It then advances time with Loop and
 * asserts on the FSM's active state, the loaded scenes, overlay alphas and the timelines started.
 * The constructor subscribes to TMLevel.OnTimelineStart so _timelines records timeline types in
 * start order. Dispose unsubscribes and resets the static fields the tests touch, so they don't
 * carry over into the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MenuFlowTests : WorldTest, IDisposable
{
    /// <summary>
    /// Looked up by assembly-qualified name at run time; Type.GetType returns null when no such
    /// type exists, and the reflective resets in Dispose would then throw.
    /// </summary>
    private static readonly Type IntroType = Type.GetType("Intro, Assembly-CSharp");
    /// <summary>
    /// Filled in arrival order; tests compare whole sequences, so order matters.
    /// </summary>
    private readonly List<string> _timelines = new List<string>();

    public MenuFlowTests()
    {
        // Cleared before subscribing as well, so handlers left by an earlier test's UI manager
        // cannot fire here.
        ClearSplashListeners();
        TMLevel.OnTimelineStart += OnTimelineStart;
    }

    /// <summary>
    /// Because the class lists IDisposable itself, the interface maps to this method rather than
    /// WorldTest's; base.Dispose runs last, after the statics are reset.
    /// </summary>
    public new void Dispose()
    {
        TMLevel.OnTimelineStart -= OnTimelineStart;
        ClearSplashListeners();
        PlayerProfileNew.fromIntro = false;
        // These are static, so values set by one test would otherwise persist into the next.
        IntroType.GetField("WasIntroWatched").SetValue(null, false);
        IntroType.GetField("overlayAtStart").SetValue(null, true);
        base.Dispose();
    }

    // The UI manager listens to the splash for the app's life: one app at a time here.
    private static void ClearSplashListeners() { typeof(Splash).GetField("OnSplashEnd", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null); }

    /// <summary>
    /// The cast throws if the timelineType entry is not a string.
    /// </summary>
    private void OnTimelineStart(object sender, System.Collections.Hashtable args) { _timelines.Add((string)args["timelineType"]); }

    // What every menu's input handler reads before it acts
    private static bool InputBlocked() { return (bool)typeof(BaseMenu).GetField("_changingState", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }

    // The player closes the window: Unity sends OnApplicationQuit, which may cancel the quit
    private static void CloseWindow(TMUIManager ui) { Application.Quit(); }

    /// <summary>
    /// start, when given, is passed to MenuScene.Managers as the initial state. ui is assigned
    /// inside the load callback, so the returned value is null unless LoadScene runs that callback
    /// before returning.
    /// </summary>
    private static TMUIManager StartApp(string start = null)
    {
        MenuScene.Add();
        TMUIManager ui = null;
        LoadScene("Init", () => { InitScene(); ui = MenuScene.Managers(start); }, LoadSceneMode.Single);
        return ui;
    }

    private static TMUIManager StartLevel(string state)
    {
        // Skips the Init scene: a profile is created, selected and marked as having watched the
        // intro, with level 1_1 and the Intro timeline chosen, so no splash or intro menu comes
        // first.
        Boot();
        LevelScene.Add();
        MenuScene.Add();
        PlayerProfile.Instance.CreateProfile("Ann");
        PlayerProfile.Instance.SelectProfile("Ann");
        PlayerProfile.Data.introWatched = true;
        TMInitManager.currentLevel = "1_1";
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        return MenuScene.Managers(state);
    }

    [Fact]
    public void SceneManagerLoadsLevelAndHudAdditivelyRunsQueuedCallbacksOnceAndUnloads()
    {
        var manager = new GameObject("SceneManager").AddComponent<TMSceneManager>();
        OnSceneLoaded("Room", () => new GameObject("Chair"));
        OnSceneLoaded("Hud", () => new GameObject("Clock"));
        var seen = new List<string>();
        Action<string> levelLoaded = s => seen.Add("loaded " + s);
        System.Action hudLoaded = () => seen.Add("hud loaded");
        BaseSceneManager.OnLevelLoaded += levelLoaded;
        BaseSceneManager.OnHUDLoaded += hudLoaded;
        try
        {
            manager.LoadLevel("Room", () => seen.Add("room"));
            manager.LoadHUD(() => seen.Add("hud"));
            manager.DoWhenAllLoaded(() => seen.Add("all"));
            Loop.Run(0.2f);
            // Sorted before comparing, so only that each callback fired once is checked, not their
            // order.
            Assert.Equal(new[] { "all", "hud", "hud loaded", "loaded Room", "room" }, seen.OrderBy(e => e));
            Assert.Equal(new[] { "Room", "Hud" }, SceneManager.LoadedScenes);
            manager.DoWhenSceneLoaded("Room", () => seen.Add("now"));
            manager.LoadLevel("Room");
            Loop.Run(0.2f);
            // Six means the five earlier entries plus "now": the reload of an already loaded Room
            // adds no second level callback and only logs a warning.
            Assert.Equal(6, seen.Count);
            Assert.Contains("Warning: Scene 'Room' already loaded", Loop.Log);

            manager.UnloadLevel("Room");
            manager.UnloadHUD();
            // Unity's == treats destroyed objects as null, so both scenes' objects must be gone.
            Assert.True(GameObject.Find("Chair") == null && GameObject.Find("Clock") == null && !manager.IsHUDLoaded());
        }
        finally
        {
            BaseSceneManager.OnLevelLoaded -= levelLoaded;
            BaseSceneManager.OnHUDLoaded -= hudLoaded;
        }
        AssertNoErrors();
    }

    [Fact]
    public void TheAppStartsOnTheSplashMenuOnceItsSceneIsLoadedAndHoldsAQuitTillThen()
    {
        TMUIManager ui = StartApp();
        Assert.Equal("Splash", ui.fsm.ActiveStateName);
        Assert.DoesNotContain("PersistentUI", SceneManager.LoadedScenes);

        CloseWindow(ui);
        // The quit is held while loading: nothing reaches the loop yet, and exitState records the
        // request.
        Assert.False(Loop.QuitRequested);
        Assert.True(ui.exitState);
        // Once all is loaded the quit asked for goes through
        Assert.True(Loop.RunUntil(() => Loop.QuitRequested), Log());
        Assert.Contains("PersistentUI", SceneManager.LoadedScenes);

        // A state whose menu is nowhere indexed
        ui.fsm.AddTransition("Splash", "OnBogus", "Nowhere");
        // The transition itself is accepted; the failure comes only when ChangeFSMState looks for
        // the menu of Nowhere.
        Assert.Throws<ArgumentException>(() => ui.ChangeFSMState("OnBogus"));
        AssertNoErrors();
    }

    [Fact]
    public void TheSplashFadesInAndOutThenTheIntroSkippedAfterItsDelayMarksItWatchedAndLeaves()
    {
        TMUIManager ui = StartApp();
        PlayerProfile.Instance.CreateProfile("Ann");
        PlayerProfile.Instance.SelectProfile("Ann");
        Image splash = null;
        Assert.True(Loop.RunUntil(() => (splash = Object.FindObjectOfType<Splash>()?.GetComponent<Image>())?.sprite != null), Log());
        Assert.Equal("Splash_0", splash.sprite.name);
        // Timing traced: alpha reaches 1 within 2.1 s, holds at 1 for a further 1.9 s, then the
        // FSM reaches Intro within 2.2 s with alpha back at 0.
        Assert.True(Loop.RunUntil(() => splash.color.a == 1f, 2.1f));
        Loop.Run(1.9f);
        Assert.Equal(1f, splash.color.a);
        Assert.True(Loop.RunUntil(() => ui.fsm.ActiveStateName == "Intro", 2.2f));
        Assert.Equal(0f, splash.color.a);

        Assert.True(Loop.RunUntil(() => ui.CurrentMenu != null && ui.CurrentMenu.GetType() == IntroType), Log());
        BaseMenu intro = ui.CurrentMenu;
        Loop.Step();
        // One step after the intro appears, menu input is blocked.
        Assert.True(InputBlocked());
        Button skip = intro.transform.Find("SkipBtn").GetComponent<Button>();
        Loop.PressKey(KeyCode.Return);
        // A Return pressed while blocked is ignored: after 5 s the FSM is still in Intro, and the
        // skip button becomes enabled within 1.1 s more.
        Loop.Run(5f);
        Assert.Equal("Intro", ui.fsm.ActiveStateName);
        Assert.True(Loop.RunUntil(() => skip.enabled, 1.1f));
        Loop.PressKey(KeyCode.Return);
        Assert.True(Loop.RunUntil(() => ui.fsm.ActiveStateName != "Intro", 3f), Log());

        Assert.Equal("LevelMenu", ui.fsm.ActiveStateName);
        Assert.True(PlayerProfile.Data.introWatched);
        // The destroyed intro menu compares equal to null through Unity's overloaded ==.
        Assert.True(intro == null);
        Assert.DoesNotContain("Intro", SceneManager.LoadedScenes);
        Assert.False(InputBlocked());
        AssertNoErrors();
    }

    [Fact]
    public void IntroCaptionsFollowItsAnimationAndAnEarlyEscapeEndsItOnceShownIntoTheNewProfileMenu()
    {
        // No profile is created here, so once the intro ends the flow is expected to land in
        // PlayerProfileNew with fromIntro set.
        TMUIManager ui = StartApp("Splash");
        Assert.True(Loop.RunUntil(() => ui.CurrentMenu != null), Log());
        Text caption = ui.CurrentMenu.transform.Find("Captions").GetComponent<Text>();
        Loop.Step();
        // SendMessage invokes ChangeText by name on the caption object's components; the key given
        // is expected to become the displayed text.
        caption.SendMessage("ChangeText", "intro_caption_1");
        Assert.Equal("Louisiana, 1950", caption.text);

        Loop.PressKey(KeyCode.Escape);
        Loop.Step();
        // Escape is pressed early: one step later the FSM is still in Intro, and the move on comes
        // within 5 s.
        Assert.Equal("Intro", ui.fsm.ActiveStateName);
        Assert.True(Loop.RunUntil(() => ui.fsm.ActiveStateName == "PlayerProfileNew", 5f), Log());
        Assert.True(PlayerProfileNew.fromIntro);
        Assert.DoesNotContain("Intro", SceneManager.LoadedScenes);
        AssertNoErrors();
    }

    [Fact]
    public void TryAgainFadesTheOverlayInRemovesTheLevelRunsQueuedCallbacksAndRestartsItBehindTheOverlay()
    {
        TMUIManager ui = StartLevel("StateInGame");
        Assert.True(Loop.RunUntil(() => _timelines.Contains("Gameplay")), Log());
        TMLevel first = TMLevel.Instance;
        BaseMenu inGame = ui.CurrentMenu;
        bool overlayShown = false;
        // The callback must not run mid-fade; it is checked as false at 0.5 s and true within the
        // next second.
        ui.OnOverlayShow(() => overlayShown = true);

        // The pause menu's replay, without the shop
        ui.fsm.SetState("PauseMenu");
        // Set before the event and expected to be cleared again once the restart is done.
        ui.isTryAgainNoShop = true;
        ui.ChangeFSMState("OnTryAgainNoShop");
        Image overlay = null;
        Assert.True(Loop.RunUntil(() => (overlay = Object.FindObjectOfType<Overlay>()?.GetComponent<Image>()) != null), Log());
        Assert.Equal("Loading...", overlay.transform.Find("Text").GetComponent<Text>().text);
        Loop.Run(0.5f);
        // Half a second in, alpha is strictly between 0 and 1 and input is blocked.
        Assert.True(overlay.color.a > 0f && overlay.color.a < 1f && InputBlocked());
        Assert.False(overlayShown);

        Assert.True(Loop.RunUntil(() => overlayShown, 1f), Log());
        // By the time the overlay is shown, the first level and the old in-game menu are
        // destroyed.
        Assert.True(first == null && inGame == null);
        Assert.Equal("StateInGame", ui.fsm.ActiveStateName);
        Assert.True(Loop.RunUntil(() => !overlay.gameObject.activeSelf), Log());
        Assert.False(InputBlocked());
        Assert.True(Loop.RunUntil(() => _timelines.Count == 3), Log());
        // Intro and Gameplay come from the first run, then Intro again from the restart: three in
        // all.
        Assert.Equal(new[] { "Intro", "Gameplay", "Intro" }, _timelines);
        Assert.False(ui.isTryAgainNoShop);
        AssertNoErrors();
    }

    [Fact]
    public void LeavingTheShopThroughTheMidLevelOverlayStartsTheChosenTimelineWithTheGameHud()
    {
        // Switched on before the level is built, so the level starts in PRESENT with the shop HUD
        // showing.
        TMInitManager.ActivateShopMode();
        TMUIManager ui = StartLevel("StateInLevelEdit");
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<TMLevel>()?.currentTimelineType == TMLevel.TimelineType.PRESENT), Log());
        Engine.TM.UI.HUD hud = Object.FindObjectOfType<Engine.TM.UI.HUD>();
        Assert.True(hud.horizontal.shopMode.activeSelf);

        // Completing the level-edit menu moves to MidLevelOverlay at once, then on to StateInGame.
        ui.CurrentMenu.OnComplete();
        Assert.Equal("MidLevelOverlay", ui.fsm.ActiveStateName);
        Assert.True(Loop.RunUntil(() => ui.fsm.ActiveStateName == "StateInGame"), Log());
        // Only Intro is reported, so leaving the shop starts the chosen timeline and no other.
        Assert.Equal(new[] { "Intro" }, _timelines);
        Assert.True(hud.horizontal.gameMode.activeSelf && !hud.horizontal.shopMode.activeSelf);
        Assert.True(GameObject.Find("CoffeeSlot").activeSelf);
        // A Unity object converts to false when none is found or it has been destroyed.
        Assert.True(Loop.RunUntil(() => !Object.FindObjectOfType<MidLevelOverlay>()), Log());
        Assert.False(InputBlocked());
        AssertNoErrors();
    }

    [Fact]
    public void AFadeMovesTheFsmOnAtFullBlackThenClearsAndAMenuWithoutACanvasGroupIgnoresHide()
    {
        TMUIManager ui = StartLevel("StateInGame");
        Assert.True(Loop.RunUntil(() => _timelines.Contains("Intro")), Log());
        BaseMenu inGame = ui.CurrentMenu;
        ui.ChangeFSMState("OnFade");
        Assert.True(Loop.RunUntil(() => ui.CurrentMenu is Fade), Log());
        Image black = ui.CurrentMenu.GetComponent<Image>();
        // The FSM returns to StateInGame within 1.1 s with the image fully opaque, then the image
        // clears to alpha 0 and deactivates within another 1.1 s.
        Assert.True(Loop.RunUntil(() => ui.fsm.ActiveStateName == "StateInGame", 1.1f));
        Assert.Equal(1f, black.color.a);
        Assert.True(Loop.RunUntil(() => !black.gameObject.activeSelf, 1.1f));
        Assert.Equal(0f, black.color.a);
        Assert.Equal(new[] { "Intro" }, _timelines);

        // Hide on this menu is expected to do nothing: after 1 s it is still active and input is
        // not blocked.
        inGame.Hide();
        Loop.Run(1f);
        Assert.False(InputBlocked());
        Assert.True(inGame.gameObject.activeSelf);
        AssertNoErrors();
    }
}
