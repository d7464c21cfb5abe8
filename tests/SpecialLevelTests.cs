using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static SpecialLevelScene;

public class SpecialLevelTests : WorldTest, System.IDisposable
{
    public new void Dispose()
    {
        Satisfaction.globalSatisfactionSpeedModifier = 1f;
        if (PlayerProfile.Data != null) PlayerProfile.Instance.DeleteProfile(PlayerProfile.Data.ProfileName);
        base.Dispose();
    }

    private static string Log() { return string.Join("\n", Loop.Log); }

    /// <summary>Boots, builds the level's scene when it loads, and starts the level's gameplay from the in-game menu.</summary>
    private static TMUIManager Play(string level, string scene, System.Action<Transform> build)
    {
        Boot();
        LevelScene.Add(scene, build);
        PlayerProfile.Instance.CreateProfile("Sam");
        PlayerProfile.Instance.SelectProfile("Sam");
        AchievementManager.Instance.UpdateProfileAchievementData(PlayerProfile.Data);
        PlayerProfile.Data.introWatched = true;
        TMInitManager.currentLevel = level;
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Gameplay;
        return LevelScene.UIManager();
    }

    private static bool Gameplay() { return Object.FindObjectOfType<TMLevel>()?.currentTimelineType == TMLevel.TimelineType.Gameplay; }

    private static T Find<T>(string name) where T : Component { GameObject go = GameObject.Find(name); return go == null ? null : go.GetComponent<T>(); }

    // ---- J52 tavern brawls: a group thinks at its table and orders; at its brawl threshold (2 hearts) it brawls

    private TMUIManager _ui;
    private Usable _table;

    private Character TavernBrawl(string brawlState, bool upgraded = false)
    {
        _ui = Play("4_1", Tavern, l => { _table = BuildTavern(l, brawlState); _table.GetComponent<UpgradableLinker>().isUpgraded = upgraded; });
        Assert.True(Loop.RunUntil(() => _table != null && _table.GetComponent<StateTableBrawl>() != null), Log());
        return _table.nodeNPC.Character;
    }

    [Fact]
    public void AGroupLowOnHeartsBrawlsHoldingCalmsItAndTheTableIsBroken()
    {
        Character brawler = TavernBrawl("tableBrawl");
        Assert.True(brawler.GetComponent<Satisfaction>().SatisfactionLevel <= 40);
        Assert.NotNull(brawler.GetComponent<ActionBrawl>());
        FillCounter bar = _table.transform.Find("ProgressBar").GetComponent<FillCounter>();
        Loop.Run(1);
        Assert.InRange(bar.Value, 0.4f, 0.6f);

        Loop.Click(_table.gameObject);
        Assert.True(Loop.RunUntil(() => GameObject.Find("Meggie").GetComponent<ActionCalmDown>()?.IsActionFired() == true), Log());
        float before = bar.Value;
        Loop.Run(2);
        Assert.True(bar.Value > before + 0.2f && _table.GetComponent<StateTableBrawl>() != null);
        Assert.True(Loop.RunUntil(() => _table.transform.Find("Destroyed").gameObject.activeSelf, 6), Log());
        Assert.Equal("tableDestroyed", _table.usableStateFSM.ActiveStateName);
        Assert.False(_table.transform.Find("Sprite").GetComponent<SpriteRenderer>().enabled);
        Assert.True(Loop.RunUntil(() => brawler == null, 20), Log());
        Assert.True(Loop.RunUntil(() => _ui.fsm.ActiveStateName == "LevelComplete"), Log());
        Assert.True(!Loop.Errors.Any(), Log());
    }

    [Fact]
    public void BurstsCalmABrawlAndAnUpgradedTableStaysWhole()
    {
        TavernBrawl("tableBrawlBurst", true);
        for (int i = 0; i < 20 && _table.GetComponent<StateTableBrawl>() != null; i++)
        {
            Loop.Click(_table.gameObject);
            Loop.Run(0.5f);
        }
        Assert.Equal("tableFree", _table.usableStateFSM.ActiveStateName);
        Assert.NotNull(_table.GetComponent<StateSimple>());
        Assert.True(!Loop.Errors.Any(), Log());
    }

