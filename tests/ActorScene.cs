// Test helper: level 1_1 in Gameplay (tests/LevelScene.cs) with the exit flagged, a queue and follower seats at the counter,
// item stations, tray buttons, and the bubble, heart meter and FSM prefabs that actors, bubbles, patience and the tray load.
using System.Linq;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds a Gameplay level around the scene helpers and runs it until the first customer orders.
/// ImageBubble adds a standalone station bubble.
/// </summary>
public static class ActorScene
{
    /// <summary>After the boot: starts level 1_1's (or <paramref name="level"/>'s) Gameplay with profile <paramref name="profile"/> and runs until its customer orders at the counter.</summary>
    public static Character Gameplay(string profile, int difficulty, string level = "1_1")
    {
        // The scene handlers and prefabs must be in place before UIManager starts loading;
        // otherwise the level and HUD would arrive without the parts added below.
        LevelScene.Add();
        // Rebuilds the level and the HUD each time those scenes load.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == LevelScene.Name) Level(); if (scene.name == "Hud") Hud(); };
        Prefabs();
        WorldTest.NewProfile(profile);
        PlayerProfile.Data.difficulty = difficulty;
        TMInitManager.currentLevel = level;
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Gameplay;
        LevelScene.UIManager();
        GameObject customer = null;
        // The assignment inside the condition keeps the found customer. The wait ends once its
        // ActionRequireItem reports that the order fired.
        Loop.RunUntil(() => (customer = GameObject.Find("Customer")) != null && customer.GetComponent<ActionRequireItem>().IsActionFired());
        return customer.GetComponent<Character>();
    }

    private static T Ui<T>(string name, Transform parent) where T : Component { return Go<RectTransform>(name, parent).gameObject.AddComponent<T>(); }

    /// <summary>
    /// World objects are placed at (x, y, 0) in world space. UI objects and objects without a
    /// parent keep their default position.
    /// </summary>
    private static T Go<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component
    {
        var go = new GameObject(name);
        if (typeof(T) == typeof(RectTransform)) go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        if (parent != null && !(go.transform is RectTransform)) go.transform.position = new Vector3(x, y, 0);
        return go.AddComponent<T>();
    }

