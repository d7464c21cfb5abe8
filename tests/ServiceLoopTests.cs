// The service loop: the action lifecycle, orders served, compounds, the register, set orders and photos,
// the endless customer and the helper.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts a level with Gameplay, spawns customers from their sheet rows, drives play
/// through Loop.Click and Until conditions, and finishes with AssertNoErrors.
/// </summary>
public class ServiceLoopTests : ServiceLoopWorld
{
    /// <summary>
    /// Creates the action from the sheet row with this id and returns the Character on the
    /// GameObject that the action was added to.
    /// </summary>
    private static Character Spawn(string id) { return Actions.CreateAction(Actions[id]).GetComponent<Character>(); }

    /// <summary>
    /// Gives the station a new ImageBubble from ActorScene and returns the value of that
    /// assignment, so the test reads exactly the bubble the station uses.
    /// </summary>
    private static ImageBubble BubbleOf(string station) { return Find(station).GetComponent<Usable>().imageBubble = ActorScene.ImageBubble(); }

    [Fact]
    public void AnActionFromItsRowGoesToItsTargetFiresTimesOutAndHandsOnToTheNextFsmState()
    {
        Gameplay("Ann");
        ImageBubble bubble = BubbleOf("Counter");
        var events = new List<string>();
        // Only events from the object with this name are logged. Each entry joins the kind, the
        // row id, and the actor and event entries of the handler table, and both entries are empty
        // for init events.
        System.Func<string, ActionEvHandler> log = kind => (s, h) => { if (((Action)s).name == "Diego") events.Add(kind + " " + ((Action)s).aData.id + " " + h["actor"] + " " + h["event"]); };
        ActionEvHandler init = log("init"), fire = log("fire"), timeout = log("timeout"), complete = log("complete");
        // These handlers sit on static events, so the finally block removes them; if they stayed
        // attached they would keep logging during other tests.
        Action.OnActionInitEv += init; Action.OnActionFireEv += fire; Action.OnActionTimeoutEv += timeout; Action.OnActionCompleteEv += complete;
        try
        {
            Character diego = Spawn("actionThinkAbout");
            Action think = diego.GetComponent<Action>();
            Assert.Equal("actionThinkAbout", diego.GetComponentInChildren<PlayMakerFSM>().ActiveStateName);
            // Just after spawning, the customer is still moving and its action has not fired; only
            // once it fires does the target read as the Counter.
            Assert.True(diego.IsMoving && !think.IsActionFired());
            Until(() => think.IsActionFired());
            Assert.Equal("Counter", diego.GetTargetUsable().name);
            Assert.Equal(1f, think.Duration); // the level's first think
            Assert.True(bubble.thinking.gameObject.activeInHierarchy);
            // The think lasts 1 s, so the next action fires between 1 and 1.2 s after this point,
            // and the extra 0.2 s allows for frame steps.
            float start = Time.time;
            Until(() => Fired<ActionRequireItem>(diego));
            Assert.InRange(Time.time - start, 1, 1.2f);
            Assert.Equal("actionOrder", diego.GetComponentInChildren<PlayMakerFSM>().ActiveStateName);
            Assert.Equal(30 * 0.5f * 2, diego.GetComponent<Action>().Duration); // Diego's multipliers of actionOrder and ActionRequireItem
            // The next action's init and fire come before the think's complete event, so the FSM
            // has already moved on by the time the think completes.
            Assert.Equal(new[] { "init actionThinkAbout  ", "fire actionThinkAbout Diego OnFire", "timeout actionThinkAbout Diego OnService",
                "init actionOrder  ", "fire actionOrder Diego OnFire", "complete actionThinkAbout Diego OnComplete" }, events);
            AssertNoErrors();
        }
        finally { Action.OnActionInitEv -= init; Action.OnActionFireEv -= fire; Action.OnActionTimeoutEv -= timeout; Action.OnActionCompleteEv -= complete; }
    }

    [Fact]
    public void ANewActionRemovesOnlyTheActorsActionsAndARowOfNoClassIsLeftOut()
    {
        Controllable meggie = Gameplay("Bo");
        Loop.Click(Find("CoffeeMachine"));
        Until(() => Fired<ActionPickItem>(meggie));
        // Lists the type names of every component that is not an Action, so the test can check
        // that a new action replaces only the actor's Actions.
        System.Func<string[]> kept = () => meggie.GetComponents<Component>().Where(c => !(c is Action)).Select(c => c.GetType().Name).ToArray();
        string[] before = kept();
        Action welcome = Actions.CreateAction(Actions["actionMeggieWelcome"]);
        // The welcome action is now the only Action on the character, and the pick-item action
        // that had fired is gone.
        Assert.Equal(new[] { welcome }, meggie.GetComponents<Action>());
        Assert.Contains("PathSeeker", before);
        Assert.Equal(before, kept());

        // A row whose type names no class gives null and a warning, and afterwards no Action is
        // left on the character at all.
        Assert.Null(Actions.CreateAction(Actions["actionTypo"]));
        Assert.Contains("Warning: Could not create Action of type 'ActionEmtpy' (class not found)", Loop.Log);
        Assert.Empty(meggie.GetComponents<Action>());
        AssertNoErrors();
    }