    [Fact]
    public void ABrawlLeftAloneEndsTheLevel()
    {
        TavernBrawl("tableBrawl");
        Assert.True(Loop.RunUntil(() => _ui.fsm.ActiveStateName == "LevelComplete", 15), Log());
        Assert.Null(GameObject.Find("Meggie").GetComponent<Controllable>());
        Transform ultimate = _table.transform.Find("BrawlParticlesUltimate");
        Assert.True(ultimate.GetComponent<ParticleSystem>().isPlaying && ultimate.GetComponent<Animator>().triggers.Contains("Start"));
        Assert.True(!Loop.Errors.Any(), Log());
    }

    [Fact]
    public void AnOrderServedInTimeCountsTheMindReaderAndLeavesTheCustomersTrayAsItWas()
    {
        List<string> served = null, tray = null;
        ActionEvHandler onService = (sender, hash) =>
        {
            if (!(sender is ActionRequireItemBrawl)) return;
            served = (List<string>)hash["itemID"];
            tray = ((Action)sender).GetComponent<Inventory>().items;
        };
        Action.OnActionServiceEv += onService;
        try
        {
            _ui = Play("4_1", Tavern, l => _table = BuildTavern(l, "tableBrawl"));
            Assert.True(Loop.RunUntil(Gameplay), Log());
            Loop.Click(GameObject.Find("CoffeeMachine"));
            Assert.True(Loop.RunUntil(() => GameObject.Find("Brawler")?.GetComponent<ActionRequireItemBrawl>()?.IsActionFired() == true), Log());
            Assert.True(PlayerProfile.Data.Achievements.First(a => a.id == "achi_mind_reader").completed);

            Loop.Click(_table.gameObject);
            Assert.True(Loop.RunUntil(() => served != null), Log());
            Assert.Equal(new[] { "coffee" }, served);
            Assert.Empty(tray);
            Assert.True(!Loop.Errors.Any(), Log());
        }
        finally
        {
            Action.OnActionServiceEv -= onService;
        }
    }

    // ---- J53 movie set: after its break the director calls the scene's actors (one wants a coffee first), asks for the
    // lights, the scene plays its lines, the director pays the actors and cuts; one scene to play in level 5_1

    private static string Said(string actor) { return Find<BubbleSpeechPrefab>("TextBubble_" + actor)?.text.text; }

    [Fact]
    public void TheDirectorCallsActorsAsksForPropsThenTheScenePlaysItsLinesAndActorsArePaidWithTips()
    {
        Usable set = null;
        _ui = Play("5_1", MovieSetScene, l => set = BuildMovieSet(l));
        Assert.True(Loop.RunUntil(() => set != null && set.GetComponent<StateSetRequireActors>() != null, 30), Log());
        Assert.True(Loop.RunUntil(() => Find<ActionActorRequireItem>("ActorA")?.IsActionFired() == true && Find<ActionAct>("ActorB") != null), Log());
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Loop.Click(GameObject.Find("ActorSpot1"));
        Assert.True(Loop.RunUntil(() => set.GetComponent<StateRequireSetUp>() != null), Log());
        ActionDirector director = null;
        Assert.True(Loop.RunUntil(() => (director = Find<ActionDirector>("Oskar"))?.IsActionFired() == true), Log());
        Assert.Equal(new[] { "lights" }, director.recentRequireItemList);

        Loop.Click(GameObject.Find("lights"));
        Assert.True(Loop.RunUntil(() => set.GetComponent<StatePlayingScene>() != null), Log());
        Assert.True(Loop.RunUntil(() => Said("ActorA") == "Frankly, my dear..."), Log());
        Assert.True(Loop.RunUntil(() => Said("ActorB") == "...I don't give a damn."), Log());
        int score = TMLevel.Instance.Score;
        Assert.True(Loop.RunUntil(() => Said("Oskar") == "Cut!", 15), Log());
        Assert.Equal(score + 10 + 2 * 250 + 10, TMLevel.Instance.Score);
        Assert.True(Loop.RunUntil(() => set.GetComponent<StateBreak>() != null && GameObject.Find("ActorA") == null), Log());
        Assert.Equal(1, TMLevel.Instance.scenesPlayed);
        Assert.Equal(1, PlayerProfile.Data.Achievements.First(a => a.id == "achi_movie_scenes").progress);

        Assert.True(Loop.RunUntil(() => GameObject.Find("Oskar") == null, 10), Log());
        Assert.True(Loop.RunUntil(() => _ui.fsm.ActiveStateName == "LevelComplete", 40), Log());
        Assert.False(set.GetComponent<Collider2D>().enabled);
        Assert.True(!Loop.Errors.Any(), Log());
    }

