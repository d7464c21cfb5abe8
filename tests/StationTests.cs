// Stations, their states and the player's actions on them, in level 1_1's Gameplay (tests/StationScene.cs).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static StationScene;

public class StationTests : WorldTest, System.IDisposable
{
    /// <summary>
    /// Events recorded by the handlers below, in arrival order, for example "Sign signOn", "Shelf
    /// 0" or "dirty".
    /// </summary>
    private readonly List<string> _events = new List<string>();

    /// <summary>
    /// Records the usable's name and the state id. The cast throws if the sender is not a
    /// UsableState.
    /// </summary>
    private void OnState(object sender, Hashtable hash) { _events.Add(hash["usable"] + " " + ((UsableState)sender).id); }
    /// <summary>
    /// Records the stocker's name and its current count.
    /// </summary>
    private void OnStock(object sender, int id, int current, int max) { _events.Add(((Stocker)sender).name + " " + current); }
    private void OnDirt(int id, bool clean) { _events.Add(clean ? "clean" : "dirty"); }

    /// <summary>
    /// All four handlers are removed, including any the test never added. Removing a handler that
    /// is not subscribed does nothing in C#.
    /// </summary>
    public new void Dispose()
    {
        UsableState.OnStateStartEv -= OnState;
        UsableState.OnStateTimeoutEv -= OnState;
        // global:: is needed because `using static StationScene` brings in a member named Stocker,
        // which the tests call as Stocker(usable, count, max, target).
        global::Stocker.OnStockerEv -= OnStock;
        StateTableRequireCleaning.OnDirtStateChange -= OnDirt;
        base.Dispose();
    }

    /// <summary>
    /// The name of the slot item's material shows the station's look: Default, Highlight, Blinking,
    /// BlinkingAggressive or Burned.
    /// </summary>
    private static string Mat(Usable u) { return u.GetUsableSlotItem().spriteRenderer.material.name; }

    [Fact]
    public void StationHighlightsOnHoverQueuesItsClickActionBlinkingAndSwapsItsTimedState()
    {
        Boot();
        UsableState.OnStateStartEv += OnState;
        Usable sign = null, booth = null;
        Gameplay("Jo", () =>
        {
            // The state string is a list of entries separated by ";". "start X" names the first
            // state, and "X Event Y" moves from X to Y on Event. The sign goes from signOn to
            // signOff when it times out.
            sign = Station("Sign", 3, -3, "tea", "start signOn;signOn OnTimeout signOff");
            Go("shadow", sign.transform).AddComponent<SpriteRenderer>().material = new Material(Shader.Find("Sprites/Default")) { name = "Shadow" };
            // Broken names a state type that does not exist. It only logs a warning, and the test
            // still ends with no errors.
            Station("Broken", -3, -3, "tea", "start noSuchState");
            // The Handle forwards mouse events to the sign, so the click on Handle below reaches
            // the sign.
            Go("Handle", sign.transform, 3, -3).AddComponent<MouseEventToTarget>().target = sign.gameObject;
            booth = Station("Booth", 3, 2, null, "start boothWorking;boothWorking OnTimeout boothFree", "Table");
            booth.gameObject.AddComponent<UpgradableLinker>();
            foreach (string door in new[] { "closed", "open" }) Ui<SpriteRenderer>("Sprites/Normal/" + door, booth.transform);
        });
        Until(() => _events.Contains("Sign signOff"));
        // Only Sign events are compared, because the booth's states raise the same event.
        Assert.Equal(new[] { "Sign signOn", "Sign signOff" }, _events.Where(e => e.StartsWith("Sign")));
        Assert.Equal("StateSimple signOff", State(sign));
        Assert.Contains("Warning: Could not create UsableState of type 'noSuchState' (class not found)", Loop.Log);

        Loop.Hover(sign.gameObject, true);
        Assert.Equal("Highlight", Mat(sign));
        Loop.Hover(sign.gameObject, false);
        // When hovering ends, the sign goes back to Default, and the shadow keeps its own Shadow
        // material.
        Assert.Equal("Default Shadow", Mat(sign) + " " + sign.transform.Find("shadow").GetComponent<SpriteRenderer>().material.name);

        Loop.Click(sign.transform.Find("Handle").gameObject);
        Assert.Equal("Blinking", Mat(sign));
        // The click queues exactly one chain element for the tray holder. It targets the sign with
        // the controllableEmpty action.
        Controllable.ActionChainElement queued = Tray.GetComponent<Controllable>()._actionChain.Single();
        Assert.True(queued.targetUsable == sign && queued.actionData.id == "controllableEmpty");
        Until(() => Tray.GetComponent<ActionEmpty>()?.IsActionFired() == true, 5);
        // The sign blinks from the click until that action fires, and then shows Default again.
        Assert.Equal("Default", Mat(sign));

        // the booth's door is closed while it works a customer, and opens when his sitting times out
        System.Func<string> doors = () => string.Join(" ", booth.transform.Find("Sprites/Normal").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        // actionSit creates a customer who sits at the booth; the booth is given the "Table"
        // argument when it is built.
        Character customer = Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance["actionSit"]).GetComponent<Character>();
        Until(() => customer.GetComponent<ActionSimple>()?.IsActionFired() == true, 10);
        // While the booth is working, only its closed door sprite is active.
        Assert.Equal("StateWorkAndRelease boothWorking closed", State(booth) + " " + doors());
        Enter<StateSimple>(booth);
        Assert.Equal("StateSimple boothFree open", State(booth) + " " + doors());
        AssertNoErrors();
    }

