// Test helper: level 1_1 (tests/LevelScene.cs) in Gameplay or in the shop, with more stations built in its scene. A station
// is a Usable with its nodes, its slot item and its state FSM asset ("start STATE" and "FROM EVENT TO", lines split at ';').
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Builds stations into level 1_1 and offers the waits and lookups that station tests share.
/// </summary>
public static class StationScene
{
    /// <summary>After the boot: level 1_1 for a new profile, <paramref name="build"/> adding to its scene, run until Gameplay (or the shop's edition).</summary>
    public static void Gameplay(string profile, System.Action build, bool shop = false)
    {
        LevelScene.Add();
        // Registers three Meggie animation clips under the paths the actor animator loads them
        // from.
        foreach (string clip in new[] { "no_no", "work_s", "work_n" }) Loop.Register("Prefabs/Actors/Animator/Meggie/" + clip, new AnimationClip { name = clip });
        // The sit FSM starts in actionSit and moves to actionLeave on onTimeout.
        Loop.Prefab("Prefabs/ActionFSM/actionSitFSM", f => f.AddComponent<PlayMakerFSM>().Load("start actionSit\nactionSit onTimeout actionLeave"));
        // Runs build on every load of the level scene, so the stations exist when the level
        // starts.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == LevelScene.Name) build(); };
        WorldTest.NewProfile(profile);
        TMInitManager.currentLevel = "1_1";
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Gameplay;
        // In shop mode the level is set up directly, and the wait below expects the PRESENT
        // timeline instead of Gameplay.
        if (shop) { TMInitManager.ActivateShopMode(); Singleton<TMInitManager>.Instance.InitLevel(); }
        else LevelScene.UIManager();
        Until(() => Object.FindObjectOfType<TMLevel>()?.currentTimelineType == (shop ? TMLevel.TimelineType.PRESENT : TMLevel.TimelineType.Gameplay));
    }

    /// <summary>
    /// Default limit is 30 seconds; on timeout the message is the loop log, one entry per line.
    /// </summary>
    public static void Until(System.Func<bool> condition, float seconds = 30) { Assert.True(Loop.RunUntil(condition, seconds), string.Join("\n", Loop.Log)); }

    /// <summary>Runs until the station is in state <typeparamref name="T"/>, and one frame more for the state's Start.</summary>
    public static void Enter<T>(Usable u, float seconds = 5) where T : UsableState { Until(() => u.currentState is T, seconds); Loop.Step(); }

    /// <summary>
    /// Throws if no object named Meggie exists.
    /// </summary>
    public static Inventory Tray { get { return GameObject.Find("Meggie").GetComponent<Inventory>(); } }

    /// <summary>
    /// A null parent puts the object under the level scene's root. The world position is set after
    /// parenting, so x and y are scene coordinates.
    /// </summary>
    public static GameObject Go(string name, Transform parent, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent ?? GameObject.Find(LevelScene.Name).transform, false);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>
    /// The slot sits at its parent's position and gets its own SpriteRenderer.
    /// </summary>
    public static SlotItem Slot(GameObject parent, string item)
    {
        var slot = Go("Slot", parent.transform, parent.transform.position.x, parent.transform.position.y).AddComponent<SlotItem>();
        slot.itemId = item;
        slot.spriteRenderer = slot.gameObject.AddComponent<SpriteRenderer>();
        return slot;
    }

    /// <summary>
    /// For example, Station("Bar", 2, 3, "coffee", "start a;a go b") puts the player node at (2,
    /// 2), tagged NodePlayable, the NPC node at (2, 4), and loads the FSM text "start a\na go b".
    /// </summary>
    public static Usable Station(string name, float x, float y, string item, string fsm, string tag = "Untagged")
    {
        var go = Go(name, null, x, y);
        go.tag = tag;
        var usable = go.AddComponent<Usable>();
        usable.nodeContainer = Go("Nodes", go.transform, x, y);
        Go("NodePlayer", usable.nodeContainer.transform, x, y - 1).AddComponent<Node>().tag = "NodePlayable";
        usable.nodeNPC = Go("NodeNPC", usable.nodeContainer.transform, x, y + 1).AddComponent<NodeUsable>();
        // The FSM asset is registered under the station's name plus "FSM", so each station name
        // gets its own.
        usable.usableStateFSM = Loop.Asset(name + "FSM", f => f.AddComponent<PlayMakerFSM>().Load(fsm.Replace(';', '\n'))).GetComponent<PlayMakerFSM>();
        if (item != null) Slot(go, item);
        return usable;
    }

    /// <summary>
    /// Stocks the station's own slot item; with a target, it links to that station's Stocker, which
    /// is null if the target has none.
    /// </summary>
    public static Stocker Stocker(Usable u, int count, int max, Usable target = null)
    {
        var stocker = u.gameObject.AddComponent<Stocker>();
        stocker.stockerCount = count;
        stocker.maxItemsAmount = max;
        stocker.stockerItems = new[] { u.GetUsableSlotItem() };
        if (target != null) stocker.targetStocker = target.GetComponent<Stocker>();
        return stocker;
    }

    /// <summary>
    /// A 1×1 sprite whose name is what Shows reports.
    /// </summary>
    public static Sprite Sprite(string name) { var s = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero); s.name = name; return s; }

    /// <summary>
    /// For example "StateSimple phoneRinging": the state's type name and id.
    /// </summary>
    public static string State(Usable u) { return u.currentState.GetType().Name + " " + u.currentState.id; }

    /// <summary>The slot's sprite and material, or "hidden".</summary>
    public static string Shows(Usable u) { SpriteRenderer r = u.GetUsableSlotItem().spriteRenderer; return r.enabled ? r.sprite?.name + " " + r.material.name : "hidden"; }

    /// <summary>
    /// Walks the path one segment at a time, creating each missing segment as a RectTransform
    /// child; "Canvas/Score" makes Canvas, then Score under it. It then returns the existing T or
    /// adds one.
    /// </summary>
    public static T Ui<T>(string path, Transform root) where T : Component
    {
        foreach (string name in path.Split('/')) root = root.Find(name) ?? Go(name, root).AddComponent<RectTransform>().transform;
        return root.GetComponent<T>() ?? root.gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Each clip is named as given and lasts 0.3 seconds.
    /// </summary>
    public static Animator Animator(GameObject go, params string[] clips)
    {
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips.Select(c => new AnimationClip { name = c, length = 0.3f }).ToArray() };
        return animator;
    }
}
