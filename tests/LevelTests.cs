using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class LevelTests : WorldTest, System.IDisposable
{
    private readonly List<string> _timelines = new List<string>();
    private readonly List<int> _stars = new List<int>();

    public LevelTests()
    {
        TMLevel.OnTimelineStart += OnTimelineStart;
        TMLevel.OnStarAcquired += _stars.Add;
    }

    public new void Dispose()
    {
        TMLevel.OnTimelineStart -= OnTimelineStart;
        TMLevel.OnStarAcquired -= _stars.Add;
        base.Dispose();
    }

    private void OnTimelineStart(object sender, System.Collections.Hashtable args) { _timelines.Add((string)args["timelineType"]); }

    private static void NewProfileAtLevel1_1(string profile, int difficulty = 0)
    {
        Boot();
        LevelScene.Add();
        NewProfile(profile);
        PlayerProfile.Data.difficulty = difficulty;
        TMInitManager.currentLevel = "1_1";
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
    }

    [Fact]
    public void Level1_1RunsItsTimelinesServesACustomerWhoPaysAndEnds()
    {
        NewProfileAtLevel1_1("Ann");
        TMUIManager ui = LevelScene.UIManager();

        Assert.True(Loop.RunUntil(() => _timelines.Contains("Gameplay")), Log());
        Assert.Equal(new[] { "Intro", "Gameplay" }, _timelines);
        GameObject customer = null;
        Assert.True(Loop.RunUntil(() => (customer = GameObject.Find("Customer")) != null && customer.GetComponent<ActionRequireItem>().IsActionFired()), Log());

        Inventory tray = GameObject.Find("Meggie").GetComponent<Inventory>();
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Assert.True(Loop.RunUntil(() => tray.items.Contains("coffee")), Log());
        Loop.Click(customer);
        Assert.True(Loop.RunUntil(() => customer.GetComponent<ActionSimple>() != null && customer.GetComponent<ActionSimple>().IsActionFired()), Log());
        Assert.Empty(tray.items);
        Loop.Click(GameObject.Find("CashRegister"));

        Assert.True(Loop.RunUntil(() => ui.fsm.ActiveStateName == "LevelComplete"), Log());
        Assert.Equal(new[] { "Intro", "Gameplay", "Outro" }, _timelines);
        Assert.True(customer == null);
        TMLevel level = TMLevel.Instance;
        Assert.True(level.hasDayEnded && level.sideObjective.sideObjectiveInfo.sideObjectiveCompleted);
        Assert.True(level.Score > 50);
        Assert.Equal(Enumerable.Range(0, 3).Count(s => level.Score >= level.GetScoreRange(s)), level.StarsAcquired);
        Assert.Equal(Enumerable.Range(1, level.StarsAcquired), _stars);
        Assert.Contains("lastLevel=\"1_1\"", PlayerPrefs.GetString("PlayerProfile_Ann"));
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void StarsFollowTheSceneRowThresholdsOfTheProfileDifficulty()
    {
        NewProfileAtLevel1_1("Bo", 2);
        TMLevel level = new GameObject("TMLevel").AddComponent<TMLevel>();

        level.Score = 119;
        Assert.Empty(_stars);
        level.Score = 250;
        Assert.Equal(new[] { 1, 2 }, _stars);
        level.Score = 1000;
        Assert.Equal(new[] { 1, 2, 3 }, _stars);
        Assert.Equal(new[] { 120f, 240f, 360f }, Enumerable.Range(0, 3).Select(level.GetScoreRange));
        AssertNoErrors();
    }

    [Fact]
    public void LeavingTheShopEndsTheEditionWithoutStartingATimeline()
    {
        NewProfileAtLevel1_1("Cy");
        TMInitManager.ActivateShopMode();
        Singleton<TMInitManager>.Instance.InitLevel();
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<TMLevel>()?.currentTimelineType == TMLevel.TimelineType.PRESENT), Log());

        TMLevel.Instance.SetNextTimeline();
        Loop.Run(1f);

        Assert.Empty(_timelines);
        Assert.Equal(new[] { "coffee" }, TMLevel.Instance.GetPossibilities()["drink"]);
        Assert.Contains("<content>coffee</content>", PlayerPrefs.GetString("PlayerProfile_Cy"));
        AssertNoErrors();
    }
}
