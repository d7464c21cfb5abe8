using System.Collections.Generic;
using System.Linq;
using Engine.TM.UI;
using UnityEngine.UI;
using StandIn;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class LevelPlayTests : WorldTest, System.IDisposable
{
    private readonly List<string> _timelines = new List<string>();
    private readonly ITestOutputHelper _out;

    public LevelPlayTests(ITestOutputHelper o)
    {
        _out = o;
        TMLevel.OnTimelineStart += OnTimelineStart;
    }

    public new void Dispose()
    {
        TMLevel.OnTimelineStart -= OnTimelineStart;
        if (PlayerProfile.Data != null) PlayerProfile.Instance.DeleteProfile(PlayerProfile.Data.ProfileName);
        base.Dispose();
    }

    private void OnTimelineStart(object sender, System.Collections.Hashtable args) { _timelines.Add((string)args["timelineType"]); }

    private static string Log() { return string.Join("\n", Loop.Log); }

    private static TMUIManager Play(string level)
    {
        Boot();
        LevelPlayScene.Add();
        PlayerProfile.Instance.CreateProfile("Ann");
        PlayerProfile.Instance.SelectProfile("Ann");
        AchievementManager.Instance.UpdateProfileAchievementData(PlayerProfile.Data);
        PlayerProfile.Data.introWatched = true;
        TMInitManager.currentLevel = level;
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        return LevelScene.UIManager();
    }

    // The player serves the waiting customer a coffee and takes the payment
    private static void Serve(GameObject customer)
    {
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Loop.Run(1.5f);
        Loop.Click(customer);
        Assert.True(Loop.RunUntil(() => customer.GetComponent<ActionSimple>() != null && customer.GetComponent<ActionSimple>().IsActionFired()), Log());
        Loop.Click(GameObject.Find("CashRegister"));
    }

    [Fact]
    public void AChallengeLevelVisitsItsSecondLocationJumpsAheadAndEndsAfterTheDayWithoutAnOutro()
    {
        TMUIManager ui = Play("1_11");
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<TMLevel>()?.activeLocation == LevelPlayScene.Street), Log());
        TMLevel level = TMLevel.Instance;
        Image overlay = GameObject.Find("Canvas").transform.Cast<Transform>().Last().GetComponent<Image>();
        Assert.Equal(1f, overlay.color.a);
        Assert.True(GameObject.Find(LevelPlayScene.Street) != null && GameObject.Find(LevelScene.Name) == null);
        Assert.True(Loop.RunUntil(() => _timelines.Contains("Gameplay"), 20), Log());
        Assert.True(GameObject.Find(LevelScene.Name) != null, "a"); Assert.True(GameObject.Find(LevelPlayScene.Street) == null, "b"); Assert.True(overlay == null, "c");
        Assert.Contains("Warning: Action TL_00 starting at 0:00 was not created (no #action)", Loop.Log);

        level.JumpTo("TL_01");
        GameObject customer = null;
        Assert.True(Loop.RunUntil(() => (customer = GameObject.Find("Customer")) != null && customer.GetComponent<ActionRequireItem>().IsActionFired(), 10), Log());
        Assert.True(level.hasDayEnded && level.LevelTime >= 30);
        Assert.Single(Object.FindObjectsOfType<Character>(), c => c.name == "Customer");
        Serve(customer);
        Assert.True(Loop.RunUntil(() => ui.fsm.ActiveStateName == "LevelComplete"), Log());
        Assert.Equal(new[] { "Intro", "Gameplay", "Outro" }, _timelines);
        Assert.True(level.isChallenge && level.hasLevelEnded && level.Score > level.GetScoreRange(1));
        Assert.Equal(1, level.StarsAcquired);
        AssertNoErrors();
    }
}
