// Test helper: level 1_1 in Gameplay (tests/LevelScene.cs) with a queue and follower seats at the counter, tray buttons,
// and the bubble, heart meter and FSM prefabs that actors, bubbles, patience and the tray load.
using System.Linq;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class ActorScene
{
    public static string Log() { return string.Join("\n", Loop.Log); }

    /// <summary>Boots, starts level 1_1's Gameplay with profile <paramref name="profile"/> and runs until its customer orders at the counter.</summary>
    public static Character Gameplay(string profile, int difficulty = 1)
    {
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Init") { new GameObject("LangManager").AddComponent<LangManager>(); new GameObject("TMInitManager").AddComponent<TMInitManager>(); } };
        SceneManager.LoadScene("Init", LoadSceneMode.Single);
        Loop.Step();
        LevelScene.Add();
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == LevelScene.Name) Level(); if (scene.name == "Hud") Hud(); };
        Prefabs();
        PlayerProfile.Instance.CreateProfile(profile);
        PlayerProfile.Instance.SelectProfile(profile);
        AchievementManager.Instance.UpdateProfileAchievementData(PlayerProfile.Data);
        PlayerProfile.Data.introWatched = true;
        PlayerProfile.Data.difficulty = difficulty;
        TMInitManager.currentLevel = "1_1";
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Gameplay;
        LevelScene.UIManager();
        GameObject customer = null;
        Loop.RunUntil(() => (customer = GameObject.Find("Customer")) != null && customer.GetComponent<ActionRequireItem>().IsActionFired());
        return customer.GetComponent<Character>();
    }

    private static T Ui<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // The exit's node flagged as the exit; two queue places behind the counter's customer node, two follower seats beside it.
    private static void Level()
    {
        typeof(NodeUsable).GetField("_isExit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(GameObject.Find("Exit").GetComponent<Usable>().nodeNPC, true);
        NodeUsable counter = GameObject.Find("Counter").GetComponent<Usable>().nodeNPC;
        NodeQueue behind = counter;
        for (int i = 1; i <= 2; i++)
        {
            var q = new GameObject("NodeQueue" + i);
            q.transform.SetParent(counter.transform.parent, false);
            q.transform.position = new Vector3(0, 3 + i * 1.5f, 0);
            behind = behind.previousNode = q.AddComponent<NodeQueue>();
        }
        Station("cup", 3, "cupReady");
        Station("bread", 6);
        Station("ham", 8);
        counter.followerNodes = new[] { -1, 1 }.Select(x =>
        {
            var f = new GameObject("Follower" + (x + 3) / 2);
            f.transform.SetParent(counter.transform.parent, false);
            f.transform.position = new Vector3(x, 3, 0);
            return f.AddComponent<NodeFollower>();
        }).ToArray();
    }

    // A station showing its slot item, with its player's node; the cup's state keeps its one cup.
    private static Usable Station(string item, float x, string state = "")
    {
        var go = new GameObject(item);
        go.transform.SetParent(GameObject.Find(LevelScene.Name).transform, false);
        go.transform.position = new Vector3(x, -3, 0);
        var usable = go.AddComponent<Usable>();
        usable.initState = state;
        usable.nodeContainer = new GameObject("Nodes");
        usable.nodeContainer.transform.SetParent(go.transform, false);
        var node = new GameObject("NodePlayer") { tag = "NodePlayable" };
        node.transform.SetParent(usable.nodeContainer.transform, false);
        node.AddComponent<Node>();
        var itemGo = new GameObject("Item");
        itemGo.transform.SetParent(go.transform, false);
        itemGo.AddComponent<BoxCollider2D>();
        var slot = go.AddComponent<SlotItem>();
        slot.itemId = item;
        slot.spriteRenderer = itemGo.AddComponent<SpriteRenderer>();
        return usable;
    }

    // The tray slots' buttons call InventorySlot.OnClick; the HUD's roots are UI objects.
    private static void Hud()
    {
        HUD hud = Object.FindObjectOfType<HUD>();
        hud.horizontal.root.AddComponent<RectTransform>();
        foreach (InventorySlot slot in hud.horizontal.inventory.slots) slot.GetComponent<Button>().onClick.AddListener(slot.OnClick);
    }

    private static void Prefabs()
    {
        foreach (string clip in new[] { "sit_e", "order", "thinkabout_s", "angry_order_e" }) Loop.Register("Prefabs/Actors/Animator/Customer/" + clip, new AnimationClip { name = clip });
        foreach (string type in new[] { "BubbleSpeechText", "BubbleSpeechChoice" })
            Loop.Prefab("Prefabs/BubbleSpeech/" + type, b =>
            {
                var bubble = b.AddComponent<RectTransform>().gameObject.AddComponent<BubbleSpeechPrefab>();
                bubble.background = Ui<HorizontalLayoutGroup>("Background", b.transform).GetComponent<RectTransform>();
                bubble.background.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(10, 10, 10, 10);
                bubble.textFitter = Ui<LayoutElement>("Fitter", bubble.background).gameObject.AddComponent<TextFitter>();
                bubble.text = Ui<Text>("Text", bubble.textFitter.transform);
                bubble.text.fontSize = 20;
                Ui<Image>("Tip", b.transform).rectTransform.sizeDelta = new Vector2(20, 20);
            });
        Loop.Prefab("Prefabs/Satisfaction/SatisfactionMetter", s =>
        {
            s.AddComponent<RectTransform>().gameObject.AddComponent<CanvasGroup>();
            for (int i = 0; i < 5; i++) Ui<Image>("Heart" + i, s.transform);
        });
        Loop.Prefab("Prefabs/ActionFSM/actionThinkFSM", f => f.AddComponent<PlayMakerFSM>().startState = "actionThink").GetComponent<PlayMakerFSM>()
            .AddTransition("actionThink", "onTimeout", "actionOrder").AddTransition("actionOrder", "onService", "actionPay").AddTransition("*", "onTimeout", "actionLeave");
    }

    /// <summary>A station's image bubble on the HUD canvas: three item images, a fill, a heart meter and a broken heart.</summary>
    public static ImageBubble ImageBubble()
    {
        var b = Ui<ImageBubble>("ImageBubble", GameObject.Find("Canvas").transform);
        foreach (string part in new[] { "background", "tip", "thinking" })
            typeof(ImageBubble).GetField(part).SetValue(b, Ui<RectTransform>(part, b.transform));
        for (int i = 0; i < 3; i++) b.images.Add(Ui<Image>("Item" + i, b.background));
        b.fill = Ui<Image>("Fill", b.transform);
        b.satisfactionMeter = Ui<SatisfactionMetter>("Meter", b.transform);
        b.brokenHeart = Ui<Animator>("BrokenHeart", b.transform).gameObject;
        b.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
        { animationClips = new[] { new AnimationClip { name = "BubbleShow", length = 0.3f }, new AnimationClip { name = "BubbleHide", length = 0.3f } } };
        return b;
    }
}
