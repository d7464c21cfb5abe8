// Test helper: the special levels' scene content, added to level 1_1's scene pieces (LevelScene) as their scenes hold it.
using System;
using Object = UnityEngine.Object;
using StandIn;
using TM.Tavern;
using UnityEngine;
using UnityEngine.UI;
using static LevelScene;

public static class SpecialLevelScene
{
    public const string Tavern = "04_tavern";

    /// <summary>What every level scene here holds besides level 1_1's: the in-game tutorial manager, the pop-up frame
    /// (with the icons of the achievements these levels count).</summary>
    public static void Common(Transform location)
    {
        Go("TMInGameTutorialManager", location).AddComponent<TMInGameTutorialManager>();
        var popup = Go("PopupFrame", location).AddComponent<PopupFrame>();
        popup.animator = popup.gameObject.AddComponent<Animator>();
        popup.title = Ui<Text>("Title", popup.transform);
        popup.descriptoion = Ui<Text>("Description", popup.transform);
        popup.icon = Ui<Image>("Icon", popup.transform);
        foreach (string id in new[] { "achi_mind_reader", "achi_movie_scenes", "achi_movie_screenings" })
            Loop.Register("Prefabs/Achievements/" + id, Sprite(10, 10));
        Loop.Prefab("Prefabs/BubbleSpeech/BubbleSpeechText", b =>
        {
            b.AddComponent<RectTransform>();
            b.AddComponent<BubbleSpeechPrefab>().text = Ui<Text>("Text", b.transform);
            Ui<Image>("Tip", b.transform);
        });
    }

    /// <summary>Actors' prefabs (and their animation clips) built as level 1_1's customer.</summary>
    public static void Actors(params string[] names)
    {
        foreach (string name in names)
        {
            foreach (string emot in new[] { "idle", "walk", "order", "talk", "sit", "showbelly", "sniffair", "bark_idle" })
                foreach (string clip in new[] { emot, emot + "_n", emot + "_e", emot + "_s", emot + "_w" })
                    Loop.Register("Prefabs/Actors/Animator/" + name + "/" + clip, new AnimationClip { name = clip });
            Loop.Prefab("Prefabs/Actors/" + name, c =>
            {
                c.transform.position = new Vector3(-8, -4, 0);
                Actor(c, Character.CharacterType.generic).collider = c.AddComponent<BoxCollider2D>();
                c.AddComponent<Bubble>();
            });
        }
    }

    /// <summary>An action FSM prefab from its text ("start STATE" and "FROM EVENT TO" lines).</summary>
    public static void ActionFsm(string name, string text)
    {
        Loop.Prefab("Prefabs/ActionFSM/" + name, f => f.AddComponent<PlayMakerFSM>().Load(text));
    }

    /// <summary>A bubble (named as Usable.Start looks one up): item image, tips, a meter of five hearts.</summary>
    public static ImageBubble Bubble<TMeter>(Transform parent, string name) where TMeter : SatisfactionMetter
    {
        GameObject go = Go(name, parent);
        go.AddComponent<RectTransform>();
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
        { animationClips = new[] { new AnimationClip { name = "BubbleShow", length = 0.2f }, new AnimationClip { name = "BubbleHide", length = 0.2f } } };
        var bubble = go.AddComponent<ImageBubble>();
        bubble.background = Ui<Image>("Background", go.transform).rectTransform;
        bubble.images.Add(Ui<Image>("Item", bubble.background));
        bubble.tip = Ui<Image>("Tip", go.transform).rectTransform;
        bubble.thinking = Ui<Image>("Thinking", go.transform).rectTransform;
        GameObject meter = Go("Meter", go.transform);
        meter.AddComponent<RectTransform>();
        bubble.satisfactionMeter = meter.AddComponent<TMeter>();
        for (int i = 0; i < 5; i++) Ui<Image>("Heart", meter.transform);
        return bubble;
    }

    private static ImageBubble Bubble<TMeter>(Usable usable) where TMeter : SatisfactionMetter { return usable.imageBubble = Bubble<TMeter>(usable.transform, "Bubble_" + usable.name); }