    /// <summary>
    /// The stove goes raw, then cooking on service, then ready after a timeout, then burned after a
    /// further timeout, then raw again after a last timeout. Serving it while ready also returns it
    /// to raw. With stagesCount 1 there is a single stage sprite, steak_stage1, between raw and
    /// ready.
    /// </summary>
    private static Usable Stove()
    {
        Usable stove = Station("Stove", 4, -3, "steak", "start stoveRaw;stoveRaw OnService stoveCooking;stoveCooking OnTimeout stoveReady;" +
            "stoveReady OnTimeout stoveBurned;stoveReady OnService stoveRaw;stoveBurned OnTimeout stoveRaw");
        stove.GetUsableSlotItem().stagesCount = 1;
        return stove;
    }

    private static bool Looping(string id) { return SoundManager.Instance.IsLoopingSoundPlaying(id); }

    [Fact]
    public void StoveCooksThroughItsStageToReadyThenBurnsAndItsNextSteakIsPicked()
    {
        Boot();
        Usable stove = null;
        Gameplay("Ann", () => stove = Stove());
        // Shows gives the sprite name and the material; "steak_raw Default" means a raw steak that
        // is not highlighted.
        Until(() => Shows(stove) == "steak_raw Default");
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));

        Loop.Click(stove.gameObject);
        Until(() => Shows(stove) == "steak_stage1 Default", 3);
        // The counting loop sound plays while the steak cooks.
        Assert.True(Looping("TimerCountingLoop"));
        Until(() => Shows(stove) == "steak BlinkingAggressive", 1.5f);
        Assert.Equal("StateTimerOfferItem stoveReady", State(stove));
        Until(() => Shows(stove) == "steak_burned Default", 2.5f);
        Until(() => State(stove) == "StateTimerRequireActivate stoveRaw", 1.5f);
        // After burning and returning to raw, the ready loop sound has stopped.
        Assert.False(Looping("TimerReadyLoop"));

        Loop.Click(stove.gameObject);
        Enter<StateTimerOfferItem>(stove);
        // This time the ready steak is clicked, so it goes onto the tray and the stove is reset to
        // raw with its counting loop stopped.
        Loop.Click(stove.gameObject);
        Until(() => Tray.items.Contains("steak"), 3);
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));
        Assert.False(Looping("TimerCountingLoop"));
        AssertNoErrors();
    }

    [Fact]
    public void CookingTakesTheRequiredItemAndAutoStockSendsTheSteakToTheShelfStoppingTheLoops()
    {
        Boot();
        Usable stove = null, shelf = null;
        Gameplay("Bo", () =>
        {
            // The shelf's stock starts at 0 of 3. The stove's stock is 1 of 1 and targets the
            // shelf.
            Stocker(shelf = Station("Shelf", -2, -3, "steak", "start shelfStock"), 0, 3);
            Stocker(stove = Stove(), 1, 1, shelf);
            stove.gameObject.AddComponent<UpgradeBonusAutoStock>();
            // The stove requires a pie in its slot before it will cook.
            stove.gameObject.AddComponent<RequireSlotItem>().targetSlotItem = Slot(Go("Pie", null), "pie");
        });
        Loop.Click(stove.gameObject);
        Until(() => Tray.GetComponent<ActionStartTimer>() == null, 5);
        // Without a pie the timer action ends and the stove stays raw.
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));

        Tray.AddItem("pie");
        Loop.Click(stove.gameObject);
        Until(() => stove.currentState is StateTimerCounting, 5);
        // Once cooking starts, the pie has been taken off the tray.
        Assert.Empty(Tray.items);
        // With the auto stock upgrade, the cooked steak goes straight to the shelf (count 0 to 1)
        // instead of waiting to be picked.
        Until(() => shelf.GetComponent<Stocker>().stockerCount == 1, 3);
        Loop.Step();
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));
        // After the steak is sent to the shelf, the stove is raw again and neither loop sound is
        // playing.
        Assert.False(Looping("TimerCountingLoop") || Looping("TimerReadyLoop"));
        AssertNoErrors();
    }

    [Fact]
    public void PlacedDoughBakesIsReadyBurnsIsClearedThenPickedAndAnEmptyStockPlacesNothing()
    {
        Boot();
        Usable oven = null;
        GameObject dough = null;
        Gameplay("Cy", () =>
        {
            oven = Station("Oven", 4, -3, "pie", "start ovenEmpty;ovenEmpty OnService ovenBaking;ovenBaking OnTimeout ovenReady;" +
                "ovenReady OnTimeout ovenBurned;ovenReady OnService ovenEmpty;ovenBurned OnTimeout ovenEmpty");
            oven.GetUsableSlotItem().spriteRenderer.sprite = Sprite("pie");
            Usable stock = Station("Dough", 1, -3, "pie", "start doughStock");
            // The dough stock starts at 2 of 2. Clicking the dough places a pie into the oven it
            // targets.
            Stocker(stock, 2, 2);
            (dough = stock.gameObject).AddComponent<TargetObject>().target = oven.gameObject;
        });
        Until(() => Shows(oven) == "hidden");
        Loop.Click(dough);
        Until(() => Shows(oven) == "pieA Default", 3);
        // The placement used one dough: 2 becomes 1.
        Assert.Equal(1, dough.GetComponent<Stocker>().stockerCount);
        Until(() => Shows(oven) == "pieB Default", 1);
        Until(() => Shows(oven) == "pie BlinkingAggressive", 1);
        Assert.Equal("StatePlaceTimerOfferItem ovenReady", State(oven));
        Until(() => Shows(oven) == "pie Burned", 2.5f);
        // The burned pie is cleared, so the oven is hidden and waits for the next placement.
        Until(() => Shows(oven) == "hidden" && oven.currentState is StatePlaceTimerRequireActivate, 1.5f);

        Loop.Click(dough);
        Enter<StatePlaceTimerOfferItem>(oven);
        Loop.Click(oven.gameObject);
        Until(() => Tray.items.Contains("pie"), 3);
        // Picking the ready pie empties the oven again.
        Assert.Equal("StatePlaceTimerRequireActivate ovenEmpty hidden", State(oven) + " " + Shows(oven));
        // The two placements have used both doughs. The place action still starts and ends, but
        // the oven stays empty.
        Loop.Click(dough);
        Until(() => Tray.GetComponent<ActionPlaceItem>() != null, 5);
        Until(() => Tray.GetComponent<ActionPlaceItem>() == null, 5);
        Assert.Equal("StatePlaceTimerRequireActivate ovenEmpty", State(oven));
        AssertNoErrors();
    }

    [Fact]
    public void ShelfCountsDownRefusesWhenEmptyAndTheCrateRestocksOneItemAtATime()
    {
        Boot();
        global::Stocker.OnStockerEv += OnStock;
        Usable shelf = null, crate = null;
        Gameplay("Ed", () =>
        {
            shelf = Station("Shelf", -2, -3, "soda", "start shelfStock");
            // The shelf starts at 1 of 5, and incrementVal 2 lets one restock add two items.
            Stocker(shelf, 1, 5).incrementVal = 2;
            var meter = Go("StockerMeter", shelf.transform).AddComponent<SpriteCounter>();
            meter.spriteToChange = meter.gameObject.AddComponent<SpriteRenderer>();
            // The meter holds sprites named "0" to "5", one for each stock count.
            meter.spriteNumbers = Enumerable.Range(0, 6).Select(n => Sprite(n.ToString())).ToArray();
            crate = Station("Crate", -5, -3, "soda", "start crateIdle;crateIdle OnService crateCounting;crateCounting OnTimeout crateRestock;crateRestock OnTimeout crateIdle");
            crate.GetUsableSlotItem().gameObject.AddComponent<BoxCollider2D>();
            Stocker(crate, 0, 0, shelf);
            // a stock whose own slot serves: it has no serve items
            Usable iron = Station("Iron", 1, -3, null, "start ironStock");
            (iron.gameObject.AddComponent<SlotItem>().spriteRenderer = iron.gameObject.AddComponent<SpriteRenderer>()).GetComponent<SlotItem>().itemId = "soda";
            // An empty stockerItems array makes the iron serve from its own slot, which holds
            // soda.
            Stocker(iron, 1, 1).stockerItems = new SlotItem[0];
            Stocker(Station("Pallet", 4, -3, "soda", "start palletStock"), 0, 0, shelf);
        });
        // The crate's slot collider starts disabled.
        Assert.False(crate.GetUsableSlotItem().GetComponent<BoxCollider2D>().enabled);
        Loop.Click(shelf.gameObject);
        Until(() => Tray.items.Contains("soda"), 3);
        Loop.Click(shelf.gameObject);
        Until(() => Tray.GetComponent<ActionPickStocker>() != null, 3);
        // The second pick on the empty shelf starts and ends without adding an item: the tray
        // still holds one soda, and "Shelf 0" is reported a second time.
        Until(() => Tray.GetComponent<ActionPickStocker>() == null, 3);
        Assert.Single(Tray.items);
        Loop.Click(GameObject.Find("Iron"));
        Until(() => Tray.items.Count == 2, 3);

        Loop.Click(crate.gameObject);
        Enter<StateRestockerCounting>(crate);
        Assert.Equal("hidden", Shows(crate));
        Until(() => crate.currentState is StateRestockerActivate, 3);
        Loop.Run(2);
        // The crate restock adds the two items one at a time, as Shelf 1 and Shelf 2, after the
        // two shelf and two iron reports.
        Assert.Equal(new[] { "Shelf 0", "Shelf 0", "Iron 0", "Iron 0", "Shelf 1", "Shelf 2" }, _events);
        // The meter shows a count of 2.
        Assert.Equal("2", shelf.GetComponentInChildren<SpriteCounter>().spriteToChange.sprite.name);
        // After restocking, the crate's slot sprite is shown again.
        Assert.True(crate.GetUsableSlotItem().spriteRenderer.enabled);

        Loop.Click(GameObject.Find("Pallet")); // restocks the shelf full, one item at a time
        Until(() => _events.Count == 9, 5);
        // The pallet fills the shelf from 2 to its max of 5, one event for each item.
        Assert.Equal(new[] { "Shelf 3", "Shelf 4", "Shelf 5" }, _events.Skip(6));
        Assert.Equal("5", shelf.GetComponentInChildren<SpriteCounter>().spriteToChange.sprite.name);
        Loop.Click(GameObject.Find("Pallet")); // the shelf is full: no
        Until(() => Clip(Tray) == "no_no", 3);
        Until(() => Tray.GetComponent<ActionRestockMany>() == null, 3);
        // The refused restock plays no_no and reports nothing, so there are still 9 events.
        Assert.Equal(9, _events.Count);
        AssertNoErrors();
    }

    [Fact]
    public void LeavingCustomerDirtiesTheTableCleanedInTheTimeTheSpeedUpgradeHalves()
    {
        Boot();
        StateTableRequireCleaning.OnDirtStateChange += OnDirt;
        Usable table = null;
        Gameplay("Fa", () =>
        {
            // The table goes free, then busy on service, then dirty when it times out, then free
            // again on service.
            table = Station("Table", 3, 2, null, "start tableFree;tableFree OnService tableBusy;tableBusy OnTimeout tableDirty;tableDirty OnService tableFree", "Table");
            // The table's States child starts inactive and is expected to be shown while the table
            // is dirty.
            Go("States", table.transform).SetActive(false);
            table.gameObject.AddComponent<UpgradeBonusSpeed>();
        });
        Character customer = Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance["actionSit"]).GetComponent<Character>();
        Enter<StateTableRequireService>(table, 10);
        Enter<StateTableRequireCleaning>(table);
        // The customer has been destroyed, and the table's group bubble is shown.
        Until(() => customer == null && GameObject.Find("GroupBubble_Table") != null);
        Assert.True(table.transform.Find("States").gameObject.activeSelf && table.isBusy);

        Loop.Click(table.gameObject);
        Until(() => Tray.GetComponent<ActionCleanTable>()?.IsActionFired() == true, 5);
        float start = Time.time;
        Enter<StateTableRequireCustomers>(table);
        // Cleaning takes about 1 s (0.9 to 1.2 s) with the speed upgrade.
        Assert.InRange(Time.time - start, 0.9f, 1.2f);
        // Once the table is clean, States is hidden and the table is no longer busy.
        Assert.False(table.transform.Find("States").gameObject.activeSelf || table.isBusy);
        Assert.Equal(new[] { "dirty", "clean" }, _events);
        AssertNoErrors();
    }

    [Fact]
    public void ProgressBarFillsOverItsTimeThroughItsStagesThenShowsItsTarget()
    {
        Boot();
        Usable board = null;
        GameObject poster = null;
        Gameplay("Gi", () =>
        {
            board = Station("Board", 3, -3, null, "start boardActivate;boardActivate OnService boardWorking;boardWorking OnComplete boardDone");
            board.gameObject.AddComponent<BoxCollider2D>();
            board.gameObject.AddComponent<ProgressBarController>();
            // The FillCounter grows the separate Fill transform. The three stage sprites follow
            // it.
            Go("ProgressBar", board.transform).AddComponent<FillCounter>().fill = Go("Fill", board.transform).transform;
            for (int n = 1; n <= 3; n++) Ui<SpriteRenderer>("Sprites/" + n, board.transform);
            (poster = Go("Poster", null)).SetActive(false);
            board.gameObject.AddComponent<TargetObject>().target = poster;
        });
        Until(() => GameObject.Find("GroupBubble_Board") != null);
        Loop.Click(board.gameObject);
        Enter<StateProgressBarWorking>(board);
        // The names of the active stage sprites, joined: "1" while in the first stage.
        System.Func<string> stage = () => string.Join("", board.transform.Find("Sprites").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        var stages = new List<string> { stage() };
        float start = Time.time;
        // Each change of stage is recorded until the bar completes. The wait is limited to 6 s.
        Until(() => { if (stages.Last() != stage()) stages.Add(stage()); return board.currentState is StateProgressBarComplete; }, 6);
        // The bar takes about 5 s (4.9 to 5.1 s) from the start of working to completion.
        Assert.InRange(Time.time - start, 4.9f, 5.1f);
        Assert.Equal(new[] { "1", "2", "3" }, stages.Take(3));
        Assert.True(poster.activeSelf);
        // After completion the target poster is shown, and the board's collider and progress bar
        // are turned off.
        Assert.False(board.GetComponent<BoxCollider2D>().enabled || board.transform.Find("ProgressBar").gameObject.activeSelf);
        Assert.Null(Tray.GetComponent<ActionMakeProgress>());
        AssertNoErrors();
    }

    [Fact]
    public void WaitingStationsTimeOutAfterTheirDurationAndAnAnsweredPhoneMovesOnAndIsBlocked()
    {
        Boot();
        UsableState.OnStateTimeoutEv += OnState;
        Usable bowl = null, phone = null;
        Gameplay("Hu", () =>
        {
            bowl = Station("Bowl", 3, 2, null, "start bowlEmpty;bowlEmpty OnService bowlFeeding;bowlFeeding OnTimeout bowlEmpty", "Table");
            // The bowl's collider starts disabled and is enabled only while feeding.
            bowl.gameObject.AddComponent<BoxCollider2D>().enabled = false;
            phone = Station("Phone", -3, -3, null, "start phoneIdle;phoneIdle OnRing phoneRinging;phoneRinging OnTimeout phoneIdle;phoneRinging OnComplete phoneIdle");
            // The phone's NPC node is removed before the phone is used.
            Object.DestroyImmediate(phone.nodeNPC.gameObject);
            phone.gameObject.AddComponent<Animator>();
        });
        Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance["actionSit"]);
        Enter<StateFeedingInProgress>(bowl, 10);
        Assert.True(bowl.GetComponent<BoxCollider2D>().enabled);
        float start = Time.time;
        Enter<StateRequireFeeding>(bowl);
        // Feeding times out after about 1.5 s, and then the collider is disabled again.
        Assert.InRange(Time.time - start, 1.4f, 1.7f);
        Assert.False(bowl.GetComponent<BoxCollider2D>().enabled);

        phone.imageBubble = ActorScene.ImageBubble();
        System.Func<string, bool> plays = clip => phone.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(clip);
        phone.SendFSMEvent("OnRing");
        Loop.Step();
        Assert.True(plays("phone_ring"));
        // This click is ignored, so the ringing ends by timing out: the one timeout event recorded
        // below.
        TMLevel.Instance.isPaused = true; // a click while paused is not taken, and the phone still times out
        Loop.Click(phone.gameObject);
        TMLevel.Instance.isPaused = false;
        Enter<StateSimple>(phone);
        Assert.True(plays("phone_shown"));
        Assert.Equal(new[] { "Phone phoneRinging" }, _events);
        phone.SendFSMEvent("OnRing"); // answered: the player's answer completes it, and blocks the phone
        Loop.Step();
        Loop.Click(phone.gameObject);
        start = Time.time;
        Enter<StateSimple>(phone);
        // The answered ring completes in under 2 s without a timeout event, and it leaves the
        // phone blocked.
        Assert.True(State(phone) == "StateSimple phoneIdle" && Time.time - start < 2 && phone.isBlocked && plays("phone_shown"));
        Assert.Single(_events);
        phone.SendFSMEvent("OnRing");
        Loop.Step();
        // A blocked phone ignores OnRing and stays idle.
        Assert.Equal("StateSimple phoneIdle", State(phone));
        AssertNoErrors();
    }

    [Fact]
    public void SpritesSortByHeightAndSlotSpritesFollowTheirParentPlusOffset()
    {
        var r = new Dictionary<string, SpriteRenderer>();
        Canvas canvas = null;
        LoadScene("Sorting", () =>
        {
            Transform room = new GameObject("Room").transform;
            new GameObject("Sorter").AddComponent<SortingOrder>();
            foreach (var (name, y, tag) in new[] { ("High", 2f, "Untagged"), ("Low", -1.5f, "Untagged"), ("Bg", 5f, "Background"), ("Fridge/Sprites/Normal/main", 1f, "Untagged"),
                ("Fridge/Slots/Slot/Item", 1f, "Slot"), ("Fridge/Slots/Slot/Extra", 1f, "Slot"), ("List/A", 0f, "Slot"), ("List/B", 0f, "Slot"), ("Inherit", 0f, "Slot") })
            {
                (r[name.Split('/').Last()] = Ui<SpriteRenderer>(name, room)).tag = tag;
                // The sort order comes from the y position at -100 per unit: High at y 2 gets
                // -200, Low at -1.5 gets 150, and main at 1 gets -100.
                r[name.Split('/').Last()].transform.position = new Vector3(0, y, 0);
            }
            room.Find("Fridge").gameObject.AddComponent<UpgradableLinker>();
            var slot = room.Find("Fridge/Slots/Slot").gameObject.AddComponent<SlotSortingOrder>();
            slot.targetSprite = r["Item"];
            slot.additionalSprites = new[] { r["Extra"] };
            slot.sortingLayerOffset = 2;
            var list = room.Find("List").gameObject.AddComponent<SlotSortingList>();
            list.parentSprite = r["High"];
            list.childrenSprites.AddRange(new[] { r["A"], r["B"] });
            var inheriter = r["Inherit"].gameObject.AddComponent<SortingInheriter>();
            // The inheriter's private fields are set by reflection: parent Low and a difference of
            // 3.
            foreach (var (field, value) in new[] { ("_parentSprite", (object)r["Low"]), ("_difference", 3) })
                typeof(SortingInheriter).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(inheriter, value);
            (canvas = Go("Canvas", room).AddComponent<Canvas>()).gameObject.AddComponent<CanvasOverrideProhibiter>();
        });
        Loop.Step();
        Loop.Step();
        // Background-tagged Bg keeps 0. List children follow their parent High: A gets -200 and B
        // gets -199. Inherit gets Low's 150 plus 3, which is 153.
        Assert.Equal(new[] { -200, 150, 0, -100, -97, -97, -200, -199, 153 },
            new[] { "High", "Low", "Bg", "main", "Item", "Extra", "A", "B", "Inherit" }.Select(n => r[n].sortingOrder));
        // The canvas's sorting order is forced to 30000.
        Assert.Equal(30000, canvas.sortingOrder);
        AssertNoErrors();
    }
}
