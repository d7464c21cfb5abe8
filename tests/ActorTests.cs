// Actors walk, queue and act; customer groups; bubbles; patience; the player's queue and tray. All in level 1_1's Gameplay.
using System.Collections.Generic;
using System.Linq;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ActorTests : WorldTest
{
    /// <summary>
    /// Asserts that Loop.RunUntil reports the condition met within the given seconds (60 by
    /// default); if it is not, the failure message is every line of Loop.Log joined by newlines, so
    /// the loop's record shows in the test output.
    /// </summary>
    private static void Until(System.Func<bool> condition, float seconds = 60) { Assert.True(Loop.RunUntil(condition, seconds), string.Join("\n", Loop.Log)); }

    /// <summary>
    /// Boots the world first, then builds level 1_1's gameplay through ActorScene for the given
    /// profile and difficulty; the tests treat the Character returned as the first customer at the
    /// counter.
    /// </summary>
    private static Character Gameplay(string profile, int difficulty = 1) { Boot(); return ActorScene.Gameplay(profile, difficulty); }

    /// <summary>
    /// Looks the action definition up by id in the ActionManager, creates it and returns the
    /// Character on the created object, so a spawned customer starts out running that action.
    /// </summary>
    private static Character Spawn(string id) { return Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance[id]).GetComponent<Character>(); }

    /// <summary>
    /// False when the component has no T; Unity's GetComponent also matches subclasses, so
    /// Fired&lt;Action&gt; checks whichever action the object runs.
    /// </summary>
    private static bool Fired<T>(Component c) where T : Action { return c.GetComponent<T>() != null && c.GetComponent<T>().IsActionFired(); }

    private static GameObject Find(string name) { return GameObject.Find(name); }

    [Fact]
    public void CustomersWalkToTheCounterQueueBehindAndMoveUpWhenTheFirstLeaves()
    {
        Character first = Gameplay("Ann"), second = Spawn("actionOrder");
        var walked = new List<float>();
        // Only reports for the player's walk are kept, in arrival order, for the check after the
        // coffee click.
        WalkingHandler onWalk = (d, n) => { if (n == "Meggie") walked.Add(d); };
        // OnWalk is static, so the finally block removes the handler to keep it from outliving
        // this test.
        Character.OnWalk += onWalk;
        try
        {
            Until(() => second.GetCurrentNode() != null);
            Loop.Step();
            // The counter station sits at (0, 2), and LevelScene.Station puts its customer node
            // one unit higher, so the first customer stands at (0, 3, 0).
            Assert.Equal(new Vector3(0, 3, 0), first.transform.position);
            Assert.Equal("order_s", Clip(first));
            Assert.Equal("NodeQueue1", second.GetCurrentNode().name);
            // While it waits in the queue, the second customer has not fired its order.
            Assert.False(Fired<ActionRequireItem>(second));
            Assert.Equal("idle", Clip(second));

            Loop.Click(Find("CoffeeMachine"));
            Until(() => Find("Meggie").GetComponent<Inventory>().items.Count == 1);
            // The walk to the coffee machine must give more than ten reports that never decrease
            // and end above 4.
            Assert.True(walked.Count > 10 && walked.Last() > 4 && walked.SequenceEqual(walked.OrderBy(d => d)));

            first.ForceLeave();
            // Unity's overloaded equality makes first == null true once the object is destroyed;
            // the second customer must then move up and fire its order.
            Until(() => first == null && Fired<ActionRequireItem>(second));
            Assert.Equal("NodeNPC", second.GetCurrentNode().name);

            // facing west mirrors the east clip; low patience makes it angry
            second.GetTargetNode().direction = Node.Direction.w;
            second.GetComponent<Satisfaction>().SatisfactionLevel = 30;
            Loop.Step();
            Assert.Equal("angry_order_e", Clip(second));
            Assert.Equal(180f, second.transform.rotation.eulerAngles.y, 1);
            Assert.Equal("angry", second.GetCurrentMood());
            AssertNoErrors();
        }
        finally { Character.OnWalk -= onWalk; }
    }

    [Fact]
    public void APlayerOnAStationsNodeActsAtOnceWhenIdleOrWhenTheNodeIsDrawnInFront()
    {
        Gameplay("Gus");
        Character meggie = Find("Meggie").GetComponent<Character>();
        Inventory tray = meggie.GetComponent<Inventory>();
        Usable coffee = Find("CoffeeMachine").GetComponent<Usable>();
        Loop.Click(coffee.gameObject);
        // From idle, the first click adds one item within 5 s; afterwards the player's action is
        // ActionIdle, playing yawn.
        Until(() => tray.items.Count == 1 && Fired<Action>(meggie), 5);
        Loop.Step();
        Assert.Equal("ActionIdle", meggie.GetComponent<Action>().GetType().Name);
        Assert.Equal("yawn", Clip(meggie));
        Loop.Click(coffee.gameObject);
        Until(() => tray.items.Count == 2, 3);

        // Moving the player's node one unit toward negative z is what the test takes as drawn in
        // front; the click must still act at once, without the player moving.
        coffee.playerNode.transform.position += new Vector3(0, 0, -1);
        Loop.Click(coffee.gameObject);
        Until(() => tray.items.Count == 3, 3);
        Assert.False(meggie.IsMoving);
        AssertNoErrors();
    }

    [Fact]
    public void AGroupLeaderSeatsItsFollowersWhoCopyItAndLeaveWithIt()
    {
        // The level's own first customer is sent away so the group has the counter to itself.
        Gameplay("Bo").ForceLeave();
        Character leader = Spawn("actionOrder_group");
        CharacterLeader group = leader.GetComponent<CharacterLeader>();
        Until(() => group.followers.Count == 2 && group.followers.All(f => f.GetCurrentNode() is NodeFollower) && Fired<ActionRequireItem>(leader));
        Loop.Step();
        Assert.Equal(new[] { "Follower1", "Follower2" }, group.followers.Select(f => f.GetCurrentNode().name));
        // Followers are clones of the Customer prefab, point back at the leader and carry no
        // Satisfaction, so only the leader's patience counts.
        Assert.All(group.followers, f => Assert.True(f.isFollower && f.leader == leader && f.name == "Customer(Clone)" && f.GetComponent<Satisfaction>() == null));
        Assert.All(group.followers, f => Assert.Equal("order_s", Clip(f)));

        // Copied because the list lives on the leader's CharacterLeader, which goes when the
        // leader is destroyed.
        var followers = group.followers.ToList();
        leader.ForceLeave();
        // Station nodes sit under a Nodes object under the station, so a target whose grandparent
        // is named Exit is a node of the exit station.
        Until(() => followers.All(f => f.GetTargetNode() == leader.GetTargetNode() && f.GetTargetNode().transform.parent.parent.name == "Exit"));
        // The leader may take up to 20 s to leave; by then every follower must be destroyed too.
        Until(() => leader == null, 20);
        Assert.True(followers.All(f => f == null));
        AssertNoErrors();
    }

    [Fact]
    public void AGroupLargerThanItsSeatsSeatsWhomItCanAndFollowersGoSoloOnTheirOwnLeave()
    {
        Gameplay("Jo").ForceLeave();
        Character leader = Spawn("actionOrder_crowd");
        CharacterLeader group = leader.GetComponent<CharacterLeader>();
        // The crowd has three followers but only two seats, so the wait counts seated followers
        // rather than the list size.
        Until(() => Fired<ActionRequireItem>(leader) && group.followers.Count(f => f.GetCurrentNode() is NodeFollower) == 2);
        Assert.Equal(3, group.followers.Count);
        Assert.Null(group.followers[2].GetTargetNode());

        var followers = group.followers.ToList();
        // One step after GoSolo the group component is gone, each follower has lost its leader and
        // has an ActionDestroy, and the leader keeps its fired order.
        group.GoSolo();
        Loop.Step();
        Assert.True(group == null && followers.All(f => f.leader == null && f.GetComponent<ActionDestroy>() != null));
        Until(() => followers.All(f => f == null));
        Assert.True(Fired<ActionRequireItem>(leader));
        AssertNoErrors();
    }

    [Fact]
    public void BubblesShowOverTheirOwnerOneAtATimeAndStayOnScreen()
    {
        Character customer = Gameplay("Cy");
        Bubble bubble = customer.GetComponent<Bubble>();
        BubbleSpeechPrefab order = bubble.GetCurrentBubble();
        Assert.Equal("coffee", order.GetComponentInChildren<Image>().sprite.name);
        // The order bubble's anchor is held a fixed number of pixels below the top of the screen,
        // so it stays on screen.
        Assert.Equal((Screen.height - 97.5f) / Screen.height, order.GetComponent<RectTransform>().anchorMin.y, 3);

        BubbleSpeechPrefab text = bubble.AddTextBubble("Hello there");
        // A holder keeps one bubble at a time: adding the text bubble destroys the order bubble.
        Assert.True(order == null);
        // The customer stands at y = 3, and its 100 x 200 pixel sprite at Unity's default 100
        // pixels per unit has a half height of 1, so the text bubble is anchored at the viewport
        // point of (0, 3 + 1 + 1.5) = (0, 5.5).
        Assert.Equal((Vector2)Camera.main.WorldToViewportPoint(new Vector3(0, 3 + customer.sprite.GetComponent<SpriteRenderer>().sprite.bounds.extents.y + 1.5f)), text.GetComponent<RectTransform>().anchorMin);
        Loop.Step();
        // One step later the text fitter's size matches the text's preferred width and height.
        Assert.Equal(new Vector2(text.text.preferredWidth, text.text.preferredHeight), new Vector2(text.textFitter.width, text.textFitter.GetComponent<LayoutElement>().preferredHeight));

        customer.transform.position = new Vector3(0, 5.5f, 0);
        BubbleSpeechPrefab choice = bubble.AddChoiceBubble("A long question that does not fit on one line of the bubble?");
        Assert.True(text == null);
        // From y = 5.5 the bubble point would be 5.5 + 1 + 1.5 = 8, too high, so the choice bubble
        // gets the same clamped height as the order bubble.
        Assert.Equal((Screen.height - 97.5f) / Screen.height, choice.GetComponent<RectTransform>().anchorMin.y, 3);
        Loop.Step();
        // Text too long for one line caps the choice bubble's preferred width at 300.
        Assert.Equal(300, choice.textFitter.GetComponent<LayoutElement>().preferredWidth);

        bubble.TryDestroyCurrentBubble(true);
        // The bubble is removed over time, so the check waits half a second.
        Loop.Run(0.5f);
        Assert.True(choice == null && bubble.GetCurrentBubble() == null);

        // the bubble layer keeps its background's ratio: letterboxed on 4:3, pillarboxed on 16:9 (canvas scale 0.5)
        RectTransform layer = Find("BubbleCanvas").GetComponentInChildren<BubbleCanvas>().rectTransform;
        Assert.InRange((layer.sizeDelta - new Vector2(2048, 1024 / 1.484058f * 2)).magnitude, 0, 1);
        Screen.SetResolution(1920, 1080, false);
        Loop.Step();
        Assert.InRange((layer.sizeDelta - new Vector2(1080 * 1.484058f * 2, 2160)).magnitude, 0, 1);

        // a bubble that nobody owns is left where it is
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/BubbleSpeech/BubbleSpeechText")).GetComponent<BubbleSpeechPrefab>().Init();
        AssertNoErrors();
    }

    [Fact]
    public void StationBubblesShowItemsCountDownAndBreakAHeartAndCompoundsJoinInABubble()
    {
        Action order = Gameplay("Di").GetComponent<Action>();
        ImageBubble station = ActorScene.ImageBubble();
        Loop.Step();
        // A fresh station bubble stays hidden until it is called.
        Assert.False(station.gameObject.activeSelf);

        station.CallBubble(order, new List<string> { "exclamation", "coffee", "coffee" });
        Loop.Step();
        Assert.True(station.gameObject.activeSelf && station.satisfactionMeter.satisfaction == order.GetComponent<Satisfaction>());
        // The shown order differs from the given list: both coffees come before the exclamation.
        Assert.Equal(new[] { "coffee", "coffee", "exclamation" }, station.images.Select(i => i.sprite.name));

        station.CallFillBubble(order, 1f);
        // Filling for 1 s swaps the satisfaction meter for the fill image and leaves only the
        // first image shown.
        Assert.True(station.fill.gameObject.activeSelf && !station.satisfactionMeter.gameObject.activeSelf);
        Assert.Equal(new[] { true, false, false }, station.images.Select(i => i.gameObject.activeSelf));
        Loop.Run(0.5f);
        // Half of the 1 s fill has run, so the fill amount is near 0.5.
        Assert.InRange(station.fill.fillAmount, 0.4f, 0.6f);
        Loop.Run(1f);
        // At 1.5 s the fill is over and the bubble hides.
        Assert.False(station.gameObject.activeSelf);

        station.ShowBrokenHeart();
        Assert.True(station.brokenHeart.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ShowHeart"));

        // the compound bubble over the player shows the base item, then the finished compound flies to the tray
        Character meggie = Find("Meggie").GetComponent<Character>();
        BubbleCompound compound = BubbleCompound.CallBubble(meggie, "bread");
        Loop.Step();
        Assert.Equal("bread_", compound.mainItem.sprite.name);
        // The compound bubble is anchored 3 world units above the player.
        Assert.Equal((Vector2)Camera.main.WorldToViewportPoint(meggie.transform.position + new Vector3(0, 3, 0)), compound.GetComponent<RectTransform>().anchorMin);
        compound.AddFinalItem("ham", "bread_ham", true);
        Loop.Step();
        Assert.Equal("ham", compound.addedItem.sprite.name);
        Loop.Run(0.6f);
        // 0.6 s after the final item is added, an ImageMover carries the compound's sprite; 0.6 s
        // later the bubble, its static Instance and the mover are all gone.
        Assert.Equal("bread_ham", Object.FindObjectOfType<ImageMover>().GetComponent<Image>().sprite.name);
        Loop.Run(0.6f);
        Assert.True(compound == null && BubbleCompound.Instance == null && Object.FindObjectOfType<ImageMover>() == null);
        AssertNoErrors();
    }

    [Fact]
    public void PatienceHoldsThroughTheGraceThenFallsAsksForHelpAndTimesOutAtZero()
    {
        // Difficulty 2 is the hard setting described below; the level's first customer is sent
        // away so this one orders alone.
        Gameplay("Ed", 2).ForceLeave();
        var help = new List<float>();
        ActionEvHandler onHelp = (s, h) => help.Add(Time.time);
        // OnActionNeedHelpEv is static, so the finally block removes the handler.
        Action.OnActionNeedHelpEv += onHelp;
        try
        {
            // hard: 4 hearts, grace 0.5 x 2 s, hearts fall at 1.5 times the speed; the customer thinks first, then orders for 30 s
            Character customer = Spawn("actionThink");
            Until(() => Fired<ActionRequireItem>(customer));
            float start = Time.time;
            Satisfaction patience = customer.GetComponent<Satisfaction>();
            SatisfactionMetter meter = customer._satisfactionMetter;
            Loop.Run(0.8f);
            // 0.8 s is inside the 1 s grace, so patience has not moved from 80 and all 4 hearts
            // show.
            Assert.Equal(80, patience.SatisfactionLevel);
            Assert.Equal(4, meter.images.Count(i => i.gameObject.activeSelf));
            Until(() => help.Count > 0, 5);
            // Help is asked when the grace ends, 0.9 to 1.2 s after the order fired.
            Assert.InRange(help[0] - start, 0.9f, 1.2f);
            Loop.Step();
            Assert.InRange(patience.SatisfactionLevel, 79, 80);
            Loop.Run(10f);
            // About ten seconds later patience is near 40, roughly 4 points a second down from 80,
            // and 2 of the 4 hearts show.
            Assert.InRange(patience.SatisfactionLevel, 38, 42);
            Assert.Equal(2, meter.images.Count(i => i.gameObject.activeSelf));
            patience.SatisfactionLevel = 60;
            Loop.Step();
            // A level set from outside is kept on the next step rather than recalculated.
            Assert.Equal(60, patience.SatisfactionLevel);
            Until(() => customer.GetComponent<ActionDestroy>() != null, 40);
            // At zero the customer times out: it gets an ActionDestroy and is then removed.
            Assert.Equal(0, patience.SatisfactionLevel);
            Until(() => customer == null);
            AssertNoErrors();
        }
        finally { Action.OnActionNeedHelpEv -= onHelp; }
    }

    [Fact]
    public void PatienceRisesWhenServedAndTheRegisterPaysBySatisfaction()
    {
        Character customer = Gameplay("Kim");
        Satisfaction patience = customer.GetComponent<Satisfaction>();
        Loop.Run(17f);
        Assert.InRange(patience.SatisfactionLevel, 48, 55);
        Loop.Click(Find("CoffeeMachine"));
        // Clicking the coffee machine and then the customer serves it; the served customer's
        // ActionSimple fires and patience rises to 60 to 75.
        Loop.Click(customer.gameObject);
        Until(() => Fired<ActionSimple>(customer));
        Assert.InRange(patience.SatisfactionLevel, 60, 75);
        // A speed modifier of 0 stops patience changing, so the level read before paying is the
        // one the register pays on; the finally block sets it back to 1.
        Satisfaction.globalSatisfactionSpeedModifier = 0;
        try
        {
            int level = patience.SatisfactionLevel, score = TMLevel.Instance.Score;
            Loop.Click(Find("CashRegister"));
            Until(() => TMLevel.Instance.Score != score);
            // Payment is 50 times half the level rounded up, divided by 10 in integer math: level
            // 61 gives 50 * 31 / 10 = 155, and level 60 gives 50 * 30 / 10 = 150.
            Assert.Equal(50 * ((level + 1) / 2) / 10, TMLevel.Instance.Score - score);
        }
        finally { Satisfaction.globalSatisfactionSpeedModifier = 1; }
        AssertNoErrors();
    }

    [Fact]
    public void ClickedStationsQueueOnThePlayerRunInOrderAndFillTheTrayWhoseItemsDropOnClick()
    {
        Gameplay("Fay");
        var changes = new List<string>();
        // Each change is logged as sign, item id and number, such as "+coffee1" for the first
        // coffee added.
        InventoryHandler onAdd = (n, id) => changes.Add("+" + id + n), onRemove = (n, id) => changes.Add("-" + id + n);
        // Both inventory events are static, so the finally block removes the handlers.
        Inventory.OnItemAdd += onAdd;
        Inventory.OnItemRemove += onRemove;
        try
        {
            GameObject coffee = Find("CoffeeMachine");
            Controllable player = Find("Meggie").GetComponent<Controllable>();
            InventorySlot[] tray = HUD.Instance.horizontal.inventory.slots;
            Loop.Click(coffee);
            Loop.Click(coffee);
            // Two clicks on the same station queue two entries on the player's action chain.
            Assert.Equal(2, player._actionChain.Count);
            Loop.Step();
            Assert.Equal("Blinking", coffee.GetComponentInChildren<SpriteRenderer>().sharedMaterial.name);
            // Planned items already hold tray slots (ids compared before the colon); the third
            // slot is empty, and the first slot is half transparent until its item arrives.
            Assert.Equal(new[] { "coffee", "coffee", "" }, tray.Take(3).Select(s => s.itemId.Split(':')[0]));
            Assert.Equal(0.5f, tray[0].GetComponent<Image>().color.a);

            Until(() => Object.FindObjectOfType<ImageMover>() != null);
            // Waits for a flying icon to appear, then for the chain to empty and the last icon to
            // land.
            Until(() => player._actionChain.Count == 0 && Object.FindObjectOfType<ImageMover>() == null);
            Assert.Equal(new[] { "+coffee1", "+coffee2" }, changes);
            Assert.Equal(new[] { "coffee", "coffee", "" }, tray.Take(3).Select(s => s.itemId));
            Assert.Equal(1f, tray[0].GetComponent<Image>().color.a);

            // Clicking a tray slot drops its item: the first coffee is removed and the second
            // moves up to slot 0.
            Loop.Click(tray[0].gameObject);
            Assert.Equal("-coffee1", changes.Last());
            Assert.Equal(new[] { "coffee", "" }, tray.Take(2).Select(s => s.itemId));

            // a cup picked once leaves its station, and flies back when dropped from the tray
            GameObject cup = Find("cup");
            SpriteRenderer shown = cup.transform.Find("Item").GetComponent<SpriteRenderer>();
            Loop.Click(cup);
            // Picking the cup adds it as number 2 and hides the cup's station object.
            Until(() => changes.Last() == "+cup2" && !cup.activeSelf && Object.FindObjectOfType<ImageMover>() == null);
            Loop.Click(tray[1].gameObject);
            // Dropping the cup shows its object again at once, but its Item sprite only once the
            // flying icon returns, within 2 s.
            Assert.True(cup.activeSelf && !shown.enabled);
            Until(() => shown.enabled, 2);

            // an icon sent to a slot that the tray lacks still lands and goes
            var mover = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UsableUI/MovingImage")).GetComponent<ImageMover>();
            // The tray has slots 0 to 4 only, so slot 7 is not there; the mover must still finish
            // and destroy itself within 2 s.
            mover.Launch(coffee, "coffee", 7);
            Until(() => mover == null, 2);
            AssertNoErrors();
        }
        finally { Inventory.OnItemAdd -= onAdd; Inventory.OnItemRemove -= onRemove; }
    }

    [Fact]
    public void ACompoundPickJoinsTheGhostOfTheCompoundItPlansToFinish()
    {
        Gameplay("Mo");
        Controllable player = Find("Meggie").GetComponent<Controllable>();
        ActionManager actions = Singleton<ActionManager>.Instance;
        // Queues four picks straight onto the chain; each action id is controllablePick followed
        // by the pick's kind.
        foreach (string[] pick in new[] { new[] { "CoffeeMachine", "Item" }, new[] { "bread", "Compound" }, new[] { "CoffeeMachine", "Item" }, new[] { "ham", "ItemOrCompound" } })
            player.AddtoChain(Find(pick[0]).GetComponent<Usable>(), actions["controllablePick" + pick[1]]);
        Loop.Step();
        // The ham pick, allowed to be an item or a compound, joins the bread_ham compound planned
        // by the bread pick instead of standing alone.
        Assert.Equal(new[] { "coffee", "bread_ham", "coffee", "bread_ham" }, player._actionChain.Select(e => e.actionId.Split(':')[0]));
        // Because the ham pick joins that compound, it takes no tray slot of its own, and the
        // fourth slot stays empty.
        Assert.Equal(new[] { "coffee", "bread_ham", "coffee", "" }, HUD.Instance.horizontal.inventory.slots.Take(4).Select(s => s.itemId.Split(':')[0]));
        AssertNoErrors();
    }
}
