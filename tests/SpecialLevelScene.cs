// Test helper: the special levels' scene content, added to level 1_1's scene (LevelScene) as their scenes hold it.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using TM.Tavern;
using UnityEngine;
using UnityEngine.UI;
using static LevelScene;

public static class SpecialLevelScene
{
    /// <summary>
    /// Tavern serves three levels in the tests: 3_2, 3_3 and 7_5 all load this scene name.
    /// </summary>
    public const string Tavern = "03_tavern", MovieSetScene = "03_movie_set", TheaterScene = "03_theater";
    /// <summary>
    /// Only non-public instance fields match, so Set and the Linker lookup cannot reach a public or
    /// static field.
    /// </summary>
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    // What each of these scenes holds besides level 1_1's: the tutorial manager, the pop-up frame, the text bubble prefab.
    private static void Common(Transform location)
    {
        Go("TMInGameTutorialManager", location).AddComponent<TMInGameTutorialManager>();
        var popup = Go("PopupFrame", location).AddComponent<PopupFrame>();
        popup.animator = popup.gameObject.AddComponent<Animator>();
        popup.title = Ui<Text>("Title", popup.transform);
        popup.descriptoion = Ui<Text>("Description", popup.transform);
        popup.icon = Ui<Image>("Icon", popup.transform);
        // These ids are the achievements the tests read with Progress; each gets a 10x10 object
        // registered at its resource path.
        foreach (string id in new[] { "achi_mind_reader", "achi_movie_scenes", "achi_movie_screenings" })
            Loop.Register("Prefabs/Achievements/" + id, Sprite(10, 10));
        Loop.Prefab("Prefabs/BubbleSpeech/BubbleSpeechText", b =>
        {
            b.AddComponent<RectTransform>();
            // Said in the tests reads this Text through the bubble's BubbleSpeechPrefab, so the
            // prefab must have it set.
            b.AddComponent<BubbleSpeechPrefab>().text = Ui<Text>("Text", b.transform);
            Ui<Image>("Tip", b.transform);
        });
    }

    // Actors' prefabs as level 1_1's customer (with a speech bubble) and their clips; an action FSM prefab from its text.
    public static void Actors(params string[] names)
    {
        // Each name yields 9 emotions times 5 variants, 45 clips. For "Dog", one path is
        // "Prefabs/Actors/Animator/Dog/walk_n", and the clip is named "walk_n".
        foreach (string name in names)
        {
            // The dog test waits for bark_idle and sniffair, so both must stay in this list.
            foreach (string emot in new[] { "idle", "walk", "order", "talk", "sit", "showbelly", "sniffair", "bark_idle", "make_up_sit" })
                foreach (string clip in new[] { emot, emot + "_n", emot + "_e", emot + "_s", emot + "_w" })
                    Loop.Register("Prefabs/Actors/Animator/" + name + "/" + clip, new AnimationClip { name = clip });
            Loop.Prefab("Prefabs/Actors/" + name, c =>
            {
                c.transform.position = new Vector3(-8, -4, 0);
                // Every actor is built as generic. BuildMovieSet turns MakeUpArtist into an npc
                // afterwards, so it must call Actors first.
                Actor(c, Character.CharacterType.generic).collider = c.AddComponent<BoxCollider2D>();
                c.AddComponent<Bubble>();
            });
        }
    }

    /// <summary>
    /// The text goes to Load unchanged, unlike Station's, where "; " becomes a line break.
    /// </summary>
    private static void Fsm(string name, string text) { Loop.Prefab("Prefabs/ActionFSM/" + name, f => f.AddComponent<PlayMakerFSM>().Load(text)); }

