/*
 * Tests play whole levels through the game's UI manager and check which timelines start, what the
 * HUD and pop-ups show, how combo bonuses score, and what the level complete screen saves and
 * does. Each test starts a level with Play, which calls Boot before LevelPlayScene.Play. The tests
 * wait on conditions with Loop.RunUntil and pass Log() as the assertion message, so a failed wait
 * reports the log. The constructor subscribes to the static TMLevel.OnTimelineStart, so every
 * timeline type that starts is appended to _timelines in order. Dispose removes that handler.
 * Serve and Create are shared helpers that drive a customer order and build actions by id.
 */
using System.Collections.Generic;
using System.Linq;
using Engine.Base.UI;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A level played: its timelines and locations, HUD, bonuses, pop-ups and the level complete screen
public class LevelPlayTests : WorldTest, System.IDisposable
{
    /// <summary>
    /// Timeline types in the order they started. Tests compare it to exact sequences such as Intro,
    /// Gameplay, Outro, so an extra or repeated start makes them fail.
    /// </summary>
    private readonly List<string> _timelines = new List<string>();

    /// <summary>
    /// xUnit creates a new instance for each test, so each test subscribes once and starts with an
    /// empty list.
    /// </summary>
    public LevelPlayTests() { TMLevel.OnTimelineStart += OnTimelineStart; }

    /// <summary>
    /// The `new` keyword hides the base Dispose. Because this class lists System.IDisposable again,
    /// interface mapping picks this method, so disposing the test runs the unsubscribe and then the
    /// base cleanup.
    /// </summary>
    public new void Dispose()
    {
        // The event is static, so without this the finished instance would stay subscribed and
        // keep collecting timelines while later tests run.
        TMLevel.OnTimelineStart -= OnTimelineStart;
        base.Dispose();
    }

    /// <summary>
    /// The timeline type arrives in the Hashtable under "timelineType". The cast throws if that
    /// entry is not a string.
    /// </summary>
    private void OnTimelineStart(object sender, System.Collections.Hashtable args) { _timelines.Add((string)args["timelineType"]); }

    /// <summary>
    /// Boot runs before the level is loaded. The menus flag is passed through unchanged; only the
    /// level complete test sets it to true.
    /// </summary>
    private static TMUIManager Play(string level, bool menus = false)
    {
        Boot();
        return LevelPlayScene.Play(level, menus);
    }

    // The first customer, once ordering, is served a coffee and pays
    private static void Serve()
    {
        GameObject customer = null;
        // The assignment inside the lambda keeps the found customer for the clicks below. The &&
        // short-circuits, so GetComponent is reached only once Find has returned an object.
        Assert.True(Loop.RunUntil(() => (customer = GameObject.Find("Customer")) != null && customer.GetComponent<ActionRequireItem>().IsActionFired()), Log());
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Loop.Run(1.5f);
        Loop.Click(customer);
        // While the customer has no ActionSimple, ?. yields null, and null == true is false, so
        // the wait keeps looping instead of throwing.
        Assert.True(Loop.RunUntil(() => customer.GetComponent<ActionSimple>()?.IsActionFired() == true), Log());
        Loop.Click(GameObject.Find("CashRegister"));
    }

    /// <summary>
    /// Looks up the action data by id through the ActionManager indexer and creates the action on
    /// the Main Camera object.
    /// </summary>
    private static Action Create(string id) { return ActionManager.Instance.CreateAction(ActionManager.Instance[id], GameObject.Find("Main Camera")); }

