// Test helper for the service loop tests: level 1_1 (or 2_7) in Gameplay (tests/ActorScene.cs), its first customer
// sent away and the level's end not watched; the loop's stations, the NPC Diego and the action FSM prefabs.
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Setup shared by the service loop tests: it boots Gameplay, registers the prefabs and clips, and
/// adds the level's extra stations when the level scene loads.
/// </summary>
public abstract class ServiceLoopWorld : WorldTest
{
    /// <summary>
    /// Runs the loop until the condition holds or the seconds (60 by default) run out. On failure,
    /// the message is the loop's log joined by newlines.
    /// </summary>
    protected static void Until(System.Func<bool> condition, float seconds = 60) { Assert.True(Loop.RunUntil(condition, seconds), string.Join("\n", Loop.Log)); }

    /// <summary>
    /// This is false when the component is null or has no T, so a test can pass the result of Find
    /// directly.
    /// </summary>
    protected static bool Fired<T>(Component c) where T : Action { return c != null && c.GetComponent<T>() != null && c.GetComponent<T>().IsActionFired(); }

    protected static GameObject Find(string name) { return GameObject.Find(name); }

    protected static ActionManager Actions { get { return Singleton<ActionManager>.Instance; } }

    /// <summary>The level's Gameplay without its first customer; the player Meggie.</summary>
    protected static Controllable Gameplay(string profile, string level = "1_1")
    {
        Boot();
        Prefabs();
        // The handler is registered before ActorScene.Gameplay loads the level, so Level adds its
        // stations during that load. The handler stays subscribed for the rest of the run.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == LevelScene.Name) Level(); };
        Character customer = ActorScene.Gameplay(profile, 1, level);
        // The named invoke is cancelled before the customer is sent away.
        Actions.CancelInvoke("FindAnyCurrentAction");
        customer.ForceLeave();
        // Waits up to 60 seconds of loop time until no object named Customer remains.
        Until(() => Find("Customer") == null);
        return Find("Meggie").GetComponent<Controllable>();
    }

