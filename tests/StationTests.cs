// J32-J37, J40: stations, their states and the player's actions on them, in level 1_1's Gameplay (tests/StationScene.cs).
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static StationScene;

public class StationTests : WorldTest, System.IDisposable
{
    public new void Dispose()
    {
        TMInitManager.ActivatePlayMode();
        if (PlayerProfile.Data != null) PlayerProfile.Instance.DeleteProfile(PlayerProfile.Data.ProfileName);
        base.Dispose();
    }

    private static Inventory Tray { get { return GameObject.Find("Meggie").GetComponent<Inventory>(); } }

    [Fact]
    public void AStationHighlightsOnHoverQueuesItsStatesClickActionBlinkingAndSwapsItsTimedStateOnTimeout()
    {
        Boot();
        Usable sign = null;
        var started = new System.Collections.Generic.List<string>();
        ActionEvHandler onStart = (sender, hash) => { if ((string)hash["usable"] == "Sign") started.Add(((UsableState)sender).id); };
        UsableState.OnStateStartEv += onStart;
        try
        {
            Gameplay("Jo", () =>
            {
                sign = Station("Sign", 3, -3, "tea", "start signOn\nsignOn OnTimeout signOff");
                Go("shadow", sign.transform).AddComponent<SpriteRenderer>().material = new Material(Shader.Find("Sprites/Default")) { name = "Shadow" };
                Station("Broken", -3, -3, "tea", "start noSuchState");
            });
            Until(() => started.Count == 2);
            Assert.Equal(new[] { "signOn", "signOff" }, started);
            Assert.Equal("StateSimple signOff", State(sign));
            Assert.Contains("Warning: Could not create UsableState of type 'noSuchState' (class not found)", Loop.Log);

            SpriteRenderer shadow = sign.transform.Find("shadow").GetComponent<SpriteRenderer>();
            Loop.Hover(sign.gameObject, true);
            Assert.Equal("Highlight", sign.GetUsableSlotItem().spriteRenderer.material.name);
            Loop.Hover(sign.gameObject, false);
            Assert.Equal("Default", sign.GetUsableSlotItem().spriteRenderer.material.name);
            Assert.Equal("Shadow", shadow.material.name);

            Loop.Click(sign.gameObject);
            Assert.Equal("Blinking", sign.GetUsableSlotItem().spriteRenderer.material.name);
            Controllable.ActionChainElement queued = Tray.GetComponent<Controllable>()._actionChain.Single();
            Assert.True(queued.targetUsable == sign && queued.actionData.id == "controllableEmpty");
            Until(() => Tray.GetComponent<ActionEmpty>()?.IsActionFired() == true, 5);
            Assert.Equal("Default", sign.GetUsableSlotItem().spriteRenderer.material.name);
            AssertNoErrors();
        }
        finally { UsableState.OnStateStartEv -= onStart; }
    }

    private static Usable Stove(float x)
    {
        Usable stove = Station("Stove", x, -3, "steak", "start stoveRaw\nstoveRaw OnService stoveCooking\nstoveCooking OnTimeout stoveReady\n" +
            "stoveReady OnTimeout stoveBurned\nstoveReady OnService stoveRaw\nstoveBurned OnTimeout stoveRaw");
        stove.GetUsableSlotItem().stagesCount = 1;
        return stove;
    }