    [Fact]
    public void AChallengeLevelVisitsItsSecondLocationIsSkippedBackToItsFirstJumpsAheadAndEndsWithoutAnOutro()
    {
        // 1_11 is the challenge level; isChallenge is asserted below.
        TMUIManager ui = Play("1_11");
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<TMLevel>()?.activeLocation == LevelPlayScene.Street), Log());
        TMLevel level = TMLevel.Instance;
        // The Canvas's last child is used as the fade image. It starts fully opaque, and the next
        // wait ends when Unity's == reports the image as destroyed.
        Image black = GameObject.Find("Canvas").transform.Cast<Transform>().Last().GetComponent<Image>();
        Assert.True(black.color.a == 1f && GameObject.Find(LevelPlayScene.Street) && !GameObject.Find(LevelScene.Name));
        Assert.True(Loop.RunUntil(() => black == null), Log());
        Loop.Click(HUD.Instance.skipBtn.gameObject); // in the street: gameplay starts where the intro started
        // After the skip, Gameplay has started and the active location has moved from the street
        // to the level scene.
        Assert.True(_timelines.Contains("Gameplay") && level.activeLocation == LevelScene.Name);
        Assert.True(GameObject.Find(LevelScene.Name) && !GameObject.Find(LevelPlayScene.Street));
        // The timeline row TL_03 has no #action. It is only reported as a warning, and play goes
        // on.
        Assert.Contains("Warning: Action TL_03 starting at 0:03 was not created (no #action)", Loop.Log);
        HUD.HudElements h = HUD.Instance.CurrentHUD;
        // A challenge HUD shows the challenge bar and hides the score bar and the diamond.
        Assert.True(h.levelText.text == "Challenge" && h.challengeBar.gameObject.activeSelf && !h.scoreBar.gameObject.activeSelf && !h.diamond.activeSelf);

        level.JumpTo("TL_01"); // the last customer, at 0:30, comes a second later
        Serve();
        // A LevelTime of at least 30 shows that the day ran past the last customer's 0:30 arrival
        // before it ended.
        Assert.True(level.hasDayEnded && level.LevelTime >= 30);
        Assert.True(Loop.RunUntil(() => ui.fsm.ActiveStateName == "LevelComplete"), Log());
        // Exactly these three timelines started, in this order; neither the skip nor the jump
        // added another.
        Assert.Equal(new[] { "Intro", "Gameplay", "Outro" }, _timelines);
        // In challenge mode only one star is awarded, even though the score passes
        // GetScoreRange(1).
        Assert.True(level.isChallenge && level.Score > level.GetScoreRange(1) && level.StarsAcquired == 1);

        // The test adds this transition so that Continue has a state to move the FSM to.
        ui.fsm.AddTransition("LevelComplete", "OnComplete", "StateInGame");
        ((LevelComplete)ui.CurrentMenu).Continue();
        Assert.Equal("StateInGame", ui.fsm.ActiveStateName);
        Loop.Run(2.5f);
        // 2.5 s after leaving, time runs at normal speed again and no Location or Character
        // objects remain.
        Assert.True(Time.timeScale == 1f && !Object.FindObjectsOfType<Location>().Any() && !Object.FindObjectsOfType<Character>().Any());
        AssertNoErrors();
    }

    [Fact]
    public void TheHudShowsTheLevelClockScoreAndTrayAndItsSkipButtonEndsTheIntro()
    {
        // The handler is kept in a variable so the same delegate instance can be removed after the
        // click.
        int skips = 0;
        System.Action skipped = () => skips++;
        TMLevel.OnIntroSkip += skipped;
        Play("1_1");
        Assert.True(Loop.RunUntil(() => _timelines.Contains("Intro")), Log());
        HUD hud = HUD.Instance;
        HUD.HudElements h = hud.CurrentHUD;
        // These are the level label, number and name the HUD shows for level 1_1.
        Assert.Equal(new[] { "Level", "1", "Louisiana studio" }, new[] { h.levelText.text, h.levelNumber.text, h.levelName.text });
        Assert.True(h.gameMode.activeSelf && !h.shopMode.activeSelf && hud.skipBtn.gameObject.activeSelf);

        Loop.Click(hud.skipBtn.gameObject);
        TMLevel.OnIntroSkip -= skipped;
        // The skip raised OnIntroSkip exactly once, switched to Gameplay and hid the skip button.
        Assert.True(skips == 1 && _timelines.Last() == "Gameplay" && !hud.skipBtn.gameObject.activeSelf);
        hud.UpdateState(); // again, as the mid-level overlay does
        Loop.Run(0.5f); // half of the day of 1 s, in its last 20 s
        Assert.True(h.timerAnimator.GetCurrentAnimatorStateInfo(0).IsName("HudClockBlinking"));
        // Half of a 1 s day leaves the clock counter half filled. The precision argument 1
        // compares the two values rounded to one decimal place.
        Assert.Equal(0.5f, GameObject.Find("ClockCounter").GetComponent<Image>().fillAmount, 1);
        // The score is set directly. The bar is checked only after the coffee click, by which time
        // it must read 150.
        TMLevel.Instance.Score = 150;
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Assert.True(Loop.RunUntil(() => h.inventory[0].itemId == "coffee"), Log());
        Assert.True(h.scoreBar.Value == 150f && h.inventory[0].GetComponent<Image>().sprite != null);
        Loop.Run(5f); // the clock hides 5 s after the day's end, once
        Assert.True(h.timerAnimator.GetCurrentAnimatorStateInfo(0).IsName("HudClockHide"));
        // Assert.Single shows that the clock is hidden once only, although 5 s of frames ran after
        // the day ended.
        Assert.Single(Loop.Log, l => l == "Log: HIDE CLOCK");
        AssertNoErrors();
    }

    [Fact]
    public void PresentersAnimateToTheNumberGivenAndTheClockCountsDown()
    {
        NumberPresenter number = null;
        AlphaPresenter alpha = null;
        ClockPresenter clock = null;
        // The presenters are created in the scene's setup callback. The clock is set to show
        // minutes, start at 90 s and run on its own.
        LoadScene("Presenters", () =>
        {
            number = new GameObject("Score").AddComponent<Text>().gameObject.AddComponent<NumberPresenter>();
            alpha = new GameObject("Glow").AddComponent<Image>().gameObject.AddComponent<AlphaPresenter>();
            clock = new GameObject("Clock").AddComponent<Text>().gameObject.AddComponent<ClockPresenter>();
            (clock.showMinutes, clock.initTimeInSeconds, clock.autoplay) = (true, 90, true);
        });
        // The value goes up to 40 and then down to 25, so both directions of the animation are
        // checked.
        foreach (int n in new[] { 40, 25 })
        {
            number.ChangeNumber(n);
            alpha.ChangeNumber(n);
            Loop.Run(2.5f);
            Assert.Equal(n.ToString(), number.GetComponent<Text>().text);
            // After 2.5 s the animation has finished: the shown text, realValue and
            // GetUpdatedValue all equal the target.
            Assert.Equal((n, n), (number.realValue, number.GetUpdatedValue()));
            // AlphaPresenter maps the number to alpha as n / 100; for example 40 gives 0.40 and 25
            // gives 0.25, compared to two decimal places.
            Assert.Equal(n / 100f, alpha.GetComponent<Image>().color.a, 2);
        }
        // With showMinutes the text is minutes:seconds, so 84 s left reads 1:24.
        Assert.Equal("1:24", clock.GetComponent<Text>().text);
        clock.DecreaseTime(30);
        Loop.Run(2.1f);
        // DecreaseTime removes time without stopping the clock: IsPlaying is still true
        // afterwards.
        Assert.True(clock.GetComponent<Text>().text == "0:53" && clock.IsPlaying());
        AssertNoErrors();
    }

    [Fact]
    public void RepeatedActionsScoreAComboWhoseBonusLabelsAndCoinsShowOneAfterAnother()
    {
        var bonuses = new List<string>();
        // Each bonus is recorded as "type count".
        BonusManagerV2Ev onBonus = (type, count, text) => bonuses.Add(type + " " + count);
        BonusManagerV2.OnBonus += onBonus;
        Play("1_1");
        Assert.True(Loop.RunUntil(() => _timelines.Contains("Gameplay")), Log());
        Action wait = Create("actionWait"), empty = Create("actionEmpty");
        var combo = GameObject.Find("Meggie").AddComponent<ComboInARow>();
        // The combo is initialised with the wait action; the sequence below tests which other
        // actions keep the combo going.
        combo.Init(wait);
        int score = TMLevel.Instance.Score;
        // With an actionEmpty between two waits the combo still counts 2 and then 3, so the empty
        // action does not break it.
        foreach (Action a in new[] { wait, empty, wait }) combo.AddToCombo(a);
        BonusManagerV2.OnBonus -= onBonus;
        // The second and third actions in a row add 20 and 30 points.
        Assert.Equal(score + 20 + 30, TMLevel.Instance.Score);
        Assert.Equal(new[] { "XInARow 2", "XInARow 3" }, bonuses);
        Loop.Step();
        Transform panel = GameObject.Find("BubbleCanvas/Panel").transform, fill = HUD.Instance.CurrentHUD.scoreBar.Fill.transform;
        // One step after scoring, the panel holds only the first bonus label, and a
        // ProgressBarIncome coin sits on the score bar fill.
        Assert.True(panel.childCount == 1 && fill.GetChild(0).GetComponent<ProgressBarIncome>());
        Loop.Run(1f);
        // After another second the second label has joined the first, so the labels appear one
        // after the other.
        Assert.Equal(2, panel.childCount);

        combo.AddToCombo(Create("actionPlaySound"));
        // A different action type (actionPlaySound) resets the count to 1.
        Assert.Equal(1, combo.comboCount);
        Loop.Run(3.1f);
        // After 3.1 s the combo component has been destroyed, and every label and coin has been
        // removed.
        Assert.True(combo == null && panel.childCount == 0 && fill.childCount == 0);
        AssertNoErrors();
    }

    [Fact]
    public void TheLevelCompleteScreenFillsItsBarWhileTimeStandsSavesStarsTokensAndDiamondAndTriesAgain()
    {
        TMUIManager ui = Play("1_1", true);
        Serve();
        Assert.True(Loop.RunUntil(() => ui.fsm.ActiveStateName == "LevelComplete"), Log());
        var menu = (LevelComplete)ui.CurrentMenu;
        int score = TMLevel.Instance.Score;
        // The score here is at least 240. Time is stopped (timeScale 0) while the screen is shown,
        // and the tokens counter starts at 0.
        Assert.True(score >= 240 && Time.timeScale == 0f && menu.tokensAmount.text == "0");
        Assert.True(menu.completeTitle.activeSelf && !menu.failedTitle.activeSelf && menu.normalButtonSet.activeSelf);
        Assert.True(HUD.Instance.CurrentHUD.diamond.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("icon_PopIn_hud"));

        // The top range is saved before the fill. The bar stretches this range while it fills to a
        // score above it, and the value must be restored afterwards.
        float top = menu.progressBar.Ranges[3];
        // Four seconds are run with timeScale at 0, so the bar's fill has to progress while game
        // time stands still.
        Loop.Run(4f);
        Assert.NotNull(menu.completeTitle.GetComponent<Image>().sprite);
        Assert.Equal(score, menu.progressBar.Value);
        Assert.True(score > top && menu.progressBar.Ranges[3] == top); // the top range stretched for the fill is given back
        Assert.True(menu.progressBar.Points.All(p => p.CompleteState) && menu.tokensIcon.CompleteState && menu.challengeIcon.CompleteState);
        Assert.Equal("300", menu.tokensAmount.text);
        var profile = (TMPlayerData)PlayerProfile.Data;
        // The saved profile records 3 stars, the score and the diamond for chapter 1 level 1,
        // money 300, premium 1 and 1_1 as the last level played.
        Assert.Equal((3, score, true, 300, 1, "1_1"), (profile[1][1].stars, profile[1][1].score, profile[1][1].diamond, profile.money, profile.premium, profile.lastLevel));
        Assert.Equal(score, profile.Achievements.Single(a => a.id == "achi_total_score").progress);
        // The saved profile string for the profile "Ann" in PlayerPrefs contains premium="1".
        Assert.Contains("premium=\"1\"", PlayerPrefs.GetString("PlayerProfile_Ann"));

        menu.TryAgain();
        // TryAgain replays the level: after Intro, Gameplay and Outro, a fourth timeline starts.
        Assert.True(Loop.RunUntil(() => _timelines.Count == 4), Log());
        // The fourth timeline is Intro, time runs again and isTryAgainNoShop is false.
        Assert.True(_timelines[3] == "Intro" && Time.timeScale == 1f && !ui.isTryAgainNoShop);
        AssertNoErrors();
    }

    [Fact]
    public void PopUpsShowTheStarsTheChapterIntroAStreamedImageAndTheDayEndEachForItsTime()
    {
        Play("1_1");
        Assert.True(Loop.RunUntil(() => _timelines.Contains("Intro")), Log());
        Transform pop = Object.FindObjectOfType<PopUp>().transform;
        // All four pop-ups are children of the single PopUp object, found by name.
        GameObject star = pop.Find("Star").gameObject, intro = pop.Find("ChapterIntro").gameObject, stream = pop.Find("Streaming").gameObject, day = pop.Find("DayEnd").gameObject;
        TMLevel.Instance.Score = 100;
        // A score of 100 shows the one-star text, and 250 changes it to three stars.
        Assert.True(star.activeSelf && star.GetComponent<Text>().text == "1 star!");
        TMLevel.Instance.Score = 250;
        Assert.Equal("3 stars!", star.GetComponent<Text>().text);

        // The two splash actions open the chapter intro and the streamed image together.
        Create("actionSplash");
        Create("actionSplashStreet");
        Loop.Step();
        Assert.True(intro.activeSelf && intro.GetComponentsInChildren<Image>().All(i => i.sprite != null));
        Assert.True(stream.GetComponent<Image>().sprite != null && stream.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Pop"));
        Loop.Run(2.1f);
        // After 2.1 s the star pop-up is hidden, while the other two are still shown.
        Assert.True(!star.activeSelf && stream.activeSelf && intro.activeSelf);
        Loop.Run(0.6f);
        // About 0.6 s later the streamed image is hidden, but the chapter intro stays.
        Assert.True(!stream.activeSelf && intro.activeSelf);
        Assert.True(Loop.RunUntil(() => day.activeSelf), Log());
        // The day end pop-up replaces the chapter intro.
        Assert.False(intro.activeSelf);
        Assert.True(Loop.RunUntil(() => !day.activeSelf, 2.1f), Log());
        AssertNoErrors();
    }
}
