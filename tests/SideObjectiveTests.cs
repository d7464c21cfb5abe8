// Side objectives and objective NPCs: each kind is added by a level of its own (9_x to 4_x, in level 1_1's
// scene) whose SideObjective row names it, and driven by the player's clicks.
using System.Linq;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SideObjectiveTests : WorldTest, System.IDisposable
{
    private int _inits;
    private string _endSound;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test's counters start at zero. The static
    /// events are unsubscribed in Dispose so one test's handlers never count another's.
    /// </summary>
    public SideObjectiveTests()
    {
        SideObjective.OnSideObjectiveInit += OnInit;
        SideObjective.OnSideObjectiveEnd += OnEnd;
    }

    private void OnInit() { _inits++; }

    // The sound the objective's end plays, read before another sound takes its source
    private void OnEnd() { _endSound = Object.FindObjectsOfType<AudioSource>().Select(a => a.name).LastOrDefault(n => n.StartsWith("SideObjective")); }

    /// <summary>
    /// Because this class lists IDisposable again, the interface call lands here even though this
    /// method hides the base one. The handlers are removed first, then the base cleanup runs.
    /// </summary>
    public new void Dispose()
    {
        SideObjective.OnSideObjectiveInit -= OnInit;
        SideObjective.OnSideObjectiveEnd -= OnEnd;
        base.Dispose();
    }

    /// <summary>
    /// On timeout the assertion fails with the log as its message.
    /// </summary>
    private static void Until(System.Func<bool> condition, float seconds = 60) { Assert.True(Loop.RunUntil(condition, seconds), Log()); }

    private static GameObject Find(string name) { return GameObject.Find(name); }

    private static Usable Station(string name) { return Find(name).GetComponent<Usable>(); }

    private static T Add<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    private static void Fsm(string start, params string[] transitions)
    {
        PlayMakerFSM fsm = Loop.Prefab("Prefabs/ActionFSM/" + start + "FSM", f => f.AddComponent<PlayMakerFSM>().startState = start).GetComponent<PlayMakerFSM>();
        // Each transition is written "event target", split on whitespace.
        foreach (string t in transitions) fsm.AddTransition(start, t.Split()[0], t.Split()[1]);
    }

    private static SlotItem Slot(GameObject go, string item, string category)
    {
        SlotItem slot = go.AddComponent<SlotItem>();
        slot.itemId = item;
        slot.category = category;
        slot.spriteRenderer = go.AddComponent<SpriteRenderer>();
        return slot;
    }

    // What the kinds listen to, as the scenes would hold it: a second counter and register, the hidden mouse, the coffee
    // machine's stocker, the counter's progress bar and dirt, a hat picked once, a door, a lamp; the tray slots' buttons.
    private static void Extras(string how)
    {
        Transform location = Find(LevelScene.Name).transform;
        LevelScene.Station("Counter2", "Counter", "counterOpen", 2, 2, location);
        LevelScene.Station("CashRegister2", "CashQueue", "registerOpen", -6, 2, location);
        LevelScene.Station("Door", "Door", "doorPackage", -6, -2, location);
        Add<Transform>("Lamp", location);
        GameObject mouse = Add<BoxCollider2D>("Mouse", location).gameObject;
        mouse.AddComponent<SpriteRenderer>();
        mouse.AddComponent<HiddenObject>();
        // The mouse starts inactive; the "mouse" drive expects it inactive again after the click.
        mouse.SetActive(false);
        Slot(LevelScene.Station("Hat", "Hat", "hatReady", 4, -2, location).gameObject, "hat", "").gameObject.AddComponent<BoxCollider2D>();
        Usable coffee = Station("CoffeeMachine"), counter = Station("Counter");
        var stocker = coffee.gameObject.AddComponent<Stocker>();
        stocker.stockerItems = new[] { coffee.GetComponentInChildren<SlotItem>() };
        // The stocker starts full: two items out of a maximum of two.
        stocker.maxItemsAmount = stocker.stockerCount = 2;
        Slot(Add<Transform>("HotSlot", coffee.transform).gameObject, "coffee", "hot");
        counter.gameObject.AddComponent<BoxCollider2D>();
        FillCounter bar = Add<FillCounter>("ProgressBar", counter.transform);
        bar.fill = Add<SpriteRenderer>("Fill", bar.transform).transform;
        Transform sprites = Add<Transform>("Sprites", counter.transform);
        Add<SpriteRenderer>("1", sprites);
        Add<SpriteRenderer>("2", sprites);
        Add<Transform>("States", counter.transform);
        // The counter returns to open from brewing on onComplete and from dirty on OnService. Only
        // "brew" and "dirty" also get the way into those states.
        counter.usableStateFSM.AddTransition("counterBrewing", "onComplete", "counterOpen").AddTransition("tableDirty", "OnService", "counterOpen");
        if (how == "brew" || how == "dirty") counter.usableStateFSM.AddTransition("counterOpen", "OnComplete", how == "brew" ? "counterBrewing" : "tableDirty");
        if (how == "stock") coffee.usableStateFSM.startState = "coffeeStock";
        // The talking door starts asking and needs two completions, ask to heard to package.
        if (how == "talk") Station("Door").usableStateFSM.AddTransition("doorAsk", "OnComplete", "doorHeard").AddTransition("doorHeard", "OnComplete", "doorPackage").startState = "doorAsk";
    }

    private static SideObjective Play(string level, string how = null)
    {
        Boot();
        LevelScene.Add();
        // Extras runs when the level scene loads, so the kinds find these objects when the level
        // starts.
        OnSceneLoaded(LevelScene.Name, () => Extras(how));
        OnSceneLoaded("Hud", () =>
        {
            // The inventory slot buttons get their click handler; the "throw" drive clicks
            // ItemSlot_0.
            foreach (InventorySlot s in Object.FindObjectsOfType<InventorySlot>()) s.GetComponent<Button>().onClick.AddListener(s.OnClick);
            HUD.HudElements h = Object.FindObjectOfType<HUD>().horizontal;
            h.mouse = Add<Transform>("Mouse", h.root.transform).gameObject;
            h.diamond = Add<Animator>("Diamond", h.root.transform).gameObject;
            h.diamond.AddComponent<Image>();
            Add<Image>("Gem", h.diamond.transform);
            // Both end icons start hidden, so Shown reports only what the objective turned on.
            foreach (string icon in new[] { "SideObjectiveCompleted", "SideObjectiveFailed" }) Find("HUD").transform.Find("SideObjective/" + icon).gameObject.SetActive(false);
        });
        Fsm("actionCourier", "onService actionLeave", "onTimeout actionFail");
        Fsm("actionTalk", "onTimeout actionForce");
        Fsm("actionForce", "onTimeout actionBye");
        Loop.Prefab("Prefabs/BubbleSpeech/BubbleSpeechText", b =>
        {
            b.AddComponent<RectTransform>();
            b.AddComponent<BubbleSpeechPrefab>().text = Add<Text>("Text", b.transform);
            Add<RectTransform>("Tip", b.transform);
        });
        // The Kid actor reuses the Customer prefab and its clips under the Kid paths.
        Loop.Register("Prefabs/Actors/Kid", Resources.Load("Prefabs/Actors/Customer"));
        foreach (string clip in "idle walk_n walk_e walk_s walk_w order_n order_e order_s order_w".Split())
            Loop.Register("Prefabs/Actors/Animator/Kid/" + clip, Resources.Load("Prefabs/Actors/Animator/Customer/" + clip));
        // The quest customer's emot is "question", so that clip must exist.
        Loop.Register("Prefabs/Actors/Animator/Customer/question", new AnimationClip { name = "question" });
        PlayerProfile.Instance.CreateProfile("Sue");
        PlayerProfile.Instance.SelectProfile("Sue");
        PlayerProfile.Data.introWatched = true;
        TMInitManager.currentLevel = level;
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        LevelScene.UIManager();
        SideObjective so = null;
        // The objective is found and assigned inside the condition; the wait ends only once it is
        // active.
        Until(() => (so = Object.FindObjectOfType<SideObjective>()) != null && so.isActive);
        return so;
    }

    private static Inventory Tray { get { return Find("Meggie").GetComponent<Inventory>(); } }

    private static ActionRequireItem[] Orders(int count)
    {
        ActionRequireItem[] a = null;
        // Only orders already fired count, and the wait ends on exactly that many.
        Until(() => (a = Object.FindObjectsOfType<ActionRequireItem>().Where(r => r.IsActionFired()).ToArray()).Length == count);
        return a;
    }

    private static void Pick(int count, string station = "CoffeeMachine")
    {
        for (int i = 0; i < count; i++) Loop.Click(Find(station));
        Until(() => Tray.items.Count == count);
    }

    // The player serves the customers who ordered: picks their coffees, delivers them, takes their pay.
    private static void Serve(int customers = 1, bool pay = true)
    {
        ActionRequireItem[] orders = Orders(customers);
        // One coffee is picked for every item the orders require, summed over all of them.
        Pick(orders.Sum(o => o.RecentRequireItemList.Count));
        GameObject[] served = orders.Select(o => o.gameObject).ToArray();
        foreach (GameObject c in served) Loop.Click(c);
        // Without pay, the customers stay served but unpaid; "brew" relies on that.
        if (!pay) return;
        Until(() => served.All(c => c.GetComponent<ActionSimple>() != null && c.GetComponent<ActionSimple>().IsActionFired()));
        Loop.Click(Find("CashRegister"));
        // Paid customers are destroyed, and destroyed objects compare equal to null.
        Until(() => served.All(c => c == null));
    }

    private static Image Fill { get { return Find("HUD").transform.Find("SideObjective/Obj_01/Fill").GetComponent<Image>(); } }

    private static bool Said(string line) { return Object.FindObjectsOfType<Text>().Any(t => t.text == line); }

    private static void Drive(string how)
    {
        switch (how)
        {
            case "two": Serve(2); break;
            // Ninety seconds lets countdown kinds run out.
            case "wait": Loop.Run(90); break;
            case "pick": case "stock": Pick(2); Loop.Run(4); break;
            case "throw": Pick(1); Loop.Click(Find("ItemSlot_0")); Loop.Step(); break;
            // Serving a customer and then taking the hat counts each item of the level once.
            case "all": Serve(); Pick(1, "Hat"); break;
            case "door": Loop.Run(8); Loop.Click(Find("Door")); Loop.Run(2); break;
            case "talk":
                Until(() => Said("Open the counter!"));
                Loop.Click(Find("Door"));
                Until(() => Said("What now?"));
                Until(() => Station("Door").usableStateFSM.ActiveStateName == "doorPackage");
                Loop.Run(3);
                break;
            // The wait ends with the counter's progress bar about half full, between 0.3 and 0.7.
            case "brew": Serve(1, false); Until(() => Fill.fillAmount > 0.3f && Fill.fillAmount < 0.7f); Loop.Run(2); break;
            case "mouse": GameObject m = Find("Mouse"); Loop.Click(m); Loop.Run(1); Assert.False(m.activeSelf); break;
            default: Serve(); break;
        }
    }

    private static bool Shown(string name) { return Find("HUD").transform.Find("SideObjective/" + name).gameObject.activeSelf; }

    private void Completes(string level, string how = null)
    {
        SideObjective so = Play(level, how);
        Drive(how);
        // The failure message carries the level, the counter and the log.
        Assert.True(so.sideObjectiveInfo.sideObjectiveCompleted && Shown("SideObjectiveCompleted") && _endSound == "SideObjectiveComplete", level + " " + so.sideObjectiveInfo.counter + "\n" + Log());
        // The init event must fire exactly once per level.
        Assert.Equal(1, _inits);
        AssertNoErrors();
    }

    [Fact]
    public void TheLevelsObjectiveShowsItsTaskCountsTheCustomerAndPaysItsReward()
    {
        SideObjective so = Play("9_1");
        Assert.IsType<SideObjectieFire>(so);
        Transform gui = Find("HUD").transform.Find("SideObjective");
        Assert.Equal("Objective 9_1", gui.Find("TaskPanel/TaskLabel").GetComponent<Text>().text);
        Until(() => gui.Find("SideObjectiveIcon").GetComponent<Image>().sprite != null);
        Assert.Equal(0, Fill.fillAmount);

        // Level 9_1 completes on the first fired order: the fill goes from 0 to 1.
        Orders(1);
        Assert.Equal(1, Fill.fillAmount);
        Assert.True(so.sideObjectiveInfo.sideObjectiveCompleted && Shown("SideObjectiveCompleted") && !Shown("SideObjectiveIcon"));
        // 50 is the objective's reward, paid before any service.
        Assert.Equal(50, TMLevel.Instance.Score);
        Assert.Equal("SideObjectiveComplete", _endSound);
        Assert.True(Find("Diamond").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("icon_PopIn_hud"));
        Serve();

        // the panel hides at the outro and no longer answers clicks
        Until(() => TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Outro);
        Loop.Run(5);
        Animator bar = gui.Find("TaskPanel").GetComponent<Animator>();
        Loop.Click(gui.Find("SmallInfo").gameObject);
        Assert.True(bar.GetCurrentAnimatorStateInfo(0).IsName("barHide"));
        Until(() => TMLevel.Instance.hasLevelEnded);
        Assert.True(((TMPlayerData)PlayerProfile.Data)[9][1].diamond);
        AssertNoErrors();
    }

    // Each event of the kind's #action (with a #param value in its #sheetParam entry) counts one until #timesToService;
    // the items of the level each once; the hidden mouse when picked; the progress bar when done; a star in time.
    [Theory]
    [InlineData("1_1", null), InlineData("9_2", null), InlineData("9_3", null), InlineData("9_4", null), InlineData("9_5", null)]
    [InlineData("9_8", null), InlineData("8_5", null), InlineData("8_9", null), InlineData("9_9", "all"), InlineData("8_1", "mouse"), InlineData("8_6", "brew")]
    public void CountingKindsCompleteOnTheEventsTheyCount(string level, string how) { Completes(level, how); }

    // Amounts carried by the events add up: items served at once (9_6), tips (9_7), distance walked (9_10).
    [Theory]
    [InlineData("9_6"), InlineData("9_7"), InlineData("9_10")]
    public void AmountKindsCompleteWhenTheirSumIsReached(string level) { Completes(level); }

    // Consecutive services: the same actor twice (8_4), two deliveries within the combo's time (8_2, 8_3).
    [Theory]
    [InlineData("8_2"), InlineData("8_3"), InlineData("8_4")]
    public void InARowKindsCompleteOnConsecutiveServices(string level) { Completes(level, "two"); }

    // Objective NPCs count: the courier's package taken at the door (4_2), the talker forcing the counter's service (4_3);
    // asked at the door, the player says the level's line and listens, completing the door twice.
    [Theory]
    [InlineData("4_2", "door"), InlineData("4_3", "talk")]
    public void ObjectiveNpcsCountWhenDone(string level, string how) { Completes(level, how); }

    // With a #time, each count expires that many seconds after its event, whichever of the #param values it matched.
    [Fact]
    public void ATimedKindLosesEachCountAfterItsTime()
    {
        SideObjective so = Play("8_8");
        Orders(1);
        // One count fills half the bar, so this kind needs two.
        Assert.Equal(0.5f, Fill.fillAmount);
        // 3.5 seconds is past the count's #time, so the count expires and the bar empties.
        Loop.Run(3.5f);
        Assert.Equal(0, so.sideObjectiveInfo.counter);
        Assert.Equal(0, Fill.fillAmount);
    }

    // Negatives start kept and break on the event they forbid; countdowns break when their meter runs out; objective NPCs
    // break what is left undone (4_1 at the day's end, 4_2 leaving unserved, 4_4 then switching the lamp off).
    [Theory]
    [InlineData("6_1", null), InlineData("6_2", null), InlineData("6_3", null), InlineData("6_4", null), InlineData("6_5", null)]
    [InlineData("6_6", "wait"), InlineData("6_7", "wait"), InlineData("6_8", "wait"), InlineData("6_9", null), InlineData("6_10", "throw")]
    [InlineData("5_1", "pick"), InlineData("5_2", null), InlineData("5_3", "stock"), InlineData("5_4", "wait"), InlineData("5_5", "dirty")]
    [InlineData("5_6", "stock"), InlineData("5_7", "wait"), InlineData("4_1", "wait"), InlineData("4_2", "wait"), InlineData("4_4", "wait")]
    public void KindsFailOnTheEventTheyForbid(string level, string how)
    {
        SideObjective so = Play(level, how);
        Drive(how);
        Assert.True(!so.isActive && !so.sideObjectiveInfo.sideObjectiveCompleted && Shown("SideObjectiveFailed"), level + " " + so.sideObjectiveInfo.counter + "\n" + Log());
        Assert.Equal("SideObjectiveFail", _endSound);
        // Only 4_4 fails by switching the lamp off, which removes the Lamp; the other levels keep
        // it.
        Assert.Equal(level != "4_4", Find("Lamp") != null);
        AssertNoErrors();
    }

    // At the level's end a kept objective pays its reward and an undone one (an unknown kind counts nothing) fails;
    // PointsByMood keeps the pay of customers whose satisfaction is under #param (5_9 scores 250 less than 5_8).
    [Theory]
    [InlineData("5_8", true, 320), InlineData("5_9", true, 70), InlineData("8_7", false, 270)]
    public void AtTheLevelsEndAKeptObjectivePaysAndAnUndoneOneFails(string level, bool kept, int score)
    {
        // 5_8 scores 320 and 5_9 scores 70, so 5_9 pays 250 less.
        SideObjective so = Play(level);
        Serve();
        Until(() => TMLevel.Instance.hasLevelEnded);
        Assert.Equal(score, TMLevel.Instance.Score);
        Assert.Equal(kept, so.sideObjectiveInfo.sideObjectiveCompleted && Shown("SideObjectiveCompleted"));
        Assert.Equal(!kept, Shown("SideObjectiveFailed"));
        AssertNoErrors();
    }

    [Fact]
    public void FailingAChallengesObjectiveEndsTheLevel()
    {
        SideObjective so = Play("5_11");
        // The challenge's objective must fail within four seconds.
        Until(() => !so.isActive, 4);
        Assert.True(TMLevel.Instance.isChallenge && TMLevel.Instance.hasLevelEnded && TMUIManager.Instance.fsm.ActiveStateName == "LevelComplete");
        Assert.False(((TMPlayerData)PlayerProfile.Data)[5][11].diamond);
        AssertNoErrors();
    }

    // The modifier sets a game rule for its level only, and is neither kept nor failed.
    [Fact]
    public void TheModifierSetsAGameRuleForItsLevelOnly()
    {
        Play("5_10");
        Assert.False(TMGameConsts.useGracePeriod);
        Serve();
        Until(() => TMLevel.Instance.hasLevelEnded);
        Assert.False(Shown("SideObjectiveCompleted") || Shown("SideObjectiveFailed"));
        // The game rule only lasts for its level; resetting restores the grace period.
        Loop.Reset(true);
        Assert.True(TMGameConsts.useGracePeriod);
    }

    // A quest customer asks for an item found once in the level; served it, it pays the quest points and the objective counts it.
    [Fact]
    public void AQuestCustomerAsksForTheLevelsItemAndRewardsIt()
    {
        SideObjective so = Play("4_1");
        ActionRequireItem quest = Orders(1)[0];
        Assert.Equal("ActionRequireQuestItem", quest.GetType().Name);
        Assert.Equal(new[] { "hat" }, quest.RecentRequireItemList);
        Assert.Equal("question", quest.aData.emot);
        Pick(1, "Hat");
        Assert.Null(Find("Hat"));
        ActionManager.Instance.CreateAction(ActionManager.Instance["actionOrder_quest"]); // asked again once the hat is on the tray
        quest = Orders(1)[0];
        Assert.Equal(new[] { "hat" }, quest.RecentRequireItemList);
        Loop.Click(quest.gameObject);
        Until(() => so.sideObjectiveInfo.sideObjectiveCompleted);
        Assert.Equal(100 + 20 + 50, TMLevel.Instance.Score); // quest points, quick service, objective
        // Ten more seconds must not undo the completion.
        Loop.Run(10);
        Assert.True(so.sideObjectiveInfo.sideObjectiveCompleted);
        AssertNoErrors();
    }
}