    [Fact]
    public void AnOrderOfTwoMugsIsDeliveredAtOnceWithBonusesServeCountsAndAnUnlock()
    {
        Inventory tray = Gameplay("Cy").GetComponent<Inventory>();
        Loop.Click(Find("CoffeeMachine"));
        Loop.Click(Find("cup"));
        // The coffee click and the cup click each put one item on the tray, so the count reaches
        // 2.
        Until(() => tray.items.Count == 2);
        Character customer = Spawn("actionOrder_mugs");
        Until(() => Fired<ActionRequireItem>(customer));
        List<string> order = customer.GetComponent<ActionRequireItem>().OriginalRequireItemList;
        // The order list is sorted before the compare so the check does not depend on its order,
        // while the bubble's images must follow the list exactly.
        Assert.Equal(new[] { "coffee", "cup" }, order.OrderBy(i => i));
        Assert.Equal(order, customer.GetComponent<Bubble>().GetCurrentBubble().GetComponentsInChildren<UnityEngine.UI.Image>().Select(i => i.sprite.name));

        int score = TMLevel.Instance.Score;
        var scene = (PlayerProfile.Data as TMPlayerData)[1];
        scene.SetServeCount("drink", 2); // the scene's tea unlocks at the third drink served
        Loop.Click(customer.gameObject);
        Until(() => Fired<ActionSimple>(customer));
        Assert.Empty(tray.items);
        Assert.Equal(30 + 20 + 50, TMLevel.Instance.Score - score); // full order, quick, the level's side objective (serve one)
        // The drink count set to 2 becomes 3 with this serve, which is the count that unlocks tea.
        Assert.Equal(3, scene.GetServeCount("drink"));
        Assert.Contains("tea", scene.UnlockedProducts);
        AssertNoErrors();
    }

    [Fact]
    public void ADeliveryHeldServesTheSeatedCustomersNextActionWhoChangesClothes()
    {
        Controllable meggie = Gameplay("Ida");
        Loop.Click(Find("CoffeeMachine"));
        Character customer = Spawn("actionOrderChair");
        // The customer must be waiting for his order and the coffee must be in hand before the
        // click delivers it.
        Until(() => Fired<ActionRequireItem>(customer) && meggie.GetComponent<Inventory>().items.Count == 1);
        Loop.Click(customer.gameObject);
        Until(() => Fired<ActionChangeClothes>(customer));
        // While the customer changes clothes the player holds the delivery with actionHold, and
        // the chair stays busy.
        Assert.Equal("actionHold", meggie.GetComponent<Action>().aData.id);
        Assert.True(Find("Chair").GetComponent<Usable>().isBusy);
        // dressed, he asks for his set-up, then for an act, each in his bubble for its time
        System.Func<string> asks = () => customer.GetComponent<Bubble>().GetCurrentBubble()?.GetComponentInChildren<UnityEngine.UI.Image>()?.sprite?.name;
        Until(() => Fired<ActionRequireSetUp>(customer) && asks() == "exclamation");
        Until(() => Fired<ActionRequireAction>(customer) && asks() == "Mic");
        Until(() => Fired<ActionSimple>(customer) && customer.GetComponent<ActionSimple>().aData.id == "actionPay");
        // Once he is paying, the customer's object is named Customercoffee.
        Assert.Equal("Customercoffee", customer.name);
        AssertNoErrors();
    }

    [Fact]
    public void APayersBubbleShowsHisCoinsByPatience()
    {
        Gameplay("Jo");
        ImageBubble bubble = BubbleOf("CashRegister");
        Character payer = Spawn("actionPay_coins");
        Until(() => Fired<ActionSimple>(payer));
        // One Step lets the register's bubble update after the pay action fires, before its image
        // is read.
        Loop.Step();
        Assert.Equal("coin5", bubble.images[0].sprite.name);
        payer.GetComponent<Satisfaction>().SatisfactionLevel = 50;
        Loop.Run(0.5f);
        // Setting SatisfactionLevel to 50 and running half a second changes the coins shown from
        // coin5 to coin3.
        Assert.Equal("coin3", bubble.images[0].sprite.name);
        AssertNoErrors();
    }

