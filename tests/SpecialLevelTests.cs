/*
 * Plays whole levels end to end through a simulated game loop. Each test boots, registers a scene
 * builder, makes a profile and picks the level and timeline, then advances frames with Loop until
 * conditions hold, asserting on usable states, scores, speech bubbles and achievement progress.
 * Fields carry what the scene callbacks and the static event handlers capture, so tests can read
 * them after the level has started. Dispose unsubscribes those handlers and resets the static
 * satisfaction modifier and chosen timeline, so the next test starts from the defaults.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static SpecialLevelScene;

/// <summary>
/// The test framework calls Dispose after each test, so every test gets a fresh instance and a
/// fresh world.
/// </summary>
public class SpecialLevelTests : WorldTest, System.IDisposable
{
    /// <summary>
    /// Set by Play; tests wait on its fsm reaching "LevelComplete" to know the level has ended.
    /// </summary>
    private TMUIManager _ui;
    /// <summary>
    /// Assigned inside the scene-build callback, so it stays null until the scene loads; waits
    /// check it for null before using it.
    /// </summary>
    private Usable _table;
    /// <summary>
    /// Filled by OnService on the first brawl-order service; _served staying null means no such
    /// service has happened yet.
    /// </summary>
    private List<string> _served, _tray;
    /// <summary>
    /// Incremented by OnPicked only for pick events whose "hidden_object" entry is "yes".
    /// </summary>
    private int _picked;

    /// <summary>
    /// The Action events are static and outlive this instance, so without these removals a later
    /// test's events would still call into this disposed test.
    /// </summary>
    public new void Dispose()
    {
        Action.OnActionServiceEv -= OnService;
        Action.OnActionHiddenPicked -= OnPicked;
        Satisfaction.globalSatisfactionSpeedModifier = 1f;
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        base.Dispose();
    }

    /// <summary>
    /// Runs the loop until the condition holds, for at most the given seconds (60 by default); on
    /// timeout the test fails with the loop's log as the message.
    /// </summary>
    private static void Until(System.Func<bool> condition, float seconds = 60) { Assert.True(Loop.RunUntil(condition, seconds), Log()); }

    /// <summary>
    /// Fails the test if the loop recorded any error during the run.
    /// </summary>
    private static void NoErrors() { Assert.True(!Loop.Errors.Any(), Log()); }

    // Boots, builds the level's scene as it loads, and starts the level's gameplay from the in-game menu.
    private void Play(string level, string scene, System.Action<Transform> build)
    {
        Boot();
        // Registers the builder, so the scene's objects are created when the scene loads and not
        // before.
        LevelScene.Add(scene, build);
        NewProfile("Sam");
        TMInitManager.currentLevel = level;
        // Skips the intro; Dispose puts the timeline back to Intro.
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Gameplay;
        _ui = LevelScene.UIManager();
    }

    /// <summary>
    /// False while no TMLevel exists, because the null from ?. never equals Gameplay.
    /// </summary>
    private static bool Gameplay() { return Object.FindObjectOfType<TMLevel>()?.currentTimelineType == TMLevel.TimelineType.Gameplay; }

    /// <summary>
    /// Returns null when no object has that name or it lacks a T; GameObject.Find sees only active
    /// objects.
    /// </summary>
    private static T Find<T>(string name) where T : Component { GameObject go = GameObject.Find(name); return go == null ? null : go.GetComponent<T>(); }

    /// <summary>
    /// Null when the actor shows no speech bubble.
    /// </summary>
    private static string Said(string actor) { return Find<BubbleSpeechPrefab>("TextBubble_" + actor)?.text.text; }

    /// <summary>
    /// First throws if the profile has no achievement with that id.
    /// </summary>
    private static int Progress(string achievement) { return PlayerProfile.Data.Achievements.First(a => a.id == achievement).progress; }

    // ---- tavern brawls (level 3_2): a group thinks at its table, orders, and brawls at its threshold (2 hearts)

    private Character TavernBrawl(string brawlState, bool upgraded = false)
    {
        // The upgrade flag is set while the table is built, before the level runs, so the brawl
        // starts with it in place.
        Play("3_2", Tavern, l => (_table = BuildTavern(l, brawlState)).GetComponent<UpgradableLinker>().isUpgraded = upgraded);
        // The StateTableBrawl component appears only once the table's brawl state has started.
        Until(() => _table != null && _table.GetComponent<StateTableBrawl>() != null);
        return _table.nodeNPC.Character;
    }

    [Fact]
    public void AGroupLowOnHeartsBrawlsHoldingCalmsItAndTheTableIsBroken()
    {
        Character brawler = TavernBrawl("tableBrawl");
        // The group starts at 40 satisfaction or below and is already brawling.
        Assert.True(brawler.GetComponent<Satisfaction>().SatisfactionLevel <= 40 && brawler.GetComponent<ActionBrawl>() != null);
        FillCounter bar = _table.transform.Find("ProgressBar").GetComponent<FillCounter>();
        Loop.Run(1);
        // After one second the brawl bar sits around half full.
        Assert.InRange(bar.Value, 0.4f, 0.6f);

        Loop.Click(_table.gameObject);
        Until(() => Find<ActionCalmDown>("Meggie")?.IsActionFired() == true);
        float before = bar.Value;
        Loop.Run(2);
        // While Meggie calms, the bar grows by more than 0.2 in two seconds, and the brawl is
        // still going.
        Assert.True(bar.Value > before + 0.2f && _table.GetComponent<StateTableBrawl>() != null);
        Until(() => _table.transform.Find("Destroyed").gameObject.activeSelf, 6);
        Assert.Equal("tableDestroyed", _table.usableStateFSM.ActiveStateName);
        Assert.False(_table.transform.Find("Sprite").GetComponent<SpriteRenderer>().enabled);
        // The brawler leaves within 20 seconds of the table breaking.
        Until(() => brawler == null, 20);
        Until(() => _ui.fsm.ActiveStateName == "LevelComplete");
        NoErrors();
    }

    [Fact]
    public void BurstsCalmABrawlAndAnUpgradedTableStaysWhole()
    {
        TavernBrawl("tableBrawlBurst", true);
        // At most 20 clicks, half a second apart, stopping as soon as the brawl state is gone.
        for (int i = 0; i < 20 && _table.GetComponent<StateTableBrawl>() != null; i++)
        {
            Loop.Click(_table.gameObject);
            Loop.Run(0.5f);
        }
        Assert.Equal("tavernTable", _table.usableStateFSM.ActiveStateName);
        // calmed, the group orders again what its inventory holds (nothing: a brawl order keeps its items in its TMOrder),
        // so a click on the whole table serves it at once, for the quick bonus
        Until(() => Find<ActionRequireItemAfterBrawl>("Brawler")?.IsActionFired() == true);
        Loop.Click(_table.gameObject);
        Until(() => Find<ActionDestroy>("Brawler") != null, 2);
        Assert.Equal(20, TMLevel.Instance.Score);
        NoErrors();
    }

    [Fact]
    public void ABrawlLeftAloneEndsTheLevel()
    {
        TavernBrawl("tableBrawl");
        // Left alone, the brawl ends the level within 15 seconds and Meggie's Controllable is
        // gone.
        Until(() => _ui.fsm.ActiveStateName == "LevelComplete", 15);
        Assert.Null(Find<Controllable>("Meggie"));
        Transform ultimate = _table.transform.Find("BrawlParticlesUltimate");
        // The ultimate effect both plays its particles and has received the "Start" animator
        // trigger.
        Assert.True(ultimate.GetComponent<ParticleSystem>().isPlaying && ultimate.GetComponent<Animator>().triggers.Contains("Start"));
        NoErrors();
    }

    /// <summary>
    /// Handles only services of brawl orders. _tray keeps a reference to the inventory's list, so
    /// the assertion later sees its contents at that moment.
    /// </summary>
    private void OnService(object sender, Hashtable hash)
    {
        if (!(sender is ActionRequireItemBrawl)) return;
        _served = (List<string>)hash["itemID"];
        _tray = ((Action)sender).GetComponent<Inventory>().items;
    }

    [Fact]
    public void AnOrderServedInTimeCountsTheMindReaderAndLeavesTheCustomersTrayAsItWas()
    {
        // Subscribed before Play, so the first service is not missed.
        Action.OnActionServiceEv += OnService;
        Play("3_2", Tavern, l => _table = BuildTavern(l, "tableBrawl"));
        Until(Gameplay);
        // The coffee is made before the group orders; when the brawl order fires, the mind-reader
        // progress is 1.
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Until(() => Find<ActionRequireItemBrawl>("Brawler")?.IsActionFired() == true);
        Assert.Equal(1, Progress("achi_mind_reader"));

        Loop.Click(_table.gameObject);
        Until(() => _served != null);
        Assert.Equal(new[] { "coffee" }, _served);
        Assert.Empty(_tray);
        NoErrors();
    }

    // ---- movie set (level 3_4, one scene to play): after a break the director calls the scene's actors (one wants a
    // coffee first), asks for the lights, the scene plays its lines, the director pays the actors and cuts; the make-up
    // artist sits by her table from 0:01 until the timeline's end (1:00) sends her off

    [Fact]
    public void TheDirectorCallsActorsAsksForPropsThenTheScenePlaysItsLinesAndActorsArePaidWithTips()
    {
        Usable set = null;
        Play("3_4", MovieSetScene, l => set = BuildMovieSet(l));
        Until(() => set != null && set.GetComponent<StateSetRequireActors>() != null, 30);
        Until(() => Find<ActionActorRequireItem>("ActorA")?.IsActionFired() == true && Find<ActionAct>("ActorB") != null);
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Loop.Click(GameObject.Find("ActorSpot1"));
        Until(() => set.GetComponent<StateRequireSetUp>() != null);
        ActionDirector director = null;
        // The assignment inside the lambda keeps the last director found, so the director can be
        // read after the wait.
        Until(() => (director = Find<ActionDirector>("Oskar"))?.IsActionFired() == true);
        Assert.Equal(new[] { "lights" }, director.recentRequireItemList);

        Loop.Click(GameObject.Find("lights"));
        Loop.Click(GameObject.Find("Megaphone"));
        Until(() => set.GetComponent<StatePlayingScene>() != null);
        Until(() => Said("Meggie") == "Quiet on the set!");
        Until(() => Said("ActorA") == "Frankly, my dear...");
        Until(() => Said("ActorB") == "...I don't give a damn.");
        // Snapshot taken before the director cuts, so the next check counts only the scene's
        // payout.
        int score = TMLevel.Instance.Score;
        Until(() => Said("Oskar") == "Cut!", 15);
        // Expected gain is 10 + 500 + 10 = 520 points over the snapshot.
        Assert.Equal(score + 10 + 2 * 250 + 10, TMLevel.Instance.Score);
        Until(() => set.GetComponent<StateBreak>() != null && GameObject.Find("ActorA") == null);
        Assert.True(TMLevel.Instance.scenesPlayed == 1 && Progress("achi_movie_scenes") == 1);
        Assert.True(Find<ActionMakeUpArtist>("MakeUpArtist").IsActionFired());

        Until(() => GameObject.Find("Oskar") == null, 10);
        Until(() => GameObject.Find("MakeUpArtist") == null, 40);
        Until(() => _ui.fsm.ActiveStateName == "LevelComplete", 40);
        Assert.False(set.GetComponent<Collider2D>().enabled);
        NoErrors();
    }

    // ---- theater (level 3_5): viewers queue at the door; checked tickets let them in for points (20, then 25), the
    // movie runs, they leave; checking tickets with nobody waiting does nothing; late in the day the timeline opens the
    // door (0:41) and fills the timer over 4 s (0:42)

    [Fact]
    public void CheckedTicketsLetTheAudienceInForPointsThenTheMovieRunsAndTheAudienceLeaves()
    {
        Usable theater = null;
        Play("3_5", TheaterScene, l => theater = BuildTheater(l));
        Until(Gameplay);
        Loop.Click(theater.gameObject);
        Loop.Run(2);
        // Checking tickets with nobody waiting leaves the theater in theaterEmpty.
        Assert.Equal("theaterEmpty", theater.usableStateFSM.ActiveStateName);
        // A viewer stands on the node before the door and has said its line.
        Until(() => theater.nodeNPC.previousNode.Character != null && Find<ActionTheaterLine>("Viewer")?.IsActionFired() == true);

        Loop.Click(theater.gameObject);
        Until(() => theater.GetComponent<StateTheaterWait>() != null, 20);
        // Two admissions give 20 + 25 = 45 points.
        Assert.Equal(20 + 25, TMLevel.Instance.Score);
        Usable hall = Find<Usable>("TheaterInside");
        Until(() => hall.nodeNPC.Character != null && hall.nodeNPC.previousNode.Character != null);
        CutoutCounter timer = theater.transform.Find("Timer").GetComponent<CutoutCounter>();
        Loop.Run(3);
        // Three seconds into the movie, the timer is about half way.
        Assert.InRange(timer.Value, 0.4f, 0.6f);
        Until(() => theater.GetComponent<StateTheaterEmpty>() != null, 10);
        // The timer returns to zero, within ±0.012, once the theater is empty again.
        Assert.InRange(timer.Value, -0.012f, 0.012f);
        Until(() => GameObject.Find("Viewer") == null, 20);
        Assert.Equal(1, Progress("achi_movie_screenings"));

        Until(() => theater.animator.GetCurrentAnimatorStateInfo(0).IsName("door_open"), 30);
        // After the timeline opens the door, three seconds fill the timer about half way.
        Loop.Run(3);
        Assert.InRange(timer.Value, 0.4f, 0.6f);
        NoErrors();
    }

    // ---- decor NPCs (level 3_3): the dog by its place, a kid who comes to feed it, the bard who joins the seated
    // group for a coffee, the fireplace

    [Fact]
    public void TheDogEmotesByItsPlaceTheBardJoinsAGroupForACoffeeAndTheFireBurnsDown()
    {
        Usable fire = null;
        Play("3_3", Tavern, l => fire = BuildDecor(l));
        // Adds "Wood" to the profile's hints before gameplay starts.
        PlayerProfile.Data.Hints.Add("Wood");
        ActionDogFeeding dog = null;
        Until(() => (dog = Find<ActionDogFeeding>("Dog"))?.IsActionFired() == true);
        Until(() => dog.aData.emot == "bark_idle", 8);
        Until(() => Find<ActionRequireItem>("Bard")?.IsActionFired() == true);
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Loop.Click(GameObject.Find("Stage"));
        int score = TMLevel.Instance.Score;
        // The second follower node of Table1 is where the bard should end up seated.
        NodeFollower seat = Find<Usable>("Table1").nodeNPC.followerNodes[1];
        Until(() => seat.Character?.name == "Bard" && TMLevel.Instance.Score == score + 30);

        Until(() => dog.aData.emot == "sniffair");
        // Clicking the dog's place while the dog sniffs the air makes Meggie say "Stop!", and the
        // lad leaves.
        Loop.Click(GameObject.Find("DogPlace"));
        Until(() => Said("Meggie") == "Stop!");
        Until(() => GameObject.Find("Lad") == null);
        Assert.NotNull(Find<StateRequireFeeding>("DogPlace"));

        // The fire starts as ashes. A click lights it within 8 s, then it burns down to embers and
        // back to ashes within 5 s each.
        Assert.True(fire.transform.Find("Ashes").gameObject.activeSelf);
        Loop.Click(fire.gameObject);
        Until(() => fire.transform.Find("Fire").gameObject.activeSelf, 8);
        Assert.False(fire.transform.Find("Ashes").gameObject.activeSelf);
        Until(() => fire.transform.Find("Embers").gameObject.activeSelf, 5);
        Until(() => fire.transform.Find("Ashes").gameObject.activeSelf, 5);
        NoErrors();
    }

    // ---- hidden objects and collectibles, in level 1_1

    private void OnPicked(object sender, Hashtable hash) { _picked += (string)hash["hidden_object"] == "yes" ? 1 : 0; }

    /// <summary>
    /// Counts how often the animator it is attached to enters its "MouseHide" state.
    /// </summary>
    private class Entered : StateMachineBehaviour
    {
        public int count;
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { if (stateInfo.IsName("MouseHide")) count++; }
    }

    [Fact]
    public void HiddenThingsAppearAndAreCaughtByClicksAndTheMouseGivesPointsAndIsRecorded()
    {
        Action.OnActionHiddenPicked += OnPicked;
        Play("1_1", LevelScene.Name, BuildHidden);
        var runaway = new Entered();
        GameObject ranOff = null;
        // Attached when the scene loads, before gameplay, so Mouse2's first hide is counted.
        OnSceneLoaded(LevelScene.Name, () => (ranOff = GameObject.Find("Mouse2")).GetComponent<Animator>().behaviours.Add(runaway));
        Until(Gameplay);
        GameObject mouse = GameObject.Find("Mouse");
        Assert.True(mouse.GetComponent<Collider2D>().enabled);
        Loop.Click(mouse);
        // The mouse alone gives exactly 100 points.
        Assert.True(TMLevel.Instance.isMouseCollected && TMLevel.Instance.Score == 100);

        HiddenObject found = null;
        // Any hidden object that is not a HidingObject.
        Until(() => (found = Object.FindObjectsOfType<HiddenObject>().FirstOrDefault(h => !(h is HidingObject))) != null, 5);
        Loop.Step();
        Loop.Click(found.gameObject);
        Assert.Equal(1, _picked);
        Until(() => !found.gameObject.activeSelf, 1);

        HidingObject cat = null;
        Until(() => (cat = Object.FindObjectOfType<HidingObject>()) != null && cat.isHiding, 6);
        Loop.Click(cat.gameObject);
        // A click while the cat is hiding does not count as a pick.
        Assert.Equal(1, _picked);
        Until(() => Object.FindObjectOfType<HidingObject>()?.isHiding == false, 4);
        Loop.Step();
        cat = Object.FindObjectOfType<HidingObject>();
        cat.destroy = true; // caught for good: no more shows
        Loop.Click(cat.gameObject);
        Assert.Equal(2, _picked);
        // Mouse2 hid once and was then destroyed; Unity's == reports destroyed objects as null,
        // and clicking one throws.
        Assert.Equal(1, runaway.count);
        Assert.True(ranOff == null);
        Assert.Throws<System.InvalidOperationException>(() => Loop.Click(ranOff));

        Until(() => _ui.fsm.ActiveStateName == "LevelComplete", 90);
        // The saved profile records the collected mouse.
        Assert.Contains("<mouse>True</mouse>", PlayerPrefs.GetString("PlayerProfile_Sam"));
        NoErrors();
    }

    // ---- Phone75 (level 7_5): each ring of the phone gives Meggie's kid the next emotion of the list

    [Fact]
    public void EachPhoneRingGivesTheKidTheNextEmotion()
    {
        Play("7_5", Tavern, l =>
        {
            // The phone is given two emotions, handed out in order, one per ring.
            Set(LevelScene.Go("Phone75", l).AddComponent<Phone75>(), "_emotions", new[] { "worried", "angry" });
            LevelScene.Actor(LevelScene.Go("MeggieKid", l), Character.CharacterType.playable).collider = GameObject.Find("MeggieKid").AddComponent<BoxCollider2D>();
            foreach (string node in new[] { "gameplay_5_1", "gameplay_5_2" }) LevelScene.Go(node, l, 2).AddComponent<Node>();
            Actors("MeggieKid");
        });
        Until(Gameplay);
        foreach (string emotion in new[] { "worried", "angry" })
        {
            // Each new object with a StateSimple whose id is "phoneRinging" counts as one ring,
            // and the kid must show the matching emotion within a second.
            new GameObject("phone").AddComponent<StateSimple>().id = "phoneRinging";
            Until(() => Find<ActionStoryBackground>("MeggieKid")?.aData.emot == emotion, 1);
        }
        NoErrors();
    }
}