    /// <summary>Sets private serialized fields as the inspector would.</summary>
    public static void Set(object target, params object[] fieldsAndValues)
    {
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
            target.GetType().GetField((string)fieldsAndValues[i], System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, fieldsAndValues[i + 1]);
    }

    /// <summary>The tavern: a group table (a queue node before it, two seats, its bubble with the tavern meter, brawl bar,
    /// particles and a star, its broken look) whose brawl state is <paramref name="brawl"/>; the brawl manager, the camera's shaker.</summary>
    public static Usable BuildTavern(Transform location, string brawl)
    {
        Common(location);
        Camera.main.gameObject.AddComponent<CameraShaker>();
        Usable table = Station("Table1", "TableGroup", "tableFree", 2, -2, location);
        table.usableStateFSM.AddTransition("tableFree", "OnBrawl", brawl).AddTransition(brawl, "OnService", "tableFree").AddTransition(brawl, "OnDestroy", "tableDestroyed");
        table.nodeNPC.previousNode = Go("NodeQueue", table.nodeContainer.transform, 2, 1).AddComponent<NodeQueue>();
        table.nodeNPC.followerNodes = new[] { Go("Seat", table.nodeContainer.transform, 3, -1).AddComponent<NodeFollower>(), Go("Seat", table.nodeContainer.transform, 1, -1).AddComponent<NodeFollower>() };
        table.gameObject.AddComponent<UpgradableLinker>();
        Go("Sprite", table.transform).AddComponent<SpriteRenderer>();
        GameObject broken = Go("Destroyed", table.transform);
        broken.AddComponent<SpriteRenderer>().enabled = false;
        broken.SetActive(false);
        Bubble<SatisfactionMeterTavern>(table);
        var bar = Go("ProgressBar", table.transform).AddComponent<FillCounter>();
        bar.fill = Go("Fill", bar.transform).transform;
        bar.gameObject.SetActive(false);
        Go("BrawlParticles", table.transform).AddComponent<ParticleSystem>().gameObject.SetActive(false);
        GameObject ultimate = Go("BrawlParticlesUltimate", table.transform);
        ultimate.AddComponent<ParticleSystem>();
        ultimate.AddComponent<Animator>();
        ultimate.SetActive(false);
        GameObject stars = Go("BrawlAnim", table.transform);
        stars.AddComponent<BrawlAnim>();
        Go("Star", stars.transform);
        var manager = Go("BrawlManager", location).AddComponent<BrawlManager>();
        manager.brawlCalmIncrementSpeed = 4;
        manager.brawlCalmMaxIncrement = 2;
        for (int i = 0; i < 2; i++)
        {
            GameObject fx = Go("Smash", location);
            fx.AddComponent<Animator>();
            fx.SetActive(false);
            manager.objectsToAnimate.Add(fx);
        }
        Actors("Brawler");
        ActionFsm("actionThinkAboutSitFSM", "start actionThinkAboutSit\nactionThinkAboutSit onTimeout actionOrderBrawl\n" +
            "actionOrderBrawl onBrawl actionBrawl\nactionOrderBrawl onService actionDrink\n* onService actionLeave\n* onTimeout actionLeave");
        return table;
    }

    public const string MovieSetScene = "05_movie_set";