    // A bubble (on a usable, named as Usable.Start looks it up): item image, tips, a meter of five hearts.
    public static ImageBubble Bubble<TMeter>(Transform parent, string name) where TMeter : SatisfactionMetter
    {
        GameObject go = Go(name, parent);
        go.AddComponent<RectTransform>();
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
        { animationClips = new[] { new AnimationClip { name = "BubbleShow", length = 0.2f }, new AnimationClip { name = "BubbleHide", length = 0.2f } } };
        var bubble = go.AddComponent<ImageBubble>();
        bubble.background = Ui<Image>("Background", go.transform).rectTransform;
        // The item image sits under Background, not under the bubble root.
        bubble.images.Add(Ui<Image>("Item", bubble.background));
        bubble.tip = Ui<Image>("Tip", go.transform).rectTransform;
        bubble.thinking = Ui<Image>("Thinking", go.transform).rectTransform;
        // The meter object needs its RectTransform before the meter component is added.
        bubble.satisfactionMeter = Go("Meter", go.transform).AddComponent<RectTransform>().gameObject.AddComponent<TMeter>();
        // Five hearts. The tavern threshold of 2 hearts is 2/5 = 40%, the level the brawl test
        // checks with `<= 40`.
        for (int i = 0; i < 5; i++) Ui<Image>("Heart", bubble.satisfactionMeter.transform);
        return bubble;
    }

    /// <summary>
    /// The name follows the usable's, e.g. "Bubble_Fireplace" for the fireplace.
    /// </summary>
    private static Usable Bubbled(Usable usable) { usable.imageBubble = Bubble<SatisfactionMetter>(usable.transform, "Bubble_" + usable.name); return usable; }

    /// <summary>
    /// Without FSM text, state becomes the init state and no FSM state is passed on. With it, state
    /// is passed on and the text is loaded.
    /// </summary>
    private static Usable Station(string name, string state, float x, float y, Transform location, string fsm = null)
    {
        Usable usable = LevelScene.Station(name, name, fsm == null ? null : state, x, y, location);
        if (fsm == null) usable.initState = state;
        else usable.usableStateFSM.Load(fsm.Replace("; ", "\n"));
        return usable;
    }

    // Private serialized fields set as the inspector would.
    public static void Set(object target, params object[] fieldsAndValues)
    {
        // Arguments alternate field name and value. An odd count makes the index i + 1 run past
        // the end, and a name that matches no private instance field makes the call throw.
        for (int i = 0; i < fieldsAndValues.Length; i += 2) target.GetType().GetField((string)fieldsAndValues[i], Private).SetValue(target, fieldsAndValues[i + 1]);
    }

    // The tavern: a table for groups (a queue node, two seats, a bubble with the tavern meter, brawl bar, particles, a star,
    // a broken look) whose brawl state is `brawl`; the brawl manager, the camera's shaker.
    public static Usable BuildTavern(Transform location, string brawl)
    {
        // Common comes first, and BuildDecor relies on this call for it.
        Common(location);
        Camera.main.gameObject.AddComponent<CameraShaker>();
        Usable table = LevelScene.Station("Table1", "TableGroup", "tavernTable", 2, -2, location);
        // Every capital X is replaced, so no state or event name here may contain one. With
        // "tableBrawlBurst" the first line reads "tavernTable OnBrawl tableBrawlBurst".
        table.usableStateFSM.Load("tavernTable OnBrawl X\nX OnService tavernTable\nX OnDestroy tableDestroyed".Replace("X", brawl));
        table.nodeNPC.previousNode = Go("NodeQueue", table.nodeContainer.transform, 2, 1).AddComponent<NodeQueue>();
        // Index 1 is the seat at (1, -1), which the decor test watches for the bard.
        table.nodeNPC.followerNodes = new[] { Go("Seat", table.nodeContainer.transform, 3, -1).AddComponent<NodeFollower>(), Go("Seat", table.nodeContainer.transform, 1, -1).AddComponent<NodeFollower>() };
        table.gameObject.AddComponent<UpgradableLinker>();
        Go("Sprite", table.transform).AddComponent<SpriteRenderer>();
        // Starts hidden. The brawl test waits for it to show and for Sprite's renderer to be off.
        Go("Destroyed", table.transform).AddComponent<SpriteRenderer>().gameObject.SetActive(false);
        table.imageBubble = Bubble<SatisfactionMeterTavern>(table.transform, "Bubble_Table1");
        var bar = Go("ProgressBar", table.transform).AddComponent<FillCounter>();
        bar.fill = Go("Fill", bar.transform).transform;
        bar.gameObject.SetActive(false);
        Go("BrawlParticles", table.transform).AddComponent<ParticleSystem>().gameObject.SetActive(false);
        // The ultimate effect carries an Animator: the test left alone checks its particles play
        // and its "Start" trigger.
        Go("BrawlParticlesUltimate", table.transform).AddComponent<ParticleSystem>().gameObject.AddComponent<Animator>().gameObject.SetActive(false);
        Go("Star", Go("BrawlAnim", table.transform).AddComponent<BrawlAnim>().transform);
        var manager = Go("BrawlManager", location).AddComponent<BrawlManager>();
        manager.brawlCalmIncrementSpeed = 4;
        manager.brawlCalmMaxIncrement = 2;
        // Two Smash objects, both hidden by the next line until animated.
        for (int i = 0; i < 2; i++) manager.objectsToAnimate.Add(Go("Smash", location).AddComponent<Animator>().gameObject);
        manager.objectsToAnimate.ForEach(fx => fx.SetActive(false));
        Actors("Brawler");
        // Meggie is not built through Actors, so her no_no clip is registered on its own.
        Loop.Register("Prefabs/Actors/Animator/Meggie/no_no", new AnimationClip { name = "no_no" });
        Fsm("actionThinkAboutSitFSM", "start actionThinkAboutSit\nactionThinkAboutSit onTimeout actionOrderBrawl\n" +
            "actionOrderBrawl onBrawl actionBrawl\nactionOrderBrawl onService actionDrink\nactionBrawl onService actionOrderAfterBrawl\n* onService actionLeave\n* onTimeout actionLeave");
        return table;
    }