    [Fact]
    public void AStoveCooksRawThroughItsStageToReadyThenBurnsAndItsNextSteakIsPickedIntoTheTray()
    {
        Boot();
        Usable stove = null;
        Gameplay("Ann", () => stove = Stove(4));
        Until(() => Sprite(stove) == "steak_raw Default");
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));

        Loop.Click(stove.gameObject);
        Until(() => stove.currentState is StateTimerCounting);
        Until(() => Sprite(stove) == "steak_stage1 Default", 1.5f);
        Assert.True(SoundManager.Instance.IsLoopingSoundPlaying("TimerCountingLoop"));
        Until(() => Sprite(stove) == "steak BlinkingAggressive", 1.5f);
        Assert.Equal("StateTimerOfferItem stoveReady", State(stove));
        Until(() => Sprite(stove) == "steak_burned Default", 2.5f);
        Until(() => State(stove) == "StateTimerRequireActivate stoveRaw", 1.5f);
        Assert.False(SoundManager.Instance.IsLoopingSoundPlaying("TimerReadyLoop"));

        Loop.Click(stove.gameObject);
        Enter<StateTimerOfferItem>(stove);
        Loop.Click(stove.gameObject);
        Until(() => Tray.items.Contains("steak"), 3);
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));
        Assert.False(SoundManager.Instance.IsLoopingSoundPlaying("TimerCountingLoop"));
        AssertNoErrors();
    }

    private static Stocker Stocker(Usable u, int count, int max, Usable target = null)
    {
        var stocker = u.gameObject.AddComponent<Stocker>();
        stocker.stockerCount = count;
        stocker.maxItemsAmount = max;
        stocker.stockerItems = new[] { u.GetUsableSlotItem() };
        if (target != null) stocker.targetStocker = target.GetComponent<Stocker>();
        return stocker;
    }

    [Fact]
    public void CookingTakesTheRequiredItemFromTheTrayAndAnAutoStockStoveSendsItsSteakToTheShelfAndStopsItsLoops()
    {
        Boot();
        Usable stove = null, shelf = null;
        Gameplay("Bo", () =>
        {
            shelf = Station("Shelf", -2, -3, "steak", "start shelfStock");
            Stocker(shelf, 0, 3);
            stove = Stove(4);
            Stocker(stove, 1, 1, shelf);
            stove.gameObject.AddComponent<UpgradeBonusAutoStock>();
            stove.gameObject.AddComponent<RequireSlotItem>().targetSlotItem = Slot(Go("Pie", null), "pie");
        });
        Loop.Click(stove.gameObject);
        Until(() => Tray.GetComponent<ActionStartTimer>() == null, 5);
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));

        Tray.AddItem("pie");
        Loop.Click(stove.gameObject);
        Until(() => stove.currentState is StateTimerCounting, 5);
        Assert.Empty(Tray.items);
        Until(() => shelf.GetComponent<Stocker>().stockerCount == 1, 3);
        Loop.Step();
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));
        Assert.False(SoundManager.Instance.IsLoopingSoundPlaying("TimerCountingLoop") || SoundManager.Instance.IsLoopingSoundPlaying("TimerReadyLoop"));
        AssertNoErrors();
    }

    private static Usable Oven(float x, int dough)
    {
        Usable oven = Station("Oven", x, -3, "pie", "start ovenEmpty\novenEmpty OnService ovenBaking\novenBaking OnTimeout ovenReady\n" +
            "ovenReady OnTimeout ovenBurned\novenReady OnService ovenEmpty\novenBurned OnTimeout ovenEmpty");
        oven.GetUsableSlotItem().spriteRenderer.sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        oven.GetUsableSlotItem().spriteRenderer.sprite.name = "pie";
        Usable stock = Station("Dough", x - 3, -3, "pie", "start doughStock");
        Stocker(stock, dough, 2);
        stock.gameObject.AddComponent<TargetObject>().target = oven.gameObject;
        return oven;
    }

    [Fact]
    public void DoughPlacedInTheOvenBakesThroughItsSpritesIsReadyThenBurnsAndIsClearedTheNextIsPickedAndAnEmptyStockPlacesNothing()
    {
        Boot();
        Usable oven = null;
        Gameplay("Cy", () => oven = Oven(4, 2));
        Until(() => Sprite(oven) == "hidden");
        Loop.Click(GameObject.Find("Dough"));
        Until(() => Sprite(oven) == "pieA Default", 3);
        Assert.Equal(1, GameObject.Find("Dough").GetComponent<Stocker>().stockerCount);
        Until(() => Sprite(oven) == "pieB Default", 1);
        Until(() => Sprite(oven) == "pie BlinkingAggressive", 1);
        Assert.Equal("StatePlaceTimerOfferItem ovenReady", State(oven));
        Until(() => Sprite(oven) == "pie Burned", 2.5f);
        Until(() => Sprite(oven) == "hidden" && oven.currentState is StatePlaceTimerRequireActivate, 1.5f);

        Loop.Click(GameObject.Find("Dough"));
        Enter<StatePlaceTimerOfferItem>(oven);
        Loop.Click(oven.gameObject);
        Until(() => Tray.items.Contains("pie"), 3);
        Assert.Equal("StatePlaceTimerRequireActivate ovenEmpty", State(oven));
        Assert.Equal("hidden", Sprite(oven));
        // the stock is empty now: placing does nothing
        Loop.Click(GameObject.Find("Dough"));
        Until(() => Tray.GetComponent<ActionPlaceItem>() != null, 5);
        Until(() => Tray.GetComponent<ActionPlaceItem>() == null, 5);
        Assert.Equal("StatePlaceTimerRequireActivate ovenEmpty", State(oven));
        AssertNoErrors();
    }

    private static Usable Shelf(int count)
    {
        Usable shelf = Station("Shelf", -2, -3, "soda", "start shelfStock");
        Stocker(shelf, count, 3).incrementVal = 2;
        var meter = Go("StockerMeter", shelf.transform).AddComponent<SpriteCounter>();
        meter.spriteToChange = meter.gameObject.AddComponent<SpriteRenderer>();
        meter.spriteNumbers = Enumerable.Range(0, 4).Select(n => UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        for (int n = 0; n < 4; n++) meter.spriteNumbers[n].name = n.ToString();
        return shelf;
    }

    [Fact]
    public void TheShelfCountsDownAsSodasAreTakenRefusesWhenEmptyAndTheCrateRestocksItOneItemAtATime()
    {
        Boot();
        Usable shelf = null, crate = null;
        var counts = new System.Collections.Generic.List<int>();
        StockerEventHandler onStock = (sender, id, current, max) => { if (id == shelf.gameObject.GetInstanceID()) counts.Add(current); };
        global::Stocker.OnStockerEv += onStock;
        try
        {
            Gameplay("Ed", () =>
            {
                shelf = Shelf(1);
                crate = Station("Crate", -5, -3, "soda", "start crateIdle\ncrateIdle OnService crateCounting\ncrateCounting OnTimeout crateRestock\ncrateRestock OnTimeout crateIdle");
                crate.GetUsableSlotItem().gameObject.AddComponent<BoxCollider2D>();
                Stocker(crate, 0, 0, shelf);
            });
            Assert.False(crate.GetUsableSlotItem().GetComponent<BoxCollider2D>().enabled);
            Loop.Click(shelf.gameObject);
            Until(() => Tray.items.Contains("soda"), 3);
            Assert.Equal("0", shelf.GetComponentInChildren<SpriteCounter>().spriteToChange.sprite.name);
            Loop.Click(shelf.gameObject);
            Until(() => Tray.GetComponent<ActionPickStocker>() != null, 3);
            Until(() => Tray.GetComponent<ActionPickStocker>() == null, 3);
            Assert.Single(Tray.items);

            Loop.Click(crate.gameObject);
            Enter<StateRestockerCounting>(crate);
            Assert.Equal("hidden", Sprite(crate));
            Until(() => crate.currentState is StateRestockerActivate, 3);
            Loop.Run(2);
            Assert.Equal("0 0 1 2", string.Join(" ", counts));
            Assert.Equal("2", shelf.GetComponentInChildren<SpriteCounter>().spriteToChange.sprite.name);
            Assert.True(crate.GetUsableSlotItem().spriteRenderer.enabled);
            AssertNoErrors();
        }
        finally { global::Stocker.OnStockerEv -= onStock; }
    }

    [Fact]
    public void ACustomerWhoLeavesDirtiesTheTableAndThePlayerCleansItInTheTimeTheSpeedUpgradeHalves()
    {
        Boot();
        Usable table = null;
        var dirt = new System.Collections.Generic.List<bool>();
        StateEvHandler onDirt = (id, clean) => dirt.Add(clean);
        StateTableRequireCleaning.OnDirtStateChange += onDirt;
        try
        {
            Gameplay("Fa", () =>
            {
                table = Station("Table", 3, 2, null, "start tableFree\ntableFree OnService tableBusy\ntableBusy OnTimeout tableDirty\ntableDirty OnService tableFree", "Table");
                Go("States", table.transform).SetActive(false);
                table.gameObject.AddComponent<UpgradeBonusSpeed>();
            });
            Loop.Prefab("Prefabs/ActionFSM/actionSitFSM", f => f.AddComponent<PlayMakerFSM>().Load("start actionSit\nactionSit onTimeout actionLeave"));
            Character customer = Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance["actionSit"]).GetComponent<Character>();
            Enter<StateTableRequireService>(table, 10);
            Enter<StateTableRequireCleaning>(table);
            Until(() => customer == null && GameObject.Find("GroupBubble_Table") != null);
            Assert.True(table.transform.Find("States").gameObject.activeSelf && table.isBusy);

            Loop.Click(table.gameObject);
            Until(() => Tray.GetComponent<ActionCleanTable>()?.IsActionFired() == true, 5);
            float start = Time.time;
            Enter<StateTableRequireCustomers>(table);
            Assert.InRange(Time.time - start, 0.9f, 1.2f);
            Assert.False(table.transform.Find("States").gameObject.activeSelf || table.isBusy);
            Assert.Equal(new[] { false, true }, dirt);
            AssertNoErrors();
        }
        finally { StateTableRequireCleaning.OnDirtStateChange -= onDirt; }
    }

    [Fact]
    public void TheBoardsBarFillsOverItsFillTimeThroughItsStageSpritesThenShowsItsTargetAndIsDone()
    {
        Boot();
        Usable board = null;
        GameObject poster = null;
        Gameplay("Gi", () =>
        {
            board = Station("Board", 3, -3, null, "start boardActivate\nboardActivate OnService boardWorking\nboardWorking OnComplete boardDone");
            board.gameObject.AddComponent<BoxCollider2D>();
            board.gameObject.AddComponent<ProgressBarController>();
            Go("ProgressBar", board.transform).AddComponent<FillCounter>().fill = Go("Fill", board.transform).transform;
            for (int n = 1; n <= 3; n++) Go(n.ToString(), Go("Sprites", board.transform).transform.parent.Find("Sprites")).AddComponent<SpriteRenderer>();
            (poster = Go("Poster", null)).SetActive(false);
            board.gameObject.AddComponent<TargetObject>().target = poster;
        });
        Until(() => GameObject.Find("GroupBubble_Board") != null);
        Loop.Click(board.gameObject);
        Enter<StateProgressBarWorking>(board, 5);
        System.Func<string> stage = () => string.Join("", board.transform.Find("Sprites").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        var stages = new System.Collections.Generic.List<string> { stage() };
        float start = Time.time;
        Until(() => { if (stages.Last() != stage()) stages.Add(stage()); return board.currentState is StateProgressBarComplete; }, 6);
        Assert.InRange(Time.time - start, 4.9f, 5.1f);
        Assert.Equal(new[] { "1", "2", "3" }, stages.Take(3));
        Assert.True(poster.activeSelf);
        Assert.False(board.GetComponent<BoxCollider2D>().enabled || board.transform.Find("ProgressBar").gameObject.activeSelf);
        Assert.Null(Tray.GetComponent<ActionMakeProgress>());
        AssertNoErrors();
    }

    [Fact]
    public void WaitingStationsCountTheirDurationThenTimeOutAndABlockedPhoneGivesUpAtOnce()
    {
        Boot();
        Usable bowl = null, phone = null;
        var timeouts = new System.Collections.Generic.List<string>();
        ActionEvHandler onTimeout = (sender, hash) => timeouts.Add((string)hash["usable"]);
        UsableState.OnStateTimeoutEv += onTimeout;
        try
        {
            Gameplay("Hu", () =>
            {
                bowl = Station("Bowl", 3, 2, null, "start bowlEmpty\nbowlEmpty OnService bowlFeeding\nbowlFeeding OnTimeout bowlEmpty", "Table");
                bowl.gameObject.AddComponent<BoxCollider2D>().enabled = false;
                phone = Station("Phone", -3, -3, null, "start phoneIdle\nphoneIdle OnRing phoneRinging\nphoneRinging OnTimeout phoneIdle");
                Object.DestroyImmediate(phone.nodeNPC.gameObject);
                phone.gameObject.AddComponent<Animator>();
            });
            Loop.Prefab("Prefabs/ActionFSM/actionSitFSM", f => f.AddComponent<PlayMakerFSM>().Load("start actionSit\nactionSit onTimeout actionLeave"));
            Character dog = Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance["actionSit"]).GetComponent<Character>();
            Enter<StateFeedingInProgress>(bowl, 10);
            Assert.True(bowl.GetComponent<BoxCollider2D>().enabled);
            float start = Time.time;
            Enter<StateRequireFeeding>(bowl);
            Assert.InRange(Time.time - start, 1.4f, 1.7f);
            Assert.False(bowl.GetComponent<BoxCollider2D>().enabled);

            phone.imageBubble = ActorScene.ImageBubble();
            phone.SendFSMEvent("OnRing");
            Loop.Step();
            Assert.True(phone.animator == null && phone.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("phone_ring"));
            Enter<StateSimple>(phone);
            Assert.True(phone.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("phone_shown"));
            Assert.Equal(new[] { "Phone" }, timeouts);

            phone.isBlocked = true;
            phone.SendFSMEvent("OnRing");
            Loop.Step();
            Assert.Equal("StateSimple phoneIdle", State(phone));
            AssertNoErrors();
        }
        finally { UsableState.OnStateTimeoutEv -= onTimeout; }
    }

    [Fact]
    public void SpritesSortByHeightAndSlotSpritesFollowTheirParentOrTheirLinkersSpritePlusTheirOffset()
    {
        SpriteRenderer high = null, low = null, bg = null, main = null, item = null, extra = null, inherit = null;
        SlotSortingList list = null;
        Canvas canvas = null;
        System.Func<string, Transform, float, string, SpriteRenderer> sr = (name, parent, y, tag) =>
        {
            SpriteRenderer r = Go(name, parent, 0, y).AddComponent<SpriteRenderer>();
            r.tag = tag;
            return r;
        };
        LoadScene("Sorting", () =>
        {
            Transform room = new GameObject("Room").transform;
            new GameObject("Sorter").AddComponent<SortingOrder>();
            high = sr("High", room, 2, "Untagged");
            low = sr("Low", room, -1.5f, "Untagged");
            bg = sr("Bg", room, 5, "Background");
            Transform fridge = Go("Fridge", room).AddComponent<UpgradableLinker>().transform;
            main = sr("main", Go("Normal", Go("Sprites", fridge).transform).transform, 1, "Untagged");
            var slot = Go("Slot", Go("Slots", fridge).transform).AddComponent<SlotSortingOrder>();
            slot.targetSprite = item = sr("Item", slot.transform, 1, "Slot");
            slot.additionalSprites = new[] { extra = sr("Extra", slot.transform, 1, "Slot") };
            slot.sortingLayerOffset = 2;
            list = Go("List", room).AddComponent<SlotSortingList>();
            list.parentSprite = high;
            list.childrenSprites.AddRange(new[] { sr("A", list.transform, 0, "Slot"), sr("B", list.transform, 0, "Slot") });
            inherit = sr("Inherit", room, 0, "Slot");
            var inheriter = inherit.gameObject.AddComponent<SortingInheriter>();
            foreach (var f in new[] { ("_parentSprite", (object)low), ("_difference", 3) })
                typeof(SortingInheriter).GetField(f.Item1, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(inheriter, f.Item2);
            canvas = Go("Canvas", room).AddComponent<Canvas>();
            canvas.gameObject.AddComponent<CanvasOverrideProhibiter>();
        });
        Loop.Step();
        Loop.Step();
        Assert.Equal(new[] { -200, 150, 0, -100 }, new[] { high, low, bg, main }.Select(r => r.sortingOrder));
        Assert.Equal(new[] { -97, -97, -200, -199, 153 }, new[] { item, extra, list.childrenSprites[0], list.childrenSprites[1], inherit }.Select(r => r.sortingOrder));
        Assert.Equal(30000, canvas.sortingOrder);
        AssertNoErrors();
    }
}