    // ---- J54 theater: two viewers queue at the door; checked tickets let them in for points, the movie runs, they leave

    [Fact]
    public void CheckedTicketsLetTheAudienceInForPointsThenTheMovieRunsAndTheAudienceLeaves()
    {
        Usable theater = null;
        _ui = Play("5_2", TheaterScene, l => theater = BuildTheater(l));
        Assert.True(Loop.RunUntil(Gameplay), Log());
        Loop.Click(theater.gameObject);
        Loop.Run(2);
        Assert.Equal("theaterEmpty", theater.usableStateFSM.ActiveStateName);
        Assert.True(Loop.RunUntil(() => theater.nodeNPC.previousNode.Character?.GetComponent<ActionSimple>() != null && Find<ActionTheaterLine>("Viewer")?.IsActionFired() == true), Log());

        Loop.Click(theater.gameObject);
        Assert.True(Loop.RunUntil(() => theater.GetComponent<StateTheaterWait>() != null, 20), Log());
        Assert.Equal(20 + 25, TMLevel.Instance.Score);
        Usable hall = Find<Usable>("TheaterInside");
        Assert.True(Loop.RunUntil(() => hall.nodeNPC.Character != null && hall.nodeNPC.previousNode.Character != null), Log());
        CutoutCounter timer = theater.transform.Find("Timer").GetComponent<CutoutCounter>();
        Loop.Run(3);
        Assert.InRange(timer.Value, 0.4f, 0.6f);
        Assert.True(Loop.RunUntil(() => theater.GetComponent<StateTheaterEmpty>() != null, 10), Log());
        Assert.InRange(timer.Value, -0.012f, 0.012f);
        Assert.True(Loop.RunUntil(() => GameObject.Find("Viewer") == null, 20), Log());
        Assert.Equal(1, PlayerProfile.Data.Achievements.First(a => a.id == "achi_movie_screenings").progress);
        Assert.True(!Loop.Errors.Any(), Log());
    }

    // ---- J55 decor NPCs (level 4_2): the dog by its place, a kid who feeds it, the bard who joins the seated group,
    // the fireplace

