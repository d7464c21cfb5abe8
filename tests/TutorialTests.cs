/*
 * Drives the tutorial level through the test game loop and checks what the player sees and can do
 * at each step. Every test starts with StartLevel, which boots the game, makes a new profile,
 * picks level "1_9" with an Intro or Gameplay timeline and waits for that timeline to begin. The
 * test then clicks objects by name and polls with Until. It waits until the narrator text (Says),
 * the object the hint arrow hangs under (Arrow), the blocked flags on usables and the level time
 * reach the expected state. TimelineHeld checks that level time stands still while the game waits
 * on the player.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests : WorldTest
{
    /// <summary>
    /// Fails with the whole game log as the message, so a timeout shows what the game did. The
    /// default limit is 60 seconds of loop time.
    /// </summary>
    private static void Until(System.Func<bool> condition, float seconds = 60) { Assert.True(Loop.RunUntil(condition, seconds), string.Join("\n", Loop.Log)); }

    /// <summary>
    /// Goes through Until with a zero limit so that a failure also carries the log.
    /// </summary>
    private static void NoErrors() { Until(() => !Loop.Errors.Any(), 0); }

    /// <summary>Level 1_9 (the tutorial level) started from the game UI with a new profile; waits for its gameplay if chosen.</summary>
    private static TMLevel StartLevel(TMLevel.TimelineType timeline)
    {
        // Init is loaded as the single scene, so scenes left by earlier steps are dropped before
        // the level and tutorial builders are registered.
        Boot();
        LevelScene.Add();
        TutorialScene.Add();
        NewProfile("Tia");
        // These statics must be set before UIManager starts the level, since the level is chosen
        // from them.
        TMInitManager.currentLevel = "1_9";
        TMInitManager.choosenTimeline = timeline;
        LevelScene.UIManager();
        // The null-conditional counts "no level yet" as not ready instead of throwing.
        Until(() => Object.FindObjectOfType<TMLevel>()?.currentTimelineType == timeline);
        return TMLevel.Instance;
    }

    private static void TimelineHeld(float seconds)
    {
        // Exact float equality is intended: a held timeline must not move at all.
        float time = TMLevel.Instance.LevelTime;
        Loop.Run(seconds);
        Assert.Equal(time, TMLevel.Instance.LevelTime);
    }

    private static Usable U(string name) { return GameObject.Find(name).GetComponent<Usable>(); }

    private static void Click(string name) { Loop.Click(GameObject.Find(name)); }

    /// <summary>
    /// Null when the narrator has no current bubble.
    /// </summary>
    private static string Says() { return GameObject.Find("Narrator").GetComponent<Bubble>().GetCurrentBubble()?.text.text; }

    /// <summary>
    /// The arrow is parented under the object it points at, so the parent's name identifies the
    /// target; null when no arrow exists.
    /// </summary>
    private static string Arrow() { var a = Object.FindObjectOfType<HintArrow>(); return a ? a.transform.parent.name : null; }

    private static GameObject Prompt()
    {
        GameObject prompt = null;
        // Polls because the prompt bubble appears some frames after the level starts.
        Until(() => (prompt = GameObject.Find("TextBubble_Meggie")) != null);
        Assert.Equal("Shall I show you around?", prompt.GetComponentInChildren<Text>().text);
        // The intro timeline waits while the question is open.
        TimelineHeld(3);
        return prompt;
    }

    [Fact]
    public void TheTutorialTakesThePlayerThroughAnOrderStepByStep()
    {
        TMLevel level = StartLevel(TMLevel.TimelineType.Intro);
        Loop.Click(Prompt().transform.Find("Yes").gameObject);
        // One frame lets the tutorial object start after answering yes.
        Loop.Step();
        Assert.True(Tutorial.Instance != null && U("CoffeeMachine").isBlocked);
        Until(() => Arrow() == "CoffeeMachine" && Says() == "Take a coffee from the machine");
        // Only the object the arrow points at is usable; the counter and register stay blocked.
        Assert.True(U("Counter").isBlocked && U("CashRegister").isBlocked && !U("CoffeeMachine").isBlocked);
        TimelineHeld(1);

        // The character's inventory plays the part of the tray that carries the coffee.
        Inventory tray = GameObject.Find("Meggie").GetComponent<Inventory>();
        Click("CoffeeMachine");
        Until(() => tray.items.Contains("coffee") && Arrow() == "Counter" && Says() == "Now give it to the customer");
        TimelineHeld(1);
        // Time is recorded here so the next wait proves that serving the coffee lets the timeline
        // run again.
        float time = level.LevelTime;
        Click("Counter");
        Until(() => Says() == "Well done!" && tray.items.Count == 0 && level.LevelTime > time);

        Until(() => Says() == "Keep the machine going" && Arrow() == "CoffeeMachine" && !U("CoffeeMachine").isBlocked);
        Loop.Step();
        Click("CoffeeMachine");
        // The last click blocks the machine again while the tutorial still exists; its removal
        // follows a little later.
        Assert.True(U("CoffeeMachine").isBlocked && Tutorial.Instance != null);
        Until(() => Tutorial.Instance == null);
        // The tutorial ends inside the Intro timeline, with level time at 20 or more.
        Assert.True(level.LevelTime >= 20 && level.currentTimelineType == TMLevel.TimelineType.Intro);
        // Once the tutorial is gone, every usable it blocked is free again.
        Assert.False(U("Counter").isBlocked || U("CashRegister").isBlocked || U("CoffeeMachine").isBlocked);
        NoErrors();
    }

    [Fact]
    public void AnsweringNoSkipsTheTutorialPartOfTheIntro()
    {
        int skips = 0;
        // OnTutorialSkip is static, so the handler is removed right after the click and cannot
        // count events in later tests.
        System.Action skip = () => skips++;
        ActionTutorialStart.OnTutorialSkip += skip;
        TMLevel level = StartLevel(TMLevel.TimelineType.Intro);
        GameObject prompt = Prompt();
        Loop.Click(prompt.transform.Find("No").gameObject);
        ActionTutorialStart.OnTutorialSkip -= skip;

        Assert.Equal(1, skips);
        // Answering no jumps level time to exactly 20, past the tutorial part of the intro.
        Assert.Equal(20f, level.LevelTime);
        Until(() => level.timeLineFinished, 3);
        // Unity's equality makes the destroyed prompt compare equal to null.
        Assert.True(Tutorial.Instance == null && GameObject.Find("Customer") == null && prompt == null && !U("Counter").isBlocked);
        NoErrors();
    }

    [Fact]
    public void AtGameplayNewSlotsShowOnceThenAfterAPauseAHintArrowPointsAtANeededItemOncePerProfile()
    {
        StartLevel(TMLevel.TimelineType.Gameplay);
        GameObject shown = null;
        Until(() => (shown = GameObject.Find("NewSlot(Clone)")) != null);
        Assert.True(shown.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("NewProductShow"));
        Assert.Equal("Level", shown.GetComponentInChildren<Text>().text);
        // The unlocked CoffeeSlot in the profile data is why a new-slot display appears.
        Assert.Contains("CoffeeSlot", ((TMPlayerData)PlayerProfile.Data)[1].UnlockedSlots);
        // Calling InitNewSlots again must not show the slot a second time: one animator named
        // NewSlot(Clone) is still expected.
        TMHintManager.Instance.InitNewSlots();
        Loop.Step();
        Assert.Single(Object.FindObjectsOfType<Animator>(), a => a.name == "NewSlot(Clone)");

        GameObject first = null;
        // Waits for a customer whose item requirement has fired, because the hint arrow is for the
        // item it needs.
        Until(() => (first = GameObject.Find("Customer")) != null && first.GetComponent<ActionRequireItem>().IsActionFired());
        // For 1.5 seconds after the requirement fires there is no arrow; it must then appear
        // within 4 more seconds.
        Loop.Run(1.5f);
        Assert.Null(Arrow());
        Until(() => Arrow() == "CoffeeMachine", 4);
        // The arrow object is named after the item it hints at.
        Assert.Equal("coffee", Object.FindObjectOfType<HintArrow>().name);
        // The profile records the shown hint; this record is what keeps it to once per profile.
        Assert.Contains("coffee", ((TMPlayerData)PlayerProfile.Data).Hints);
        Assert.True(shown == null);

        Loop.Step();
        Click("CoffeeMachine");
        // Clicking the hinted machine removes the arrow almost at once.
        Until(() => Arrow() == null, 0.1f);
        Until(() => GameObject.Find("Meggie").GetComponent<Inventory>().items.Count == 1);
        Loop.Click(first);
        // A second customer needing an item must not bring the coffee hint back, even after 5 more
        // seconds.
        Until(() => Object.FindObjectsOfType<ActionRequireItem>().Any(a => a.IsActionFired() && a.gameObject != first), 20);
        Loop.Run(5);
        Assert.Null(Arrow());
        NoErrors();
    }

    [Fact]
    public void ANamedTutorialPopUpShowsOnceAndPausesTimeUntilItsUsableIsClicked()
    {
        StartLevel(TMLevel.TimelineType.Gameplay);
        TMInGameTutorialManager tutorials = TMInGameTutorialManager.Instance;
        PlayerProfile.Data.tutorial = false;
        // With the profile's tutorial flag off nothing plays, even for a known name.
        Assert.False(tutorials.TryPlayTutorial("Tutorial_Machine"));
        PlayerProfile.Data.tutorial = true;
        // An unknown name plays nothing and is not recorded as a shown hint.
        Assert.False(tutorials.TryPlayTutorial("Tutorial_Missing"));
        Assert.DoesNotContain("Tutorial_Missing", ((TMPlayerData)PlayerProfile.Data).Hints);

        Assert.True(tutorials.TryPlayTutorial("Tutorial_Machine"));
        GameObject popup = tutorials.popups[0].gameObject;
        // The pop-up pauses the game through Time.timeScale and the static hint flag.
        Assert.True(popup.activeSelf && TMInGameTutorialManager.isHintOn && Time.timeScale == 0);
        Assert.Equal(new[] { "Machines", "Click the machine" }, new[] { "Header", "Message" }.Select(t => popup.transform.Find(t).GetComponent<Text>().text));
        // Only the usable the pop-up names stays clickable.
        Assert.True(U("Counter").isBlocked && !U("CoffeeMachine").isBlocked);
        TimelineHeld(2);

        Click("CoffeeMachine");
        // The click starts the closing animation; the pop-up turns inactive later, within a
        // second.
        Assert.True(popup.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("WindowOut"));
        Until(() => !popup.activeSelf, 1);
        Assert.True(Time.timeScale == 1 && !TMInGameTutorialManager.isHintOn && !U("Counter").isBlocked);
        // A tutorial already shown refuses to play again.
        Assert.False(tutorials.TryPlayTutorial("Tutorial_Machine"));
        NoErrors();
    }

    [Fact]
    public void AButtonPopUpBlocksOtherButtonsAndTheShopPopUpWaitsForTheShop()
    {
        TMLevel level = StartLevel(TMLevel.TimelineType.Gameplay);
        TMInGameTutorialManager tutorials = TMInGameTutorialManager.Instance;
        Engine.TM.UI.HUD.HudElements hud = Engine.TM.UI.HUD.Instance.CurrentHUD;
        // The first inventory slot and the play button stand in for the HUD buttons the pop-up
        // must lock.
        Button tray = hud.inventory.slots[0].GetComponent<Button>(), play = hud.playButton;
        GameObject popup = tutorials.popups[1].gameObject;
        Assert.True(tutorials.TryPlayTutorial("Tutorial_Button"));
        // Only the pop-up's own button stays interactable while the game is paused.
        Assert.True(!tray.interactable && !play.interactable && popup.GetComponentInChildren<Button>().interactable && Time.timeScale == 0);
        Loop.Click(popup.transform.Find("Ok").gameObject);
        Until(() => !popup.activeSelf, 1);
        Assert.True(tray.interactable && play.interactable && Time.timeScale == 1);

        popup = tutorials.popups[2].gameObject;
        Collider2D slot = GameObject.Find("CoffeeSlot").GetComponent<Collider2D>();
        Assert.True(tutorials.TryPlayTutorial("Tutorial_Shop"));
        // The shop pop-up is parented under the HUD toggles and disables the coffee slot's
        // collider as well as the play button.
        Assert.True(!slot.enabled && !play.interactable && popup.transform.parent == hud.toggles.transform);
        // Calling the level's shop button handler is what closes the shop pop-up; nothing else in
        // this test does.
        level.ShopBtnHandler(false);
        Until(() => !popup.activeSelf, 1);
        Assert.True(slot.enabled && play.interactable && Time.timeScale == 1);
        NoErrors();
    }

    [Fact]
    public void AForcedClickAndTheFakeMouseHoldTheTimelineUntilThePlayerDoesAsAsked()
    {
        TMLevel level = StartLevel(TMLevel.TimelineType.Gameplay);
        ActionManager actions = ActionManager.Instance;
        // Actions are looked up by key in the ActionManager and started directly, outside any
        // timeline.
        actions.CreateAction(actions["actionForceClickMachine"]);
        TimelineHeld(2);
        float time = level.LevelTime;
        Click("CoffeeMachine");
        Until(() => level.LevelTime > time);
        Assert.Contains("coffee", GameObject.Find("Meggie").GetComponent<Inventory>().items);
        // After the forced click, every usable in the scene is blocked.
        Assert.True(Object.FindObjectsOfType<Usable>().All(u => u.isBlocked));

        GameObject mouse = GameObject.Find("FakeCollectible");
        // The mouse stays unclickable until its action enables the collider.
        Assert.False(mouse.GetComponent<Collider2D>().enabled);
        actions.CreateAction(actions["actionFakeMouse"]);
        Until(() => Says() == "A mouse! Catch it!" && Arrow() == "FakeCollectible" && mouse.GetComponent<Collider2D>().enabled);
        TimelineHeld(5);
        time = level.LevelTime;
        Loop.Click(mouse);
        Until(() => mouse == null && level.LevelTime > time);
        // Catching the mouse destroys it, and the action itself is gone as well.
        Assert.Null(Object.FindObjectOfType<ActionFakeMouse>());
        NoErrors();
    }

    [Fact]
    public void RainPlaysItsFirstTimeAnimationOnlyOnce()
    {
        var rain = ScriptableObject.CreateInstance<RainAnimatorBehaviour>();
        rain.firstTimeAnimationName = "RainFirst";
        var animator = new GameObject("Rain").AddComponent<Animator>();
        // The firstTime parameter must be set before the first Play, because the behaviour reads
        // and clears it.
        animator.behaviours.Add(rain);
        animator.SetBool("firstTime", true);
        animator.Play("Rain");
        // The first play of Rain sends layer 1 to the first-time animation and turns firstTime
        // off.
        Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("RainFirst") && !animator.GetBool("firstTime"));
        animator.Play("Drizzle", 1);
        animator.Play("Rain");
        // With firstTime now false, playing Rain again leaves layer 1 in the state it was put in.
        Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Drizzle"));
    }
}