    [Fact]
    public void TheRegisterCashesEveryWaitingPayerByPatienceWithTipsAndACombo()
    {
        Controllable meggie = Gameplay("Di");
        // With the Tip bonus on the coffee slot, each coffee served later adds 10 at the register.
        Find("CoffeeMachine").GetComponentInChildren<SlotItem>().bonuses = "Tip";
        var cashed = new List<Hashtable>();
        ActionEvHandler onComplete = (s, h) => { if (s is ActionCashRegister) cashed.Add(new Hashtable(h)); };
        Action.OnActionCompleteEv += onComplete;
        try
        {
            // Both customers order coffee, and two machine clicks make one coffee for each.
            Character first = Spawn("actionOrder"), second = Spawn("actionOrder");
            Loop.Click(Find("CoffeeMachine"));
            Loop.Click(Find("CoffeeMachine"));
            Until(() => meggie.GetComponent<Inventory>().items.Count == 2 && Fired<ActionRequireItem>(first));
            Loop.Click(first.gameObject);
            Until(() => Fired<ActionRequireItem>(second));
            Loop.Click(second.gameObject);
            Until(() => Fired<ActionSimple>(first) && Fired<ActionSimple>(second));
            Find("CashRegister").AddComponent<UpgradeBonusTips>();
            // A speed modifier of 0 keeps satisfaction still, so the points read before the click
            // match those cashed; finally sets it back to 1.
            Satisfaction.globalSatisfactionSpeedModifier = 0;
            int score = TMLevel.Instance.Score, points = first.GetComponent<Satisfaction>().GetPoints() + second.GetComponent<Satisfaction>().GetPoints();
            Loop.Click(Find("CashRegister"));
            Until(() => cashed.Count == 1);
            // For example, with points of 70 the score rises by 10 + 70 + 10 + 10 + 20 = 120.
            Assert.Equal(10 + points + 10 + 10 + 20, TMLevel.Instance.Score - score); // the upgrade's bonus tip, a tip for each coffee, the combo of two
            Assert.Equal(2, cashed[0]["customersserved"]);
            // With points of 70 the tip is 10 + 70 - 30 = 50.
            Assert.Equal(10 + points - 30, cashed[0]["tip"]); // the cash gained beyond 30
            // Cashed payers are destroyed, and Unity's == then reports them as null.
            Until(() => first == null && second == null);

            // nobody pays: the upgrade's bonus tip still comes at each use, less than 30
            score = TMLevel.Instance.Score;
            Loop.Click(Find("CashRegister"));
            Until(() => cashed.Count == 2);
            // With no payer waiting, only the upgrade's 10 is added, and a gain of 10 is below 30,
            // so the tip is 0.
            Assert.Equal(score + 10, TMLevel.Instance.Score);
            Assert.Equal(0, cashed[1]["tip"]);
            AssertNoErrors();
        }
        finally { Action.OnActionCompleteEv -= onComplete; Satisfaction.globalSatisfactionSpeedModifier = 1; }
    }

    [Fact]
    public void CompoundIngredientsJoinInTheSheetsOrderIntoTheTrayOrIntoAStocker()
    {
        Inventory tray = Gameplay("Ed").GetComponent<Inventory>();
        Stocker hotDogs = Find("HotDogs").GetComponent<Stocker>();
        Loop.Click(Find("sausage"));
        Loop.Click(Find("Grill"));
        Until(() => tray.items.Count == 1 && tray.GetComponent<Action>() == null);
        // A sausage grilled on its own just goes on the tray: no Compound starts and the HotDogs
        // stocker stays empty.
        Assert.True(tray.items[0] == "sausage" && tray.GetComponent<Compound>() == null && hotDogs.stockerCount == 0);

        Loop.Click(Find("bun"));
        Until(() => tray.GetComponent<Compound>() != null);
        // Clicking the bun starts a Compound, and its bubble's main sprite is bun_.
        Assert.Equal("bun_", BubbleCompound.Instance.mainItem.sprite.name);
        Loop.Click(Find("sausage"));
        Until(() => tray.items.Count == 2);
        // The sausage joins the bun as bun_sausage, the tray's second item, and then the Compound
        // and its bubble both go away.
        Assert.Equal("bun_sausage", tray.items[1]);
        Assert.Equal("sausage", BubbleCompound.Instance.addedItem.sprite.name);
        Until(() => tray.GetComponent<Compound>() == null && BubbleCompound.Instance == null);

        Loop.Click(Find("bun"));
        Loop.Click(Find("Grill"));
        // With a bun in hand, the grill's sausage goes into the HotDogs stocker instead, and the
        // tray still holds 2 items.
        Until(() => hotDogs.stockerCount == 1);
        Assert.Equal(2, tray.items.Count);
        AssertNoErrors();
    }