    // The movie set: the set (the director's chair its node, a bubble, its FSM from a break to calling actors, setting up
    // and playing a scene), two actors' spots, the lights the director may ask for, the backstage the director leaves to;
    // a megaphone (a helper the director never asks for) that says its line, the make-up table and its artist's chair.
    public static Usable BuildMovieSet(Transform location)
    {
        Common(location);
        // Any timeout before setPlaying falls back to setBreak. Only two services, actors then
        // set-up, reach the scene.
        Usable set = Bubbled(Station("MovieSet", "setBreak", 0, 4, location, "setBreak OnTimeout setRequireActors; setRequireActors OnService setRequireSetUp; " +
            "setRequireActors OnTimeout setBreak; setRequireSetUp OnService setPlaying; setRequireSetUp OnTimeout setBreak; setPlaying OnTimeout setBreak"));
        set.gameObject.AddComponent<BoxCollider2D>();
        var controller = set.gameObject.AddComponent<MovieSetController>();
        Go("Backstage", location, 8, 4).AddComponent<Node>();
        // The spots land at x = 8*1-12 = -4 and x = 8*2-12 = 4, both tagged ActorSpot.
        for (int i = 1; i <= 2; i++) Station("ActorSpot" + i, "actorSpot", 8 * i - 12, 2, location).tag = "ActorSpot";
        MovieSetHelperUsable Helper(string name, string state, float x)
        {
            GameObject go = Go(name, location, x, 0);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<BoxCollider2D>();
            var helper = go.AddComponent<MovieSetHelperUsable>();
            helper.initState = state;
            helper.directorsChairUsable = set;
            helper.nodeContainer = Go("Nodes", go.transform, x, 0);
            Go("NodePlayer", helper.nodeContainer.transform, x, -1, "NodePlayable").AddComponent<Node>();
            return helper;
        }
        // The controller's private list holds only the lights, the one item the director test
        // expects requested.
        Set(controller, "helpers", new List<MovieSetHelperUsable> { Helper("lights", "lightsHelper", -6) });
        Helper("Megaphone", "megaphoneHelper", -3).textToSay = "Quiet on the set!";
        Go("MakeUpChair", Station("TableMakeUp", "tableRequireClient", 6, 0, location).nodeContainer.transform, 7, 0).AddComponent<Node>();
        Actors("Oskar", "ActorA", "ActorB", "MakeUpArtist");
        // This must follow Actors, which registers the prefab as generic.
        Resources.Load<GameObject>("Prefabs/Actors/MakeUpArtist").GetComponent<Character>().characterType = Character.CharacterType.npc;
        Fsm("actionDirectorWaitFSM", "start actionDirectorWait\nactionDirectorWait onTimeout actionDirectorCall\nactionDirectorCall onTimeout actionDirector\n" +
            "actionDirectorCall onService actionDirectorWait\nactionDirector onService actionDirectorWatch\nactionDirector onTimeout actionDirectorWait\n" +
            "actionDirectorWatch onTimeout actionDirectorCash\nactionDirectorCash onTimeout actionDirectorQuote\nactionDirectorQuote onTimeout actionDirectorWait\n* onService actionLeave");
        Fsm("actionActorCoffeeFSM", "start actionActorCoffee\nactionActorCoffee onService actionAct\n* onTimeout actionLeave");
        Fsm("actionActFSM", "start actionAct\n* onTimeout actionLeave\n* onService actionLeave");
        return set;
    }

