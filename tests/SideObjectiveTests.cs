// Side objectives (J48) and the objective NPCs (J49): each kind is added by a level whose SideObjective row names it
// (levels 9_x, 8_x, 6_x, 5_x of the data), and driven by the player's clicks on level 1_1's scene.
using System.Linq;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SideObjectiveTests : WorldTest, System.IDisposable
{
    private int _ends;
    private string _endSound;

    public SideObjectiveTests() { SideObjective.OnSideObjectiveEnd += OnEnd; }

    // The sound the objective's end plays, read before another sound takes its source
    private void OnEnd()
    {
        _ends++;
        _endSound = Object.FindObjectsOfType<AudioSource>().Select(a => a.name).LastOrDefault(n => n.StartsWith("SideObjective"));
    }

    public new void Dispose()
    {
        SideObjective.OnSideObjectiveEnd -= OnEnd;
        TMInitManager.ActivatePlayMode();
        if (PlayerProfile.Data != null) PlayerProfile.Instance.DeleteProfile(PlayerProfile.Data.ProfileName);
        base.Dispose();
    }

    private static string Log() { return string.Join("\n", Loop.Log); }

    private static GameObject Find(string name) { return GameObject.Find(name); }

    private static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    // Level content the kinds listen to, as the scenes would hold it: a second counter and register, the hidden mouse,
    // the coffee machine's stocker, the counter's progress bar and dirt states.
    private static void Extras()
    {
        Transform location = Find(LevelScene.Name).transform;
        LevelScene.Station("Counter2", "Counter", "counterOpen", 2, 2, location);
        LevelScene.Station("CashRegister2", "CashQueue", "registerOpen", -6, 2, location);
        GameObject mouse = Child("Mouse", location);
        mouse.AddComponent<SpriteRenderer>();
        mouse.AddComponent<BoxCollider2D>();
        mouse.AddComponent<HiddenObject>();
        mouse.SetActive(false);
        Usable coffee = Station("CoffeeMachine");
        var stocker = coffee.gameObject.AddComponent<Stocker>();
        stocker.stockerItems = new[] { coffee.GetComponentInChildren<SlotItem>() };
        stocker.maxItemsAmount = stocker.stockerCount = 2;
        Usable counter = Station("Counter");
        counter.gameObject.AddComponent<BoxCollider2D>();
        var bar = Child("ProgressBar", counter.transform).AddComponent<FillCounter>();
        bar.fill = Child("Fill", bar.transform).AddComponent<SpriteRenderer>().transform;
        Transform sprites = Child("Sprites", counter.transform).transform;
        Child("1", sprites).AddComponent<SpriteRenderer>();
        Child("2", sprites).AddComponent<SpriteRenderer>();
        Child("States", counter.transform);
        counter.usableStateFSM.AddTransition("counterBrewing", "onComplete", "counterOpen").AddTransition("tableDirty", "OnService", "counterOpen");
    }

    private static Usable Station(string name) { return Find(name).GetComponent<Usable>(); }

    private static SideObjective Play(string level, System.Action scene = null)
    {
        Boot();
        LevelScene.Add();
        OnSceneLoaded(LevelScene.Name, () => { Extras(); if (scene != null) scene(); });
        OnSceneLoaded("Hud", () =>
        {
            foreach (InventorySlot s in Object.FindObjectsOfType<InventorySlot>()) s.GetComponent<Button>().onClick.AddListener(s.OnClick);
            HUD.HudElements h = Object.FindObjectOfType<HUD>().horizontal;
            h.mouse = Child("Mouse", h.root.transform);
            h.diamond = Child("Diamond", h.root.transform);
            h.diamond.AddComponent<Image>();
            h.diamond.AddComponent<Animator>();
            Child("Gem", h.diamond.transform).AddComponent<Image>();
            foreach (string icon in new[] { "SideObjectiveCompleted", "SideObjectiveFailed" }) Find("HUD").transform.Find("SideObjective/" + icon).gameObject.SetActive(false);
        });
        Loop.Register("Prefabs/Actors/Kid", Resources.Load("Prefabs/Actors/Customer"));
        foreach (string clip in "idle walk_n walk_e walk_s walk_w order_n order_e order_s order_w".Split())
            Loop.Register("Prefabs/Actors/Animator/Kid/" + clip, Resources.Load("Prefabs/Actors/Animator/Customer/" + clip));
        PlayerProfile.Instance.CreateProfile("Sue");
        PlayerProfile.Instance.SelectProfile("Sue");
        AchievementManager.Instance.UpdateProfileAchievementData(PlayerProfile.Data);
        PlayerProfile.Data.introWatched = true;
        TMInitManager.currentLevel = level;
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        LevelScene.UIManager();
        SideObjective so = null;
        Assert.True(Loop.RunUntil(() => (so = Object.FindObjectOfType<SideObjective>()) != null && so.isActive), Log());
        return so;
    }

    private static Inventory Tray { get { return Find("Meggie").GetComponent<Inventory>(); } }

    private static ActionRequireItem[] Orders(int count)
    {
        ActionRequireItem[] a = null;
        Assert.True(Loop.RunUntil(() => (a = Object.FindObjectsOfType<ActionRequireItem>().Where(r => r.IsActionFired()).ToArray()).Length == count), Log());
        return a;
    }

    private static void Pick(int count)
    {
        for (int i = 0; i < count; i++) Loop.Click(Find("CoffeeMachine"));
        Assert.True(Loop.RunUntil(() => Tray.items.Count == count), Log());
    }

    // The player serves the customers who ordered: picks their coffees, delivers them, takes their pay.
    private static void Serve(int customers = 1, bool pay = true)
    {
        ActionRequireItem[] orders = Orders(customers);
        Pick(orders.Sum(o => o.RecentRequireItemList.Count));
        GameObject[] served = orders.Select(o => o.gameObject).ToArray();
        foreach (GameObject c in served) Loop.Click(c);
        if (!pay) return;
        Assert.True(Loop.RunUntil(() => served.All(c => c.GetComponent<ActionSimple>() != null && c.GetComponent<ActionSimple>().IsActionFired())), Log());
        Loop.Click(Find("CashRegister"));
        Assert.True(Loop.RunUntil(() => served.All(c => c == null)), Log());
    }

    private static void Drive(string how)
    {
        switch (how)
        {
            case "serve": Serve(); break;
            case "two": Serve(2); break;
            case "mouse": GameObject m = Find("Mouse"); Loop.Click(m); Loop.Run(1); Assert.False(m.activeSelf); break;
            case "wait": Loop.Run(90); break;
            case "pick": Pick(2); break;
            case "throw": Pick(1); Loop.Click(Find("ItemSlot_0")); Loop.Step(); break;
        }
    }

    private static bool Shown(string name) { return Find("HUD").transform.Find("SideObjective/" + name).gameObject.activeSelf; }

    [Fact]
    public void TheLevelsSideObjectiveShowsItsTaskCountsTheServedCustomerAndPaysItsReward()
    {
        SideObjective so = Play("9_1");
        Assert.IsType<SideObjectieFire>(so);
        Transform gui = Find("HUD").transform.Find("SideObjective");
        Assert.Equal("Objective 9_1", gui.Find("TaskPanel/TaskLabel").GetComponent<Text>().text);
        Assert.True(Loop.RunUntil(() => gui.Find("SideObjectiveIcon").GetComponent<Image>().sprite != null));
        Image fill = gui.Find("Obj_01/Fill").GetComponent<Image>();
        Assert.Equal(0, fill.fillAmount);

        Orders(1);
        Assert.Equal(1, fill.fillAmount);
        Assert.True(so.sideObjectiveInfo.sideObjectiveCompleted && Shown("SideObjectiveCompleted") && !Shown("SideObjectiveIcon"));
        Assert.Equal(50, TMLevel.Instance.Score);
        Assert.Equal("SideObjectiveComplete", _endSound);
        Assert.Equal(1, _ends);
        Serve();

        Assert.True(Loop.RunUntil(() => TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Outro), Log());
        Loop.Run(5);
        Animator bar = gui.Find("TaskPanel").GetComponent<Animator>();
        Assert.True(bar.GetCurrentAnimatorStateInfo(0).IsName("barHide"));
        Loop.Click(gui.Find("SmallInfo").gameObject);
        Assert.True(bar.GetCurrentAnimatorStateInfo(0).IsName("barHide"));
        Assert.True(Loop.RunUntil(() => TMLevel.Instance.hasLevelEnded), Log());
        Assert.True(((TMPlayerData)PlayerProfile.Data)[9][1].diamond);
        Assert.Equal(1, _ends);
        AssertNoErrors();
    }

    // Each event of the kind's action (matching #param in the #sheetParam entry) counts one until #timesToService.
    [Theory]
    [InlineData("1_1", "serve"), InlineData("9_2", "serve"), InlineData("9_3", "serve"), InlineData("9_4", "serve"), InlineData("9_5", "serve")]
    [InlineData("9_8", "serve"), InlineData("9_9", "serve"), InlineData("8_5", "serve"), InlineData("8_1", "mouse"), InlineData("8_9", "serve")]
    public void CountingKindsCompleteOnTheEventsTheyCount(string level, string how)
    {
        SideObjective so = Play(level);
        Drive(how);
        Assert.True(so.sideObjectiveInfo.sideObjectiveCompleted && Shown("SideObjectiveCompleted"), level + " " + so.sideObjectiveInfo.counter + "\n" + Log());
        AssertNoErrors();
    }

    // Amounts carried by the events (items served at once, tips, distance walked) add up to #timesToService or #param.
    [Theory]
    [InlineData("9_6", 2), InlineData("9_7", 220), InlineData("9_10", 3)]
    public void AmountKindsCompleteWhenTheirSumIsReached(string level, int atLeast)
    {
        SideObjective so = Play(level);
        Serve();
        Assert.True(so.sideObjectiveInfo.sideObjectiveCompleted && so.sideObjectiveInfo.counter >= atLeast, level + " " + so.sideObjectiveInfo.counter);
        AssertNoErrors();
    }

    // Two customers served in a row: the same actor twice (ServiceInRow), two deliveries within the combo time (ComboInARow, CleanTables).
    [Theory]
    [InlineData("8_2"), InlineData("8_3"), InlineData("8_4")]
    public void InARowKindsCompleteOnConsecutiveServices(string level)
    {
        SideObjective so = Play(level);
        Serve(2);
        Assert.True(so.sideObjectiveInfo.sideObjectiveCompleted, level + " " + so.sideObjectiveInfo.counter + "\n" + Log());
        AssertNoErrors();
    }

    // With a #time, each count expires that many seconds after its event, whichever of the #param values it matched.
    [Fact]
    public void ATimedKindLosesEachCountAfterItsTime()
    {
        SideObjective so = Play("8_8");
        Image fill = Find("HUD").transform.Find("SideObjective/Obj_01/Fill").GetComponent<Image>();
        Orders(1);
        Assert.Equal(0.5f, fill.fillAmount);
        Loop.Run(3.5f);
        Assert.Equal(0, so.sideObjectiveInfo.counter);
        Assert.Equal(0, fill.fillAmount);
        Assert.False(so.sideObjectiveInfo.sideObjectiveCompleted);
    }

    // The progress circle follows the station's progress bar; the bar's completion counts.
    [Fact]
    public void TheProgressCircleFollowsTheBarAndCompletesWithIt()
    {
        SideObjective so = Play("8_6", () => Station("Counter").usableStateFSM.AddTransition("counterOpen", "OnComplete", "counterBrewing"));
        Image fill = Find("HUD").transform.Find("SideObjective/Obj_01/Fill").GetComponent<Image>();
        Serve(1, false);
        Assert.True(Loop.RunUntil(() => fill.fillAmount > 0.3f && fill.fillAmount < 0.7f), Log());
        Assert.True(Loop.RunUntil(() => so.sideObjectiveInfo.sideObjectiveCompleted, 5), Log());
        AssertNoErrors();
    }

    // Negatives start kept; the one event they forbid breaks them: fail sound, failed icon, no reward at the level's end.
    [Theory]
    [InlineData("6_1", "serve"), InlineData("6_2", "serve"), InlineData("6_3", "serve"), InlineData("6_4", "serve"), InlineData("6_5", "serve")]
    [InlineData("6_6", "wait"), InlineData("6_7", "wait"), InlineData("6_8", "wait"), InlineData("6_9", "serve"), InlineData("6_10", "throw")]
    [InlineData("5_1", "pick"), InlineData("5_2", "serve"), InlineData("5_3", "stock"), InlineData("5_4", "wait"), InlineData("5_5", "dirty")]
    [InlineData("5_6", "stock"), InlineData("5_7", "wait")]
    public void NegativeKindsFailOnTheEventTheyForbid(string level, string how)
    {
        SideObjective so = Play(level, () =>
        {
            if (how == "stock") Station("CoffeeMachine").usableStateFSM.startState = "coffeeStock";
            if (how == "dirty") Station("Counter").usableStateFSM.AddTransition("counterOpen", "OnComplete", "tableDirty");
        });
        Drive(how == "dirty" ? "serve" : how == "stock" ? "pick" : how);
        if (how == "stock") Loop.Run(4);
        Assert.True(!so.isActive && !so.sideObjectiveInfo.sideObjectiveCompleted && Shown("SideObjectiveFailed"), level + " " + so.sideObjectiveInfo.counter + "\n" + Log());
        Assert.Equal("SideObjectiveFail", _endSound);
        AssertNoErrors();
    }

    // At the level's end an objective still kept (a negative never broken) pays its reward; one still undone fails.
    // PointsByMood keeps the customers' pay when their satisfaction is under #param (5_9 scores 250 less than 5_8).
    [Theory]
    [InlineData("5_8", true, 320), InlineData("5_9", true, 70), InlineData("8_7", false, 270)]
    public void AtTheLevelsEndAKeptObjectivePaysAndAnUndoneOneFails(string level, bool kept, int score)
    {
        SideObjective so = Play(level);
        Serve();
        Assert.True(Loop.RunUntil(() => TMLevel.Instance.hasLevelEnded), Log());
        Assert.Equal(score, TMLevel.Instance.Score);
        Assert.Equal(kept, so.sideObjectiveInfo.sideObjectiveCompleted && Shown("SideObjectiveCompleted"));
        Assert.Equal(!kept, Shown("SideObjectiveFailed"));
        AssertNoErrors();
    }

    // Failing a challenge's objective ends the level at once, failed.
    [Fact]
    public void FailingAChallengesObjectiveEndsTheLevel()
    {
        SideObjective so = Play("5_11");
        Assert.True(TMLevel.Instance.isChallenge);
        Assert.True(Loop.RunUntil(() => !so.isActive, 4), Log());
        Assert.True(TMLevel.Instance.hasLevelEnded && TMUIManager.Instance.fsm.ActiveStateName == "LevelComplete");
        Assert.False(((TMPlayerData)PlayerProfile.Data)[5][11].diamond);
        AssertNoErrors();
    }

    // The modifier changes a game rule for its level only, and is neither kept nor failed.
    [Fact]
    public void TheModifierSetsAGameRuleForItsLevelOnly()
    {
        SideObjective so = Play("5_10");
        Assert.False(TMGameConsts.useGracePeriod);
        Serve();
        Assert.True(Loop.RunUntil(() => TMLevel.Instance.hasLevelEnded), Log());
        Assert.False(Shown("SideObjectiveCompleted") || Shown("SideObjectiveFailed"));
        Loop.Reset(true);
        Assert.True(TMGameConsts.useGracePeriod);
    }
}