    [Fact]
    public void ASetOrderIsServedWhenAllItsActsAreMadeAndAPhotoRequestByAPhoto()
    {
        Gameplay("Fay");
        ImageBubble bubble = BubbleOf("Counter");
        // Joins the sorted sprite names of the bubble's active images, so the acts still to make
        // are compared whatever their order.
        System.Func<string> shown = () => string.Join(" ", bubble.images.Where(i => i.gameObject.activeSelf).Select(i => i.sprite.name).OrderBy(n => n));
        Character singer = Spawn("actionOrderSet");
        Until(() => Fired<ActionOrderAction>(singer));
        // One Step lets the bubble show the set's acts before they are read.
        Loop.Step();
        Assert.Equal("Mic Piano", shown());
        Loop.Click(Find("Piano"));
        // The piano act is done once the player's action is gone, and Piano then drops out of the
        // bubble.
        Until(() => Find("Meggie").GetComponent<Action>() == null);
        Assert.Equal("Mic", shown());
        Loop.Click(Find("Mic"));
        Until(() => Fired<ActionSimple>(singer));

        Character tourist = Spawn("actionRequirePhoto");
        Until(() => Fired<ActionRequirePhoto>(tourist));
        Loop.Click(Find("Camera"));
        Until(() => Fired<ActionSimple>(tourist));
        AssertNoErrors();
    }

    [Fact]
    public void TheEndlessCustomerKeepsHisTableAndOrdersWhenTheTimelineAsksUntilTheDayEnds()
    {
        // Gameplay also gets 2_7 here, and the test relies on that level's endless customer, table
        // and timeline.
        Gameplay("Gus", "2_7");
        Character diego = null;
        // The customer is not there at the start, so he is looked up inside the condition and kept
        // in diego.
        Until(() => Fired<ActionOrderInfinite>(diego = Find("Diego")?.GetComponent<Character>()));
        Usable table = Find("Table").GetComponent<Usable>();
        // The customer, the table and the table's parent all carry the Infinite tag.
        Assert.Equal(new[] { "Infinite", "Infinite", "Infinite" }, new[] { diego.tag, table.tag, table.transform.parent.tag });
        Assert.Equal("tableInfinite", table.GetComponentInChildren<PlayMakerFSM>().ActiveStateName);
        Assert.Equal(new[] { "coffee" }, diego.GetComponent<ActionOrderInfinite>().RecentRequireItemList);

        Loop.Click(Find("CoffeeMachine"));
        Loop.Click(diego.gameObject);
        Until(() => Fired<ActionSimple>(diego) && diego.GetComponent<ActionSimple>().GetType().Name == "ActionEatInfinite");
        Until(() => Fired<ActionOrderInfinite>(diego));
        // After eating, the customer orders a new item list, and no Action is left on the level
        // object.
        Assert.Equal(new[] { "cup" }, diego.GetComponent<ActionOrderInfinite>().RecentRequireItemList);
        Assert.Null(TMLevel.Instance.GetComponent<Action>());
        // The test ends only when the day has ended and the customer has been destroyed.
        Until(() => TMLevel.Instance.hasDayEnded && diego == null);
        AssertNoErrors();
    }

    [Fact]
    public void TheHelperWorksAStationWhenClickedTellsTheObjectiveAtThePosterAndWalksHome()
    {
        Controllable meggie = Gameplay("Hal");
        Character diego = Spawn("actionHelper");
        // The helper row gives the spawned character a Controllable, and its own action is gone
        // once that has happened.
        Until(() => diego.GetComponent<Controllable>() != null && diego.GetComponent<Action>() == null);
        Loop.Step();
        Assert.True(diego.CompareTag("Helper") && diego.characterType == Character.CharacterType.playable);
        Node home = Find("HelperHome").GetComponent<Usable>().nodeNPC;

        Usable stage = Find("Stage").GetComponent<Usable>();
        Loop.Click(stage.gameObject);
        Until(() => stage.usableStateFSM.ActiveStateName == "repairing");
        // The click on the stage goes to the helper, who repairs it from the stage's playerNode.
        Assert.True(diego.GetComponent<ActionMakeProgress>() && diego.GetCurrentNode() == stage.playerNode);
        Until(() => stage.usableStateFSM.ActiveStateName == "repaired");
        Until(() => diego.GetCurrentNode() == home);
        // Afterwards the helper is back on its home node, and the player's action chain is empty,
        // so the player did none of the work.
        Assert.True(meggie._actionChain.Count == 0 && diego.GetComponent<Action>() == null);

        Loop.Click(Find("Poster"));
        // Clicking the poster makes the helper say the level's objective in its bubble before it
        // walks home.
        Until(() => diego.GetComponent<Bubble>().GetCurrentBubble() != null);
        Assert.Equal("Serve one customer", diego.GetComponent<Bubble>().GetCurrentBubble().text.text);
        // The helper ends at the home node's position and stops moving.
        Until(() => diego.transform.position == home.transform.position && !diego.IsMoving);
        AssertNoErrors();
    }
}