    // The theater: its door (animator, ticket control, movie timer, exit room) with a queue node before it, the hall inside
    // with two seats; movies of 6 s.
    public static Usable BuildTheater(Transform location)
    {
        Common(location);
        // A TMLevel must already be in the scene, since Set reads the target's type. A 6 s movie
        // puts the timer near 0.5 after 3 s.
        Set(Object.FindObjectOfType<TMLevel>(), "_movieDuration", 6f);
        Usable theater = Bubbled(Station("Theater", "theaterEmpty", 0, 4, location, "theaterEmpty OnService theaterEntering; " +
            "theaterEntering OnTimeout theaterWait; theaterWait OnTimeout theaterLeaving; theaterLeaving OnTimeout theaterEmpty"));
        theater.animator = theater.gameObject.AddComponent<Animator>();
        Go("ticketControl", theater.transform).AddComponent<SpriteRenderer>();
        // The exit room starts hidden, like the timer below.
        Go("ExitRoom", theater.transform).SetActive(false);
        GameObject timer = Go("Timer", theater.transform);
        Set(timer.AddComponent<CutoutCounter>(), "_rendererToCut", timer.AddComponent<SpriteRenderer>(), "_arrow", Go("Arrow", timer.transform).transform);
        timer.SetActive(false);
        // The queue node has its own bubble, named plainly "Bubble".
        var queue = Go("NodeQueue", theater.nodeContainer.transform, 2, 5).AddComponent<NodeQueueTheater>();
        queue.imageBubble = Bubble<SatisfactionMetter>(queue.transform, "Bubble");
        theater.nodeNPC.previousNode = queue;
        Usable hall = Station("TheaterInside", "theaterInside", 0, 8, location);
        hall.nodeNPC.previousNode = Go("Seat", hall.nodeContainer.transform, 1, 9).AddComponent<NodeQueue>();
        Actors("Viewer");
        Fsm("actionTheaterArriveFSM", "start actionTheaterArrive\nactionTheaterArrive onTimeout actionTheaterLine\nactionTheaterLine onService actionTheaterInside\n* onTimeout actionLeave");
        return theater;
    }

