using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Engine.TM.UI;
using UnityEngine.UI;
using Xunit;

public class ActorTests : WorldTest, System.IDisposable
{
    public new void Dispose()
    {
        TMInitManager.ActivatePlayMode();
        if (PlayerProfile.Data != null) PlayerProfile.Instance.DeleteProfile(PlayerProfile.Data.ProfileName);
        base.Dispose();
    }

    private static string Log() { return ActorScene.Log(); }

    private static Character Order(string id = "actionOrder")
    {
        Action a = Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance[id]);
        Assert.True(Loop.RunUntil(() => a == null || a.IsActionFired() || a.GetComponent<Character>().GetCurrentNode() != null, 10), Log());
        return a.GetComponent<Character>();
    }

    private static string Clip(Character c) { return ((AnimatorOverrideController)c.GetComponent<Animator>().runtimeAnimatorController)["idle"].name; }

    [Fact]
    public void CustomersWalkToTheCounterQueueBehindAndMoveUpWhenTheFirstLeaves()
    {
        Character first = ActorScene.Gameplay("Ann");
        var walked = new List<float>();
        WalkingHandler onWalk = (d, n) => { if (n == "Meggie") walked.Add(d); };
        Character.OnWalk += onWalk;
        try
        {
            Character second = Order();
            Loop.Step();
            Assert.Equal("NodeNPC", first.GetCurrentNode().name);
            Assert.Equal(new Vector3(0, 3, 0), first.transform.position);
            Assert.True(first.GetComponent<ActionRequireItem>().IsActionFired());
            Assert.Equal("order_s", Clip(first));
            Assert.Equal("NodeQueue1", second.GetCurrentNode().name);
            Assert.False(second.GetComponent<ActionRequireItem>().IsActionFired());
            Assert.Equal("idle", Clip(second));

            Loop.Click(GameObject.Find("CoffeeMachine"));
            Assert.True(Loop.RunUntil(() => GameObject.Find("Meggie").GetComponent<Inventory>().items.Count == 1), Log());
            Assert.True(walked.Count > 10 && walked.Last() > 4 && walked.SequenceEqual(walked.OrderBy(d => d)));

            first.ForceLeave();
            Assert.True(Loop.RunUntil(() => first == null && second.GetComponent<ActionRequireItem>().IsActionFired()), Log());
            Assert.Equal("NodeNPC", second.GetCurrentNode().name);
            AssertNoErrors();
        }
        finally { Character.OnWalk -= onWalk; }
    }

    [Fact]
    public void AGroupLeaderSeatsItsFollowersWhoCopyItAndLeaveWithIt()
    {
        ActorScene.Gameplay("Bo").ForceLeave();
        Character leader = Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance["actionOrder_group"]).GetComponent<Character>();
        CharacterLeader group = leader.GetComponent<CharacterLeader>();
        Assert.True(Loop.RunUntil(() => group.followers.Count == 2 && group.followers.All(f => f.GetCurrentNode() is NodeFollower) && leader.GetComponent<ActionRequireItem>().IsActionFired()), Log());
        Assert.Equal(new[] { "Follower1", "Follower2" }, group.followers.Select(f => f.GetCurrentNode().name));
        Assert.All(group.followers, f => Assert.True(f.isFollower && f.leader == leader && f.name == "Customer(Clone)" && f.GetComponent<Satisfaction>() == null));
        Loop.Step();
        Assert.All(group.followers, f => Assert.Equal("order_s", Clip(f)));

        var followers = group.followers.ToList();
        leader.ForceLeave();
        Assert.True(Loop.RunUntil(() => followers.All(f => f.GetTargetNode() == leader.GetTargetNode() && f.GetTargetNode().name == "NodeNPC" && f.GetTargetNode().transform.parent.parent.name == "Exit")), Log());
        Assert.True(Loop.RunUntil(() => leader == null, 20), Log());
        Assert.True(followers.All(f => f == null));
        AssertNoErrors();
    }

    [Fact]
    public void BubblesShowOverTheirOwnerOneAtATimeAndStayOnScreen()
    {
        Character customer = ActorScene.Gameplay("Cy");
        Bubble bubble = customer.GetComponent<Bubble>();
        BubbleSpeechPrefab order = bubble.GetCurrentBubble();
        Assert.Equal(Bubble.BubbleType.Group, order.type);
        Assert.Equal("coffee", order.GetComponentInChildren<Image>().sprite.name);
        Assert.Equal((Screen.height - 97.5f) / Screen.height, order.GetComponent<RectTransform>().anchorMin.y, 3);

        BubbleSpeechPrefab text = bubble.AddTextBubble("Hello there");
        Assert.True(order == null);
        Assert.Equal((Vector2)Camera.main.WorldToViewportPoint(new Vector3(0, 3 + customer.sprite.GetComponent<SpriteRenderer>().sprite.bounds.extents.y + 1.5f)), text.GetComponent<RectTransform>().anchorMin);
        Assert.Equal("Hello there", text.text.text);
        Loop.Step();
        Assert.Equal(text.text.preferredWidth, text.textFitter.width);
        Assert.Equal(new Vector2(text.textFitter.width, text.text.preferredHeight), new Vector2(text.textFitter.GetComponent<LayoutElement>().preferredWidth, text.textFitter.GetComponent<LayoutElement>().preferredHeight));

        customer.transform.position = new Vector3(0, 5.5f, 0);
        BubbleSpeechPrefab choice = bubble.AddChoiceBubble("A long question that does not fit on one line of the bubble?");
        Assert.True(text == null);
        Assert.Equal((Screen.height - 97.5f) / Screen.height, choice.GetComponent<RectTransform>().anchorMin.y, 3);
        Loop.Step();
        Assert.Equal(300, choice.textFitter.width);

        bubble.TryDestroyCurrentBubble(true);
        Assert.Null(bubble.GetCurrentBubble());
        Loop.Run(0.5f);
        Assert.True(choice == null);
        AssertNoErrors();
    }

    [Fact]
    public void AStationBubbleShowsItemsCountsDownAndShowsABrokenHeart()
    {
        Character customer = ActorScene.Gameplay("Di");
        ImageBubble station = ActorScene.ImageBubble();
        Loop.Step();
        Assert.False(station.gameObject.activeSelf);

        station.CallBubble(customer.GetComponent<Action>(), new List<string> { "exclamation", "coffee", "coffee" });
        Loop.Step();
        Assert.True(station.gameObject.activeSelf && station.satisfactionMeter.gameObject.activeSelf);
        Assert.Equal(customer.GetComponent<Satisfaction>(), station.satisfactionMeter.satisfaction);
        Assert.Equal(new[] { "coffee", "coffee", "exclamation" }, station.images.Select(i => i.sprite.name));

        station.CallFillBubble(customer.GetComponent<Action>(), 1f);
        Assert.True(station.fill.gameObject.activeSelf && !station.satisfactionMeter.gameObject.activeSelf);
        Assert.Equal(new[] { true, false, false }, station.images.Select(i => i.gameObject.activeSelf));
        Loop.Run(0.5f);
        Assert.InRange(station.fill.fillAmount, 0.4f, 0.6f);
        Loop.Run(1f);
        Assert.False(station.gameObject.activeSelf);

        station.ShowBrokenHeart();
        Assert.True(station.brokenHeart.activeSelf && station.brokenHeart.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ShowHeart"));
        AssertNoErrors();
    }

    [Fact]
    public void PatienceHoldsThroughTheGraceThenFallsAsksForHelpAndTimesOutAtZero()
    {
        ActorScene.Gameplay("Ed", 0).ForceLeave();
        var help = new List<float>();
        ActionEvHandler onHelp = (s, h) => help.Add(Time.time);
        Action.OnActionNeedHelpEv += onHelp;
        try
        {
            Character customer = Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance["actionThink"]).GetComponent<Character>();
            Assert.True(Loop.RunUntil(() => customer.GetComponent<ActionRequireItem>() != null && customer.GetComponent<ActionRequireItem>().IsActionFired()), Log());
            float start = Time.time;
            Satisfaction patience = customer.GetComponent<Satisfaction>();
            SatisfactionMetter meter = customer._satisfactionMetter;
            Loop.Run(2.5f);
            Assert.Equal(100, patience.SatisfactionLevel);
            Assert.Equal(5, meter.images.Count(i => i.gameObject.activeSelf));
            Assert.True(Loop.RunUntil(() => help.Count > 0, 5), Log());
            Assert.InRange(help[0] - start, 2.9f, 3.2f);
            Loop.Run(30f);
            Assert.InRange(patience.SatisfactionLevel, 48, 52);
            Assert.Equal(3, meter.images.Count(i => i.gameObject.activeSelf));
            Assert.True(Loop.RunUntil(() => customer.GetComponent<ActionDestroy>() != null, 40), Log());
            Assert.Equal(0, patience.SatisfactionLevel);
            Assert.True(Loop.RunUntil(() => customer == null), Log());
            AssertNoErrors();
        }
        finally { Action.OnActionNeedHelpEv -= onHelp; }
    }

    [Fact]
    public void ClickedStationsQueueOnThePlayerRunInOrderAndFillTheTray()
    {
        ActorScene.Gameplay("Fay");
        var changes = new List<string>();
        InventoryHandler onAdd = (n, id) => changes.Add("+" + id + n), onRemove = (n, id) => changes.Add("-" + id + n);
        Inventory.OnItemAdd += onAdd;
        Inventory.OnItemRemove += onRemove;
        try
        {
            GameObject meggie = GameObject.Find("Meggie"), coffee = GameObject.Find("CoffeeMachine");
            Controllable player = meggie.GetComponent<Controllable>();
            InventorySlot[] tray = HUD.Instance.horizontal.inventory.slots;
            Loop.Click(coffee);
            Loop.Click(coffee);
            Assert.Equal(2, player._actionChain.Count);
            Loop.Step();
            Assert.Equal("Blinking", coffee.GetComponentInChildren<SpriteRenderer>().sharedMaterial.name);
            Assert.Equal(new[] { "coffee", "coffee", "" }, tray.Take(3).Select(s => s.itemId.Split(':')[0]));
            Assert.Equal(0.5f, tray[0].GetComponent<Image>().color.a);

            Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<ImageMover>() != null), Log());
            Assert.True(Loop.RunUntil(() => player._actionChain.Count == 0 && Object.FindObjectOfType<ImageMover>() == null), Log());
            Assert.Equal(new[] { "+coffee1", "+coffee2" }, changes);
            Assert.Equal(new[] { "coffee", "coffee", "" }, tray.Take(3).Select(s => s.itemId));
            Assert.Equal(1f, tray[0].GetComponent<Image>().color.a);

            Loop.Click(tray[0].gameObject);
            Assert.Equal(new[] { "coffee" }, meggie.GetComponent<Inventory>().items);
            Assert.Equal("-coffee1", changes.Last());
            Assert.Equal(new[] { "coffee", "" }, tray.Take(2).Select(s => s.itemId));
            AssertNoErrors();
        }
        finally { Inventory.OnItemAdd -= onAdd; Inventory.OnItemRemove -= onRemove; }
    }

    [Fact]
    public void APlayerOnAStationsNodeActsAtOnceWhenIdleOrWhenTheNodeIsDrawnInFront()
    {
        ActorScene.Gameplay("Gus");
        Character meggie = GameObject.Find("Meggie").GetComponent<Character>();
        Inventory tray = meggie.GetComponent<Inventory>();
        Usable coffee = GameObject.Find("CoffeeMachine").GetComponent<Usable>();
        Loop.Click(coffee.gameObject);
        Assert.True(Loop.RunUntil(() => tray.items.Count == 1 && meggie.GetComponent<Action>() != null, 5), Log());
        Assert.Equal("ActionIdle", meggie.GetComponent<Action>().GetType().Name);
        Loop.Step();
        Loop.Click(coffee.gameObject);
        Assert.True(Loop.RunUntil(() => tray.items.Count == 2, 3), Log());

        coffee.playerNode.transform.position += new Vector3(0, 0, -1);
        Loop.Click(coffee.gameObject);
        Assert.True(Loop.RunUntil(() => tray.items.Count == 3, 3), Log());
        Assert.False(meggie.IsMoving);
        AssertNoErrors();
    }

    [Fact]
    public void TheNodesFacingAndTheMoodPickTheClip()
    {
        Character customer = ActorScene.Gameplay("Hal");
        var moods = new List<object>();
        ActionEvHandler onMood = (s, h) => moods.Add(h["mood"]);
        Character.OnChangeMoodEv += onMood;
        try
        {
            customer.GetTargetNode().direction = Node.Direction.w;
            Loop.Step();
            Assert.Equal("order_e", Clip(customer));
            Assert.Equal(180f, customer.transform.rotation.eulerAngles.y, 1);
            customer.GetComponent<Satisfaction>().SatisfactionLevel = 30;
            Loop.Step();
            Assert.Equal("angry_order_e", Clip(customer));
            Assert.Equal(new object[] { "angry" }, moods);
            Assert.Equal("angry", customer.GetCurrentMood());
            AssertNoErrors();
        }
        finally { Character.OnChangeMoodEv -= onMood; }
    }

    [Fact]
    public void ThePlayerIdlesAfterTheIdleDelayAndAClickEndsIt()
    {
        ActorScene.Gameplay("Ida");
        GameObject meggie = GameObject.Find("Meggie");
        Assert.True(Loop.RunUntil(() => meggie.GetComponent<Action>() != null, 3), Log());
        Assert.Equal("ActionIdle", meggie.GetComponent<Action>().GetType().Name);
        Loop.Step();
        Assert.Equal("yawn", Clip(meggie.GetComponent<Character>()));
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Loop.Step();
        Assert.DoesNotContain(meggie.GetComponents<Action>(), a => a.GetType().Name == "ActionIdle");
        Assert.Single(meggie.GetComponent<Controllable>()._actionChain);
        AssertNoErrors();
    }

    [Fact]
    public void AGroupLargerThanItsSeatsSeatsWhomItCanAndFollowersGoSoloOnTheirOwnLeave()
    {
        ActorScene.Gameplay("Jo").ForceLeave();
        Character leader = Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance["actionOrder_crowd"]).GetComponent<Character>();
        CharacterLeader group = leader.GetComponent<CharacterLeader>();
        Assert.True(Loop.RunUntil(() => leader.GetComponent<ActionRequireItem>().IsActionFired() && group.followers.Count(f => f.GetCurrentNode() is NodeFollower) == 2), Log());
        Assert.Equal(3, group.followers.Count);
        Assert.Null(group.followers[2].GetTargetNode());

        var followers = group.followers.ToList();
        group.GoSolo();
        Loop.Step();
        Assert.True(group == null && followers.All(f => f.leader == null && f.GetComponent<ActionDestroy>() != null));
        Assert.True(Loop.RunUntil(() => followers.All(f => f == null)), Log());
        Assert.True(leader.GetComponent<ActionRequireItem>().IsActionFired());
        AssertNoErrors();
    }

    [Fact]
    public void PatienceRisesWhenServedAndTheRegisterPaysBySatisfaction()
    {
        Character customer = ActorScene.Gameplay("Kim");
        Satisfaction patience = customer.GetComponent<Satisfaction>();
        Loop.Run(17f);
        Assert.InRange(patience.SatisfactionLevel, 48, 55);
        GameObject meggie = GameObject.Find("Meggie");
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Loop.Click(customer.gameObject);
        Assert.True(Loop.RunUntil(() => customer.GetComponent<ActionSimple>() != null && customer.GetComponent<ActionSimple>().IsActionFired()), Log());
        Assert.InRange(patience.SatisfactionLevel, 60, 75);
        Satisfaction.globalSatisfactionSpeedModifier = 0;
        try
        {
            int level = patience.SatisfactionLevel, score = TMLevel.Instance.Score;
            Loop.Click(GameObject.Find("CashRegister"));
            Assert.True(Loop.RunUntil(() => TMLevel.Instance.Score != score), Log());
            Assert.Equal(50 * (level + 1) / 2 / 10, TMLevel.Instance.Score - score);
        }
        finally { Satisfaction.globalSatisfactionSpeedModifier = 1; }
        AssertNoErrors();
    }

    [Fact]
    public void APickedOnceItemDroppedFromTheTrayFliesBackToItsStation()
    {
        ActorScene.Gameplay("Lu");
        GameObject cup = GameObject.Find("cup");
        Inventory tray = GameObject.Find("Meggie").GetComponent<Inventory>();
        Loop.Click(cup);
        Assert.True(Loop.RunUntil(() => tray.items.Contains("cup") && !cup.activeSelf), Log());
        Loop.Run(1f);
        Loop.Click(HUD.Instance.horizontal.inventory.slots[0].gameObject);
        Assert.Empty(tray.items);
        Assert.True(cup.activeSelf && !cup.transform.Find("Item").GetComponent<SpriteRenderer>().enabled);
        Assert.True(Loop.RunUntil(() => cup.transform.Find("Item").GetComponent<SpriteRenderer>().enabled, 2), Log());
        AssertNoErrors();
    }

    [Fact]
    public void ACompoundPickJoinsTheGhostOfTheCompoundItPlansToFinish()
    {
        ActorScene.Gameplay("Mo");
        Controllable player = GameObject.Find("Meggie").GetComponent<Controllable>();
        System.Func<string, Usable> at = n => GameObject.Find(n).GetComponent<Usable>();
        ActionManager actions = Singleton<ActionManager>.Instance;
        player.AddtoChain(at("CoffeeMachine"), actions["controllablePickItem"]);
        player.AddtoChain(at("bread"), actions["controllablePickCompound"]);
        player.AddtoChain(at("CoffeeMachine"), actions["controllablePickItem"]);
        player.AddtoChain(at("ham"), actions["controllablePickItemOrCompound"]);
        Loop.Step();
        Assert.Equal(new[] { "coffee", "bread__ham", "coffee", "bread__ham" }, player._actionChain.Select(e => e.actionId.Split(':')[0]));
        Assert.Equal(new[] { "coffee", "bread__ham", "coffee", "" }, HUD.Instance.horizontal.inventory.slots.Take(4).Select(s => s.itemId.Split(':')[0]));
        AssertNoErrors();
    }

    [Fact]
    public void AnIconSentToASlotTheTrayLacksStillFliesAndIsGone()
    {
        ActorScene.Gameplay("Ned");
        var mover = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UsableUI/MovingImage")).GetComponent<ImageMover>();
        mover.Launch(GameObject.Find("CoffeeMachine"), "coffee", 7);
        Loop.Run(1f);
        Assert.True(mover == null, Log());
        AssertNoErrors();
    }
}