    private static void Level()
    {
        // Flags the exit node through its private field.
        typeof(NodeUsable).GetField("_isExit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(GameObject.Find("Exit").GetComponent<Usable>().nodeNPC, true);
        NodeUsable counter = GameObject.Find("Counter").GetComponent<Usable>().nodeNPC;
        Transform nodes = counter.transform.parent;
        // The queue runs back from the counter: NodeQueue1 at (0, 4.5), then NodeQueue2 at (0, 6),
        // with two follower seats at (-1, 3) and (1, 3).
        counter.previousNode = Go<NodeQueue>("NodeQueue1", nodes, 0, 4.5f);
        counter.previousNode.previousNode = Go<NodeQueue>("NodeQueue2", nodes, 0, 6);
        counter.followerNodes = new[] { Go<NodeFollower>("Follower1", nodes, -1, 3), Go<NodeFollower>("Follower2", nodes, 1, 3) };
        int x = 0;
        foreach (string item in new[] { "cup", "bread", "ham" })
        {
            // Stations land at x = 3, 6 and 9 on y = -3 under the level root, in the order cup,
            // bread, ham.
            x += 3;
            // a station showing its item, with its player's node; the cup's state keeps its one cup
            Usable station = Go<Usable>(item, GameObject.Find(LevelScene.Name).transform, x, -3);
            station.initState = item == "cup" ? "cupReady" : "";
            station.nodeContainer = Go<Transform>("Nodes", station.transform, x, -3).gameObject;
            // The player's node, tagged NodePlayable, sits at the station's own spot.
            Go<Node>("NodePlayer", station.nodeContainer.transform, x, -3).tag = "NodePlayable";
            var slot = station.gameObject.AddComponent<SlotItem>();
            slot.itemId = item;
            slot.spriteRenderer = Go<SpriteRenderer>("Item", station.transform, x, -3);
            slot.spriteRenderer.gameObject.AddComponent<BoxCollider2D>();
        }
    }

    // The tray slots' buttons call InventorySlot.OnClick; the HUD's roots are UI objects; the bubble layer is a scaled canvas.
    private static void Hud()
    {
        GameObject layer = GameObject.Find("BubbleCanvas");
        layer.AddComponent<CanvasScaler>();
        // The BubbleCanvas field is filled with the RectTransform added to the same Panel.
        layer.transform.Find("Panel").gameObject.AddComponent<BubbleCanvas>().rectTransform = layer.transform.Find("Panel").gameObject.AddComponent<RectTransform>();
        HUD hud = Object.FindObjectOfType<HUD>();
        hud.horizontal.root.AddComponent<RectTransform>();
        foreach (InventorySlot slot in hud.horizontal.inventory.slots) slot.GetComponent<Button>().onClick.AddListener(slot.OnClick);
    }

    private static void Prefabs()
    {
        // Customer animation clips, registered by path and named after themselves.
        foreach (string clip in new[] { "sit_e", "order", "thinkabout_s", "angry_order_e" }) Loop.Register("Prefabs/Actors/Animator/Customer/" + clip, new AnimationClip { name = clip });
        // Both speech bubble types share one layout: a background, a fitter, text at size 20 and a
        // 20 by 20 tip.
        foreach (string type in new[] { "BubbleSpeechText", "BubbleSpeechChoice" })
            Loop.Prefab("Prefabs/BubbleSpeech/" + type, b =>
            {
                var bubble = b.AddComponent<RectTransform>().gameObject.AddComponent<BubbleSpeechPrefab>();
                bubble.background = Ui<HorizontalLayoutGroup>("Background", b.transform).GetComponent<RectTransform>();
                bubble.textFitter = Ui<LayoutElement>("Fitter", bubble.background).gameObject.AddComponent<TextFitter>();
                bubble.text = Ui<Text>("Text", bubble.textFitter.transform);
                bubble.text.fontSize = 20;
                Ui<Image>("Tip", b.transform).rectTransform.sizeDelta = new Vector2(20, 20);
            });
        Loop.Prefab("Prefabs/BubbleSpeech/BubbleCompound", c =>
        {
            var bubble = c.AddComponent<RectTransform>().gameObject.AddComponent<BubbleCompound>();
            bubble.mainItem = Ui<Image>("Main", c.transform);
            bubble.addedItem = Ui<Image>("Added", c.transform);
            bubble.plus = Ui<Image>("Plus", c.transform);
            (bubble.animator = c.AddComponent<Animator>()).runtimeAnimatorController = new RuntimeAnimatorController
            { animationClips = new[] { new AnimationClip { name = "CompoundBubbleFinalize", length = 0.5f }, new AnimationClip { name = "CompoundBubbleHide", length = 0.3f } } };
        });
        Loop.Prefab("Prefabs/Satisfaction/SatisfactionMetter", s =>
        {
            s.AddComponent<RectTransform>().gameObject.AddComponent<CanvasGroup>();
            // Five hearts, Heart0 to Heart4.
            for (int i = 0; i < 5; i++) Ui<Image>("Heart" + i, s.transform);
        });
        // The think FSM starts in actionThink. From there, onTimeout leads to actionOrder, and a
        // second transition sends onTimeout from any state to actionLeave.
        Loop.Prefab("Prefabs/ActionFSM/actionThinkFSM", f => f.AddComponent<PlayMakerFSM>().startState = "actionThink").GetComponent<PlayMakerFSM>()
            .AddTransition("actionThink", "onTimeout", "actionOrder").AddTransition("*", "onTimeout", "actionLeave");
    }

    /// <summary>A station's image bubble on the HUD canvas: three item images, a fill, a heart meter and a broken heart.</summary>
    public static ImageBubble ImageBubble()
    {
        // Hangs on the HUD's Canvas, which must already exist, since GameObject.Find returns null
        // otherwise.
        var b = Ui<ImageBubble>("ImageBubble", GameObject.Find("Canvas").transform);
        b.background = Ui<RectTransform>("Background", b.transform);
        b.tip = Ui<RectTransform>("Tip", b.transform);
        b.thinking = Ui<RectTransform>("Thinking", b.transform);
        // Item0 to Item2 go under the background.
        for (int i = 0; i < 3; i++) b.images.Add(Ui<Image>("Item" + i, b.background));
        b.fill = Ui<Image>("Fill", b.transform);
        b.satisfactionMeter = Ui<SatisfactionMetter>("Meter", b.transform);
        b.brokenHeart = Ui<Animator>("BrokenHeart", b.transform).gameObject;
        // The show and hide clips both last 0.3.
        b.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
        { animationClips = new[] { new AnimationClip { name = "BubbleShow", length = 0.3f }, new AnimationClip { name = "BubbleHide", length = 0.3f } } };
        return b;
    }
}
