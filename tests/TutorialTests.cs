using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests : WorldTest, System.IDisposable
{
    public new void Dispose()
    {
        TMInitManager.ActivatePlayMode();
        if (PlayerProfile.Data != null) PlayerProfile.Instance.DeleteProfile(PlayerProfile.Data.ProfileName);
        base.Dispose();
    }

    private static string Log() { return string.Join("\n", Loop.Log); }

    private static void StartLevel(string level, TMLevel.TimelineType timeline)
    {
        Boot();
        LevelScene.Add();
        TutorialScene.Add();
        PlayerProfile.Instance.CreateProfile("Tia");
        PlayerProfile.Instance.SelectProfile("Tia");
        AchievementManager.Instance.UpdateProfileAchievementData(PlayerProfile.Data);
        PlayerProfile.Data.introWatched = true;
        TMInitManager.currentLevel = level;
        TMInitManager.choosenTimeline = timeline;
        LevelScene.UIManager();
    }

    private static Usable U(string name) { return GameObject.Find(name).GetComponent<Usable>(); }

    private static string Says(string who = "Narrator") { return GameObject.Find(who).GetComponent<Bubble>().GetCurrentBubble()?.text.text; }

    private static string Arrow() { var a = Object.FindObjectOfType<HintArrow>(); return a ? a.transform.parent.name : null; }

    [Fact]
    public void TheTutorialTakesThePlayerThroughAnOrderStepByStep()
    {
        StartLevel("1_9", TMLevel.TimelineType.Intro);
        GameObject prompt = null;
        Assert.True(Loop.RunUntil(() => (prompt = GameObject.Find("TextBubble_Meggie")) != null), Log());
        Assert.Equal("Shall I show you around?", prompt.GetComponentInChildren<Text>().text);
        float time = TMLevel.Instance.LevelTime;
        Loop.Run(3);
        Assert.Equal(time, TMLevel.Instance.LevelTime);

        Loop.Click(prompt.transform.Find("Yes").gameObject);
        Loop.Step();
        Assert.True(Tutorial.Instance != null && U("CoffeeMachine").isBlocked, Log());
        Assert.True(Loop.RunUntil(() => Arrow() == "CoffeeMachine"), Log());
        Assert.True(Loop.RunUntil(() => Says() == "Take a coffee from the machine", 1), Log());
        Assert.True(U("Counter").isBlocked && U("CashRegister").isBlocked && !U("CoffeeMachine").isBlocked, string.Join(",", Object.FindObjectsOfType<Usable>().Select(u => u.name + u.isBlocked)) + Log());
        time = TMLevel.Instance.LevelTime;

        Inventory tray = GameObject.Find("Meggie").GetComponent<Inventory>();
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Assert.True(Loop.RunUntil(() => tray.items.Contains("coffee") && Arrow() == "Counter"), "tray=" + string.Join(",", tray.items) + " arrow=" + Arrow() + " says=" + Says() + string.Join(",", Object.FindObjectsOfType<Usable>().Select(u => u.name + u.isBlocked)) + Log());
        Assert.Equal("Now give it to the customer", Says());
        Assert.Equal(time, TMLevel.Instance.LevelTime);

        Loop.Click(GameObject.Find("Counter"));
        Assert.True(Loop.RunUntil(() => Says() == "Well done!" && tray.items.Count == 0), Log());
        Assert.True(TMLevel.Instance.LevelTime > time);
        Assert.True(Loop.RunUntil(() => Says() == "Keep the machine going" && Arrow() == "CoffeeMachine"), Log());
        Assert.False(U("CoffeeMachine").isBlocked);
        Loop.Step();
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Assert.True(U("CoffeeMachine").isBlocked && Tutorial.Instance != null);
        Assert.True(Loop.RunUntil(() => Tutorial.Instance == null), Log());
        Assert.True(TMLevel.Instance.LevelTime >= 20 && TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Intro);
        Assert.False(U("Counter").isBlocked || U("CashRegister").isBlocked || U("CoffeeMachine").isBlocked);
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void AnsweringNoSkipsTheTutorialPartOfTheIntro()
    {
        int skips = 0;
        System.Action skip = () => skips++;
        ActionTutorialStart.OnTutorialSkip += skip;
        StartLevel("1_9", TMLevel.TimelineType.Intro);
        GameObject prompt = null;
        Assert.True(Loop.RunUntil(() => (prompt = GameObject.Find("TextBubble_Meggie")) != null), Log());
        Loop.Click(prompt.transform.Find("No").gameObject);
        ActionTutorialStart.OnTutorialSkip -= skip;

        Assert.Equal(1, skips);
        Assert.Equal(20f, TMLevel.Instance.LevelTime);
        Assert.False(U("Counter").isBlocked);
        Assert.True(Loop.RunUntil(() => TMLevel.Instance.timeLineFinished, 3), Log());
        Assert.True(Tutorial.Instance == null && GameObject.Find("Customer") == null && prompt == null);
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    private static GameObject OrderFired()
    {
        GameObject customer = null;
        Assert.True(Loop.RunUntil(() => (customer = GameObject.Find("Customer")) != null && customer.GetComponent<ActionRequireItem>().IsActionFired()), Log());
        return customer;
    }

    [Fact]
    public void AfterAPauseAHintArrowPointsAtTheSourceOfANeededItemOncePerProfile()
    {
        StartLevel("1_9", TMLevel.TimelineType.Gameplay);
        GameObject first = OrderFired();
        Assert.Null(Arrow());
        Loop.Run(1.5f);
        Assert.Null(Arrow());
        Assert.True(Loop.RunUntil(() => Arrow() == "CoffeeMachine", 4), Log());
        Assert.Equal("coffee", Object.FindObjectOfType<HintArrow>().name);
        Assert.Contains("coffee", ((TMPlayerData)PlayerProfile.Data).Hints);

        Loop.Step();
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Assert.True(Loop.RunUntil(() => Arrow() == null, 0.1f), Log());
        Assert.True(Loop.RunUntil(() => GameObject.Find("Meggie").GetComponent<Inventory>().items.Count == 1), Log());
        Loop.Click(first);
        Assert.True(Loop.RunUntil(() => Object.FindObjectsOfType<ActionRequireItem>().Any(a => a.IsActionFired() && a.gameObject != first), 20), Log());
        Loop.Run(5);
        Assert.Null(Arrow());
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void NewSlotsArePresentedOnceWhenTheGameplayStarts()
    {
        StartLevel("1_9", TMLevel.TimelineType.Gameplay);
        GameObject shown = null;
        Assert.True(Loop.RunUntil(() => (shown = GameObject.Find("NewSlot(Clone)")) != null), Log());
        Assert.True(shown.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("NewProductShow"));
        Assert.Equal("Level", shown.GetComponentInChildren<Text>().text);
        Assert.Contains("CoffeeSlot", ((TMPlayerData)PlayerProfile.Data)[1].UnlockedSlots);
        Assert.True(Loop.RunUntil(() => shown == null, 6), Log());

        TMHintManager.Instance.InitNewSlots();
        Loop.Run(1);
        Assert.Null(GameObject.Find("NewSlot(Clone)"));
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void ANamedTutorialPopUpShowsOnceAndPausesTimeUntilItsUsableIsClicked()
    {
        StartLevel("1_9", TMLevel.TimelineType.Gameplay);
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<TMLevel>()?.currentTimelineType == TMLevel.TimelineType.Gameplay), Log());
        TMInGameTutorialManager tutorials = TMInGameTutorialManager.Instance;
        Assert.False(tutorials.TryPlayTutorial("Tutorial_Machine_Missing"));
        Assert.DoesNotContain("Tutorial_Machine_Missing", ((TMPlayerData)PlayerProfile.Data).Hints);

        Assert.True(tutorials.TryPlayTutorial("Tutorial_Machine"));
        GameObject popup = tutorials.popups[0].gameObject;
        Assert.True(popup.activeSelf && TMInGameTutorialManager.isHintOn && Time.timeScale == 0);
        Assert.Equal(new[] { "Machines", "Click the machine" }, new[] { "Header", "Message" }.Select(t => popup.transform.Find(t).GetComponent<Text>().text));
        Assert.True(U("Counter").isBlocked && !U("CoffeeMachine").isBlocked);
        float time = TMLevel.Instance.LevelTime;
        Loop.Run(2);
        Assert.Equal(time, TMLevel.Instance.LevelTime);

        Loop.Click(GameObject.Find("CoffeeMachine"));
        Assert.True(popup.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("WindowOut"));
        Assert.True(Loop.RunUntil(() => !popup.activeSelf, 1), Log());
        Assert.True(Time.timeScale == 1 && !TMInGameTutorialManager.isHintOn && !U("Counter").isBlocked);
        Assert.False(tutorials.TryPlayTutorial("Tutorial_Machine"));
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void AForcedClickAndTheFakeMouseHoldTheTimelineUntilThePlayerDoesAsAsked()
    {
        StartLevel("1_9", TMLevel.TimelineType.Gameplay);
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<TMLevel>()?.currentTimelineType == TMLevel.TimelineType.Gameplay), Log());
        ActionManager actions = ActionManager.Instance;
        actions.CreateAction(actions["actionForceClickMachine"]);
        float time = TMLevel.Instance.LevelTime;
        Loop.Run(2);
        Assert.Equal(time, TMLevel.Instance.LevelTime);
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Assert.True(Loop.RunUntil(() => TMLevel.Instance.LevelTime > time), Log());
        Assert.Contains("coffee", GameObject.Find("Meggie").GetComponent<Inventory>().items);
        Assert.True(Object.FindObjectsOfType<Usable>().All(u => u.isBlocked));

        GameObject mouse = GameObject.Find("FakeCollectible");
        Assert.False(mouse.GetComponent<Collider2D>().enabled);
        actions.CreateAction(actions["actionFakeMouse"]);
        Assert.True(Loop.RunUntil(() => Says() == "A mouse! Catch it!" && Arrow() == "FakeCollectible"), Log());
        Assert.True(mouse.GetComponent<Collider2D>().enabled);
        time = TMLevel.Instance.LevelTime;
        Loop.Run(5);
        Assert.Equal(time, TMLevel.Instance.LevelTime);
        Loop.Click(mouse);
        Assert.True(Loop.RunUntil(() => mouse == null && TMLevel.Instance.LevelTime > time), Log());
        Assert.Null(Object.FindObjectOfType<ActionFakeMouse>());
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void AButtonPopUpBlocksOtherButtonsAndTheShopPopUpWaitsForTheShop()
    {
        StartLevel("1_9", TMLevel.TimelineType.Gameplay);
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<TMLevel>()?.currentTimelineType == TMLevel.TimelineType.Gameplay), Log());
        TMInGameTutorialManager tutorials = TMInGameTutorialManager.Instance;
        Engine.TM.UI.HUD.HudElements hud = Engine.TM.UI.HUD.Instance.CurrentHUD;
        Button tray = hud.inventory.slots[0].GetComponent<Button>(), play = hud.playButton;
        GameObject popup = tutorials.popups[1].gameObject;
        Assert.True(tutorials.TryPlayTutorial("Tutorial_Button"));
        Assert.True(!tray.interactable && !play.interactable && popup.GetComponentInChildren<Button>().interactable && Time.timeScale == 0);
        Loop.Click(popup.transform.Find("Ok").gameObject);
        Assert.True(Loop.RunUntil(() => !popup.activeSelf, 1), Log());
        Assert.True(tray.interactable && play.interactable && Time.timeScale == 1);

        popup = tutorials.popups[2].gameObject;
        Collider2D slot = GameObject.Find("CoffeeSlot").GetComponent<Collider2D>();
        Assert.True(tutorials.TryPlayTutorial("Tutorial_Shop"));
        Assert.True(!slot.enabled && !play.interactable && popup.transform.parent == Engine.TM.UI.HUD.Instance.CurrentHUD.toggles.transform);
        TMLevel.Instance.ShopBtnHandler(false);
        Assert.True(Loop.RunUntil(() => !popup.activeSelf, 1), Log());
        Assert.True(slot.enabled && play.interactable && Time.timeScale == 1);
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void RainPlaysItsFirstTimeAnimationOnlyOnce()
    {
        var rain = ScriptableObject.CreateInstance<RainAnimatorBehaviour>();
        rain.firstTimeAnimationName = "RainFirst";
        var animator = new GameObject("Rain").AddComponent<Animator>();
        animator.behaviours.Add(rain);
        animator.SetBool("firstTime", true);
        animator.Play("Rain");
        Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("RainFirst") && !animator.GetBool("firstTime"));
        animator.Play("Drizzle", 1);
        animator.Play("Rain");
        Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Drizzle"));
    }
}