    // The tavern's decor: the dog's place (its bed beside it), the fireplace (fire, embers or ashes shown by its state), the
    // bard's stage (his home seat in it).
    public static Usable BuildDecor(Transform location)
    {
        // This builds the whole tavern, Common included, so Common is not called again here. The
        // method returns the fireplace.
        BuildTavern(location, "tableBrawl");
        Bubbled(Station("DogPlace", "dogRequireFeeding", -5, -2, location, "dogRequireFeeding OnService dogFeedingInProgress; " +
            "dogFeedingInProgress OnTimeout dogFed; dogFeedingInProgress OnService dogRequireFeeding")).gameObject.AddComponent<BoxCollider2D>();
        Go("DogBed", location, -6, -3).AddComponent<Node>();
        // The wildcard line lets a service relight the fire from any state.
        Usable fire = Bubbled(Station("Fireplace", "fireplaceUnlit", 6, -2, location, "fireplaceUnlit OnService fireplaceReady; " +
            "fireplaceReady OnTimeout fireplaceWeak; fireplaceWeak OnTimeout fireplaceUnlit; * OnService fireplaceReady"));
        var changer = fire.gameObject.AddComponent<GameObjectChanger>();
        System.Type linker = typeof(GameObjectChanger).GetNestedType("Linker", BindingFlags.NonPublic);
        foreach (string look in new[] { "fireplaceReady Fire", "fireplaceWeak Embers", "fireplaceUnlit Ashes" })
        {
            object link = System.Activator.CreateInstance(linker);
            // Each pair is a state and a child. "fireplaceWeak Embers" links state fireplaceWeak
            // to a child named Embers.
            linker.GetField("id").SetValue(link, look.Split(' ')[0]);
            linker.GetField("go").SetValue(link, Go(look.Split(' ')[1], fire.transform));
            ((IList)typeof(GameObjectChanger).GetField("_linkers", Private).GetValue(changer)).Add(link);
        }
        Usable stage = Bubbled(Station("Stage", "bardStage", -3, 4, location));
        Go("Node", Go("Slots", stage.transform, -2, 5).transform, -2, 5).AddComponent<Node>();
        Actors("Dog", "Lad", "Patron", "Bard");
        Fsm("actionFeedingFSM", "start actionFeeding\n* onService actionLeave\n* onTimeout actionLeave");
        Fsm("actionEntertainerFSM", "start actionEntertainer\nactionEntertainer onService actionEntertainerRequireItem\n" +
            "actionEntertainerRequireItem onService actionEntertaining\n* onTimeout actionEntertainer");
        return fire;
    }

    // Hidden things in level 1_1's scene: a ring and a key spawned by their manager (after 2 s, then every 1-2 s), a cat
    // peeking out every 2-3 s for 1 s, a mouse to catch within 5 s (its collider off in the shop), one running off after 1 s;
    // the MouseHide clip's event kills the mouse at its end.
    public static void BuildHidden(Transform location)
    {
        Common(location);
        // Pairs: 2 s before the first spawn, then every 1 to 2 s.
        Set(Go("HiddenObjects", location).AddComponent<HiddenObjectsManager>(), "_startDelay", 2f, "_minTime", 1f, "_maxTime", 2f);
        // Find is by name, so only one HiddenObjects may exist in the scene.
        foreach (string name in new[] { "Ring", "Key" }) Thing<HiddenObject>(name, GameObject.Find("HiddenObjects").transform);
        var seek = Go("HideNSeek", location).AddComponent<HideNSeekManager>();
        seek.showTime = 1;
        seek.minInterval = 2;
        seek.maxInterval = 3;
        Thing<HidingObject>("Cat", seek.transform).animationS = "cat";
        foreach (string name in new[] { "Mouse", "Mouse2" })
        {
            var mouse = Thing<Collectible>(name, location);
            mouse.animator = mouse.GetComponent<Animator>();
            // The event sits at the clip's own length, 0.5 s, so Kill fires as the clip ends.
            var hide = new AnimationClip { name = "MouseHide", length = 0.5f, events = new[] { new AnimationEvent { time = 0.5f, functionName = "Kill" } } };
            mouse.animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { hide } };
            // Mouse stays 5 s to be caught. Mouse2 runs off after 1 s.
            mouse.livingTime = name == "Mouse" ? 5 : 1;
        }
        // Only Mouse gets the shop collider behaviour. The type is looked up by name in
        // Collectible's assembly.
        GameObject.Find("Mouse").AddComponent(typeof(Collectible).Assembly.GetType("DisableColliderInShop"));
    }

    private static T Thing<T>(string name, Transform parent) where T : MonoBehaviour
    {
        // Every thing is placed at (3, 0).
        GameObject go = Go(name, parent, 3, 0);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<BoxCollider2D>();
        go.AddComponent<Node>();
        go.AddComponent<Animator>();
        return go.AddComponent<T>();
    }
}