    [Fact]
    public void TheDogEmotesByItsPlaceTheBardJoinsAGroupForACoffeeAndTheFireBurnsDown()
    {
        Usable fire = null;
        _ui = Play("4_2", Tavern, l => fire = BuildDecor(l));
        PlayerProfile.Data.Hints.Add("Wood");
        ActionDogFeeding dog = null;
        Assert.True(Loop.RunUntil(() => (dog = Find<ActionDogFeeding>("Dog"))?.IsActionFired() == true), Log());
        Assert.True(Loop.RunUntil(() => dog.aData.emot == "bark_idle", 8), Log());
        Assert.True(Loop.RunUntil(() => Find<ActionRequireItem>("Bard")?.IsActionFired() == true), Log());
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Loop.Click(GameObject.Find("Stage"));
        int score = TMLevel.Instance.Score;
        NodeFollower seat = Find<Usable>("Table1").nodeNPC.followerNodes[1];
        Assert.True(Loop.RunUntil(() => seat.Character?.name == "Bard" && TMLevel.Instance.Score == score + 30), Log());

        Assert.True(Loop.RunUntil(() => dog.aData.emot == "sniffair"), Log());
        Loop.Click(GameObject.Find("DogPlace"));
        Assert.True(Loop.RunUntil(() => Said("Meggie") == "Stop!"), Log());
        Assert.True(Loop.RunUntil(() => GameObject.Find("Kid") == null), Log());
        Assert.NotNull(GameObject.Find("DogPlace").GetComponent<StateRequireFeeding>());

        Assert.True(fire.transform.Find("Ashes").gameObject.activeSelf);
        Loop.Click(fire.gameObject);
        Assert.True(Loop.RunUntil(() => fire.transform.Find("Fire").gameObject.activeSelf, 8), Log());
        Assert.False(fire.transform.Find("Ashes").gameObject.activeSelf);
        Assert.True(Loop.RunUntil(() => fire.transform.Find("Embers").gameObject.activeSelf, 5), Log());
        Assert.True(Loop.RunUntil(() => fire.transform.Find("Ashes").gameObject.activeSelf, 5), Log());
        Assert.True(!Loop.Errors.Any(), Log());
    }

    // ---- J56 hidden objects and collectibles, in level 1_1

    private class Entered : StateMachineBehaviour
    {
        public int count;
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { if (stateInfo.IsName("MouseHide")) count++; }
    }

    [Fact]
    public void HiddenThingsAppearAndAreCaughtByClicksAndTheMouseGivesPointsAndIsRecorded()
    {
        int picked = 0;
        ActionEvHandler onPicked = (sender, hash) => picked += (string)hash["hidden_object"] == "yes" ? 1 : 0;
        Action.OnActionHiddenPicked += onPicked;
        try
        {
            _ui = Play("1_1", LevelScene.Name, BuildHidden);
            var runaway = new Entered();
            OnSceneLoaded(LevelScene.Name, () => GameObject.Find("Mouse2").GetComponent<Animator>().behaviours.Add(runaway));
            Assert.True(Loop.RunUntil(Gameplay), Log());
            GameObject mouse = GameObject.Find("Mouse");
            Assert.True(mouse.GetComponent<Collider2D>().enabled);
            Loop.Click(mouse);
            Assert.True(TMLevel.Instance.isMouseCollected && TMLevel.Instance.Score == 100);

            HiddenObject found = null;
            Assert.True(Loop.RunUntil(() => (found = Object.FindObjectsOfType<HiddenObject>().FirstOrDefault(h => !(h is HidingObject))) != null, 5), Log());
            Loop.Step();
            Loop.Click(found.gameObject);
            Assert.Equal(1, picked);
            Assert.True(Loop.RunUntil(() => !found.gameObject.activeSelf, 1), Log());

            HidingObject cat = null;
            Assert.True(Loop.RunUntil(() => (cat = Object.FindObjectOfType<HidingObject>()) != null && cat.isHiding, 6), Log());
            Loop.Click(cat.gameObject);
            Assert.Equal(1, picked);
            Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<HidingObject>()?.isHiding == false, 4), Log());
            Loop.Step();
            Loop.Click(Object.FindObjectOfType<HidingObject>().gameObject);
            Assert.Equal(2, picked);
            Assert.Equal(1, runaway.count);

            Assert.True(Loop.RunUntil(() => _ui.fsm.ActiveStateName == "LevelComplete", 90), Log());
            Assert.Contains("<mouse>True</mouse>", PlayerPrefs.GetString("PlayerProfile_Sam"));
            Assert.True(!Loop.Errors.Any(), Log());
        }
        finally
        {
            Action.OnActionHiddenPicked -= onPicked;
        }
    }
}