    /// <summary>The movie set: the set (the director's chair its node, its bubble, an FSM from break to calling actors,
    /// setting up and playing a scene), two actors' spots, the lights the director may ask for.</summary>
    public static Usable BuildMovieSet(Transform location)
    {
        Common(location);
        Usable set = Station("MovieSet", "MovieSet", "setBreak", 0, 4, location);
        set.usableStateFSM.Load("setBreak OnTimeout setRequireActors\nsetRequireActors OnService setRequireSetUp\nsetRequireActors OnTimeout setBreak\n" +
            "setRequireSetUp OnService setPlaying\nsetRequireSetUp OnTimeout setBreak\nsetPlaying OnTimeout setBreak");
        set.gameObject.AddComponent<BoxCollider2D>();
        Go("Backstage", location, 8, 4).AddComponent<Node>();
        Bubble<SatisfactionMetter>(set);
        var controller = set.gameObject.AddComponent<MovieSetController>();
        for (int i = 1; i <= 2; i++) Station("ActorSpot" + i, "ActorSpot", null, -4 + 8 * (i - 1), 2, location).initState = "actorSpot";
        GameObject lights = Go("lights", location, -6, 0);
        lights.AddComponent<SpriteRenderer>();
        lights.AddComponent<BoxCollider2D>();
        var helper = lights.AddComponent<MovieSetHelperUsable>();
        helper.initState = "lightsHelper";
        helper.directorsChairUsable = set;
        helper.nodeContainer = Go("Nodes", lights.transform, -6, 0);
        Go("NodePlayer", helper.nodeContainer.transform, -6, -1, "NodePlayable").AddComponent<Node>();
        Set(controller, "helpers", new System.Collections.Generic.List<MovieSetHelperUsable> { helper });
        Actors("Oskar", "ActorA", "ActorB");
        ActionFsm("actionDirectorWaitFSM", "start actionDirectorWait\nactionDirectorWait onTimeout actionDirectorCall\nactionDirectorCall onTimeout actionDirector\n" +
            "actionDirectorCall onService actionDirectorWait\nactionDirector onService actionDirectorWatch\nactionDirector onTimeout actionDirectorWait\n" +
            "actionDirectorWatch onTimeout actionDirectorCash\nactionDirectorCash onTimeout actionDirectorQuote\nactionDirectorQuote onTimeout actionDirectorWait\n* onService actionLeave");
        ActionFsm("actionActorCoffeeFSM", "start actionActorCoffee\nactionActorCoffee onService actionAct\n* onTimeout actionLeave");
        ActionFsm("actionActFSM", "start actionAct\n* onTimeout actionLeave\n* onService actionLeave");
        return set;
    }

    public const string TheaterScene = "05_theater";

    /// <summary>The theater: its door (animator, ticket control, movie timer, exit room) with a queue node before it, and
    /// the hall inside with two seats; movies of 6 s.</summary>
    public static Usable BuildTheater(Transform location)
    {
        Common(location);
        Set(Object.FindObjectOfType<TMLevel>(), "_movieDuration", 6f);
        Usable theater = Station("Theater", "Theater", "theaterEmpty", 0, 4, location);
        theater.usableStateFSM.Load("theaterEmpty OnService theaterEntering\ntheaterEntering OnTimeout theaterWait\ntheaterWait OnTimeout theaterLeaving\ntheaterLeaving OnTimeout theaterEmpty");
        theater.animator = theater.gameObject.AddComponent<Animator>();
        Go("ticketControl", theater.transform).AddComponent<SpriteRenderer>();
        Go("ExitRoom", theater.transform).SetActive(false);
        GameObject timer = Go("Timer", theater.transform);
        Set(timer.AddComponent<CutoutCounter>(), "_rendererToCut", timer.AddComponent<SpriteRenderer>(), "_arrow", Go("Arrow", timer.transform).transform);
        timer.SetActive(false);
        Bubble<SatisfactionMetter>(theater);
        var queue = Go("NodeQueue", theater.nodeContainer.transform, 2, 5).AddComponent<NodeQueueTheater>();
        queue.imageBubble = Bubble<SatisfactionMetter>(queue.transform, "Bubble");
        theater.nodeNPC.previousNode = queue;
        Usable hall = Station("TheaterInside", "TheaterInside", null, 0, 8, location);
        hall.initState = "theaterInside";
        hall.nodeNPC.previousNode = Go("Seat", hall.nodeContainer.transform, 1, 9).AddComponent<NodeQueue>();
        Actors("Viewer");
        ActionFsm("actionTheaterArriveFSM", "start actionTheaterArrive\nactionTheaterArrive onTimeout actionTheaterLine\nactionTheaterLine onService actionTheaterInside\n* onTimeout actionLeave");
        return theater;
    }