    private static GameObject Go(string name, Transform parent, float x, float y, string tag = "Untagged")
    {
        // The position is set after parenting, so (x, y) is a world position whatever the parent;
        // the tag defaults to Untagged.
        var go = new GameObject(name) { tag = tag };
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    // A station with its nodes, its state FSM asset starting in <paramref name="state"/>, and the item it shows.
    private static Usable Station(string name, string state, float x, float y, string item = null, string tag = "Untagged", Transform parent = null)
    {
        // The player node sits one unit below the station and is tagged NodePlayable, and the NPC
        // node sits one unit above. For example, a station at (0, -3) gets its nodes at (0, -4)
        // and (0, -2).
        var usable = Go(name, parent, x, y, tag).AddComponent<Usable>();
        usable.nodeContainer = Go("Nodes", usable.transform, x, y);
        Go("NodePlayer", usable.nodeContainer.transform, x, y - 1, "NodePlayable").AddComponent<Node>();
        usable.nodeNPC = Go("NodeNPC", usable.nodeContainer.transform, x, y + 1).AddComponent<NodeUsable>();
        // A null state gives no FSM asset; otherwise the asset is named after the station plus
        // "FSM".
        if (state != null) usable.usableStateFSM = Loop.Asset(name + "FSM", f => f.AddComponent<PlayMakerFSM>().startState = state).GetComponent<PlayMakerFSM>();
        // Without an item, the station gets no SlotItem or item sprite.
        if (item == null) return usable;
        var slot = usable.gameObject.AddComponent<SlotItem>();
        slot.itemId = item;
        slot.spriteRenderer = Go("Item", usable.transform, x, y).AddComponent<SpriteRenderer>();
        return usable;
    }

    // A second register; a bun and a sausage (into the tray), a grill (a sausage restocking the hot dogs); a piano, a mic and
    // a camera; a table; a chair; the helper's home, a poster, a stage to repair with its progress bar and sprites.
    private static void Level()
    {
        Station("CashRegister2", "registerOpen", -6, 2, null, "CashQueue");
        Station("bun", "compoundReady", -2, -3, "bun");
        Station("sausage", "sausageReady", 0, -3, "sausage");
        // The grill restocks a compound item with a count of 3. Its target, HotDogs, shows
        // bun_sausage and holds at most 2 items.
        var grill = Station("Grill", "grillReady", -2, -5, "sausage").gameObject.AddComponent<Stocker>();
        grill.compoundRestocker = true;
        grill.stockerCount = 3;
        grill.targetStocker = Station("HotDogs", null, 2, -5, "bun_sausage").gameObject.AddComponent<Stocker>();
        grill.targetStocker.maxItemsAmount = 2;
        Station("Piano", "makeReady", 4, 5);
        Station("Mic", "makeReady", 6, 5);
        Station("Camera", "cameraReady", 8, 5);
        // The table is placed under a parent named Table1 at the same position.
        Station("Table", "tableWaiting", 6, -1, null, "Table", Go("Table1", null, 6, -1).transform);
        Station("Chair", "chairHold", 3, 1, null, "Chair");
        Station("HelperHome", null, -8, 4, null, "HelperHome");
        Station("Poster", "posterUp", -6, 5);
        Usable stage = Station("Stage", "repairNeeded", 9, 1);
        // Two transitions are added to the stage's FSM asset: repairNeeded goes to repairing on
        // OnService, and repairing goes to repaired on OnComplete.
        stage.usableStateFSM.AddTransition("repairNeeded", "OnService", "repairing").AddTransition("repairing", "OnComplete", "repaired");
        stage.gameObject.AddComponent<BoxCollider2D>();
        // The progress bar sits one unit above the stage, and its fill is a child transform at the
        // same spot.
        var bar = Go("ProgressBar", stage.transform, 9, 2).AddComponent<FillCounter>();
        bar.fill = Go("Fill", bar.transform, 9, 2).transform;
        // Each of the two sprite objects, "1" and "2", sits under a Sprites child of the stage.
        foreach (string sprite in new[] { "1", "2" }) Go(sprite, Go("Sprites", stage.transform, 9, 1).transform, 9, 1).AddComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Registers a prefab under "Prefabs/" whose PlayMakerFSM is loaded from the given lines.
    /// </summary>
    private static void Fsm(string name, string lines) { Loop.Prefab("Prefabs/" + name, f => f.AddComponent<PlayMakerFSM>().Load(lines)); }

    private static void Prefabs()
    {
        // Each of the ten clips is registered for both Diego and Customercoffee, which makes 20
        // clips; Meggie gets only no_no.
        foreach (string clip in new[] { "idle", "idle_s", "walk_n", "walk_e", "walk_s", "walk_w", "thinkabout_s", "order_s", "eat_s", "talk" })
            foreach (string actor in new[] { "Diego", "Customercoffee" }) Loop.Register("Prefabs/Actors/Animator/" + actor + "/" + clip, new AnimationClip { name = clip });
        Loop.Register("Prefabs/Actors/Animator/Meggie/no_no", new AnimationClip { name = "no_no" });
        Loop.Prefab("Prefabs/Actors/Diego", d =>
        {
            d.transform.position = new Vector3(-8, -4, 0);
            var ch = d.AddComponent<Character>();
            (ch.sprite = Go("Sprite", d.transform, -8, -4)).AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(100, 200), new Rect(0, 0, 100, 200), new Vector2(0.5f, 0.5f));
            d.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
            d.AddComponent<Inventory>();
            ch.collider = d.AddComponent<BoxCollider2D>();
        });
        // This suffix is appended to every action FSM: service at actionPay leads to actionLeave,
        // and the "*" line lists a timeout into actionLeave.
        const string pay = "\nactionPay onService actionLeave\n* onTimeout actionLeave";
        Fsm("ActionFSM/actionThinkAboutFSM", "start actionThinkAbout\nactionThinkAbout onTimeout actionOrder\nactionOrder onService actionPay" + pay);
        Fsm("ActionFSM/actionOrderSetFSM", "start actionOrderSet\nactionOrderSet onService actionPay" + pay);
        Fsm("ActionFSM/actionRequirePhotoFSM", "start actionRequirePhoto\nactionRequirePhoto onService actionPay" + pay);
        Fsm("ActionFSM/actionOrderChairFSM", "start actionOrderChair\nactionOrderChair onService actionChangeClothes\nactionChangeClothes onService actionRequireSetUp\n"
            + "actionRequireSetUp onTimeout actionRequireAction\nactionRequireAction onTimeout actionPay" + pay);
        // After the first timeout, ordering and eating alternate on each service:
        // actionOrderInfinite goes to actionEatInfinite and back.
        Fsm("ActionFSM/actionInitiateInfiniteEatingFSM", "start actionInitiateInfiniteEating\nactionInitiateInfiniteEating onTimeout actionOrderInfinite\n"
            + "actionOrderInfinite onService actionEatInfinite\nactionEatInfinite onService actionOrderInfinite" + pay);
        // The infinite table FSM has only its start state, with no transitions.
        Fsm("UsableFSM/usableInfiniteTableFSM", "start tableInfinite");
    }
}