    /// <summary>The tavern's decor: the dog's place (its bed beside it), the fireplace (fire, embers or ashes shown by its
    /// state), the entertainer's stage (his home seat in it).</summary>
    public static Usable BuildDecor(Transform location)
    {
        BuildTavern(location, "tableBrawl");
        Usable place = Station("DogPlace", "DogPlace", "dogRequireFeeding", -5, -2, location);
        place.usableStateFSM.Load("dogRequireFeeding OnService dogFeedingInProgress\ndogFeedingInProgress OnTimeout dogFed\ndogFeedingInProgress OnService dogRequireFeeding");
        place.gameObject.AddComponent<BoxCollider2D>();
        Bubble<SatisfactionMetter>(place);
        Go("DogBed", location, -6, -3).AddComponent<Node>();
        Usable fire = Station("Fireplace", "Fireplace", "fireplaceUnlit", 6, -2, location);
        fire.usableStateFSM.Load("fireplaceUnlit OnService fireplaceReady\nfireplaceReady OnTimeout fireplaceWeak\nfireplaceWeak OnTimeout fireplaceUnlit\n* OnService fireplaceReady");
        Bubble<SatisfactionMetter>(fire);
        var changer = fire.gameObject.AddComponent<GameObjectChanger>();
        Type linker = typeof(GameObjectChanger).GetNestedType("Linker", System.Reflection.BindingFlags.NonPublic);
        var linkers = (System.Collections.IList)typeof(GameObjectChanger).GetField("_linkers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(changer);
        foreach (string[] look in new[] { new[] { "fireplaceReady", "Fire" }, new[] { "fireplaceWeak", "Embers" }, new[] { "fireplaceUnlit", "Ashes" } })
        {
            object link = Activator.CreateInstance(linker);
            linker.GetField("id").SetValue(link, look[0]);
            linker.GetField("go").SetValue(link, Go(look[1], fire.transform));
            linkers.Add(link);
        }
        Usable stage = Station("Stage", "Stage", null, -3, 4, location);
        stage.initState = "stage";
        Bubble<SatisfactionMetter>(stage);
        Go("Node", Go("Slots", stage.transform, -2, 5).transform, -2, 5).AddComponent<Node>();
        Actors("Dog", "Kid", "Guest", "Bard");
        ActionFsm("actionFeedingFSM", "start actionFeeding\n* onService actionLeave\n* onTimeout actionLeave");
        ActionFsm("actionEntertainerFSM", "start actionEntertainer\nactionEntertainer onService actionEntertainerRequireItem\n" +
            "actionEntertainerRequireItem onService actionEntertaining\n* onTimeout actionEntertainer");
        return fire;
    }

    /// <summary>Hidden objects for level 1_1's scene: a ring and a key spawned by their manager (after 2 s, then every 1-2 s),
    /// a cat that peeks out (every 2-3 s for 1 s), a mouse to catch within 5 s (its collider off in the shop) and one that
    /// runs off after 1 s.</summary>
    public static void BuildHidden(Transform location)
    {
        Common(location);
        Set(Go("HiddenObjects", location).AddComponent<HiddenObjectsManager>(), "_startDelay", 2f, "_minTime", 1f, "_maxTime", 2f);
        foreach (string name in new[] { "Ring", "Key" }) Thing<HiddenObject>(name, GameObject.Find("HiddenObjects").transform);
        var seek = Go("HideNSeek", location).AddComponent<HideNSeekManager>();
        seek.showTime = 1;
        seek.minInterval = 2;
        seek.maxInterval = 3;
        Thing<HidingObject>("Cat", seek.transform).animationS = "cat";
        foreach (string name in new[] { "Mouse", "Mouse2" })
        {
            var mouse = Thing<Collectible>(name, location);
            mouse.animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "MouseHide", length = 0.5f } } };
            mouse.livingTime = name == "Mouse" ? 5 : 1;
        }
        GameObject.Find("Mouse").AddComponent(typeof(Collectible).Assembly.GetType("DisableColliderInShop"));
    }

    private static T Thing<T>(string name, Transform parent) where T : MonoBehaviour
    {
        GameObject go = Go(name, parent, 3, 0);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<BoxCollider2D>();
        go.AddComponent<Node>();
        go.AddComponent<Animator>();
        T thing = go.AddComponent<T>();
        if (thing is Collectible) (thing as Collectible).animator = go.GetComponent<Animator>();
        return thing;
    }
}
