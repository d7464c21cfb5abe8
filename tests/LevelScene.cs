// Test helper: level 1_1's scenes ("01_louisiana_studio", "Hud", "GameUI") built as the scenes hold them, the UI manager
// in its in-game state, and the prefabs and assets the level loads through Resources.
using System;
using Engine.Base.UI;
using Engine.TM;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class LevelScene
{
    /// <summary>
    /// Default scene that Add builds; the location's root object takes the scene's name.
    /// </summary>
    public const string Name = "01_louisiana_studio";

    /// <summary>Builds each scene when the game loads it and registers the prefabs.</summary>
    public static void Add(string name = Name, Action<Transform> more = null)
    {
        // Scenes are built only when they load, so Add has to be called before they are loaded.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            // The extra builder gets the location's transform; when none is given, nothing more is
            // added.
            if (scene.name == name) (more ?? (l => { }))(Level(name));
            if (scene.name == "Hud") Hud();
            if (scene.name == "GameUI") GameUI();
        };
        // Prefabs are registered right away, not on a scene load.
        Prefabs();
    }

    /// <summary>The UI manager with its FSM in "StateInGame", whose menu (in "GameUI") starts the level; "OnComplete" leads to "LevelComplete".</summary>
    public static TMUIManager UIManager()
    {
        var go = new GameObject("TMUIManager");
        // The FSM starts in StateInGame; both menu names map to the GameUI scene, where GameUI()
        // puts their menus.
        go.AddComponent<PlayMakerFSM>().startState = "StateInGame";
        go.GetComponent<PlayMakerFSM>().AddTransition("StateInGame", "OnComplete", "LevelComplete");
        var ui = go.AddComponent<TMUIManager>();
        foreach (string menu in new[] { "StateInGame", "LevelComplete" })
            ui.dictionary.Add(new TMUIManager.MenuSceneIndexer { menuName = menu, sceneName = "GameUI" });
        return ui;
    }

    internal static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, string tag = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // Position is set after parenting and in world space, so x and y are world coordinates
        // whatever the parent; this is why Station passes its own x and y to each child again.
        go.transform.position = new Vector3(x, y, 0);
        if (tag != null) go.tag = tag;
        return go;
    }

    internal static T Ui<T>(string name, Transform parent) where T : Component { return Go(name, parent).AddComponent<T>(); }

    /// <summary>
    /// A sprite over a blank texture, pivoted at the centre; at Unity's default 100 pixels per
    /// unit, 100 x 200 pixels is 1 x 2 world units.
    /// </summary>
    internal static Sprite Sprite(int w, int h) { return UnityEngine.Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f)); }

    internal static Character Actor(GameObject go, Character.CharacterType type)
    {
        var ch = go.AddComponent<Character>();
        ch.characterType = type;
        ch.sprite = Go("Sprite", go.transform);
        ch.sprite.AddComponent<SpriteRenderer>().sprite = Sprite(100, 200);
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        go.AddComponent<Inventory>();
        return ch;
    }

    // A station: its node container with the player's node (and the customers' node), its state FSM asset.
    internal static Usable Station(string name, string tag, string state, float x, float y, Transform parent)
    {
        var go = Go(name, parent, x, y, tag);
        var usable = go.AddComponent<Usable>();
        usable.nodeContainer = Go("Nodes", go.transform, x, y);
        // For the coffee machine at (5, 3), the player's node, tagged NodePlayable, is at (5, 2)
        // and the customers' node is at (5, 4).
        Go("NodePlayer", usable.nodeContainer.transform, x, y - 1, "NodePlayable").AddComponent<Node>();
        usable.nodeNPC = Go("NodeNPC", usable.nodeContainer.transform, x, y + 1).AddComponent<NodeUsable>();
        // A station gets a state FSM asset, named after the station, only when a state is given;
        // Exit has none.
        if (state != null) usable.usableStateFSM = Loop.Asset(name + "FSM", f => f.AddComponent<PlayMakerFSM>().startState = state).GetComponent<PlayMakerFSM>();
        return usable;
    }

    private static Transform Level(string name)
    {
        new GameObject("TMLevel").AddComponent<TMLevel>();
        // The camera sits at the origin with orthographic size 6, and the floor's 2000 x 1200
        // pixel sprite covers 20 x 12 units.
        Go("Main Camera", null, 0, 0, "MainCamera").AddComponent<Camera>().orthographicSize = 6;
        Transform location = Go(name).AddComponent<Location>().transform;
        var floor = Go("Floor", location);
        floor.AddComponent<SpriteRenderer>().sprite = Sprite(2000, 1200);
        floor.AddComponent<PathRoom>();
        var coffee = Station("CoffeeMachine", "CoffeeMachine", "coffeeReady", 5, 3, location);
        // The coffee slot holds drink items at the machine's position.
        var slot = Go("CoffeeSlot", coffee.transform, 5, 3).AddComponent<SlotItem>();
        slot.spriteRenderer = slot.gameObject.AddComponent<SpriteRenderer>();
        slot.category = "drink";
        Station("Counter", "Counter", "counterOpen", 0, 2, location);
        Station("CashRegister", "CashQueue", "registerOpen", -4, 2, location);
        // The exit at (-8, -4) is also where the Customer prefab places new customers.
        Station("Exit", "Exit", null, -8, -4, location);
        // Meggie is the one playable character and the only one with a Controllable.
        Actor(Go("Meggie", location), Character.CharacterType.playable).gameObject.AddComponent<Controllable>();
        return location;
    }

    private static void Hud()
    {
        var camera = Go("HudCamera").AddComponent<Camera>();
        var canvas = Go("Canvas").AddComponent<Canvas>();
        canvas.worldCamera = camera;
        canvas.gameObject.AddComponent<CanvasScaler>();
        var hud = Ui<HUD>("HUD", canvas.transform);
        hud.GameView = new Vector2(16, 9);
        Transform t = hud.transform;
        // All three layouts get a Root, but only the horizontal one is filled in below.
        foreach (var e in new[] { hud.horizontal, hud.vertical, hud.verticalNarrow }) e.root = Go("Root", t);
        HUD.HudElements h = hud.horizontal;
        Transform r = h.root.transform;
        h.levelName = Ui<Text>("LevelName", r);
        h.levelNumber = Ui<Text>("LevelNumber", r);
        h.levelText = Ui<Text>("LevelText", r);
        h.shopMode = Go("ShopMode", r);
        Ui<Text>("LevelNumber", h.shopMode.transform);
        Ui<Text>("LevelLabel", h.shopMode.transform);
        h.gameMode = Go("GameMode", r);
        h.timerAnimator = Ui<Animator>("Clock", r);
        h.menuToggleImage = Ui<Image>("MenuToggle", r);
        h.shopToggleImage = Ui<Image>("ShopToggle", r);
        h.scoreBar = Ui<ProgressBar>("ScoreBar", r);
        h.scoreBar.Fill = Ui<Image>("Fill", h.scoreBar.transform);
        h.scoreBar.Ranges = new float[] { 100, 200, 300, 350 };
        h.inventory.background = Ui<Image>("Tray", r);
        // The tray has five slots, 0 to 4, each with an Image and a Button.
        h.inventory.slots = new InventorySlot[5];
        for (int i = 0; i < 5; i++)
        {
            h.inventory.slots[i] = Ui<InventorySlot>("ItemSlot_" + i, h.inventory.background.transform);
            h.inventory.slots[i].gameObject.AddComponent<Image>();
            h.inventory.slots[i].gameObject.AddComponent<Button>();
        }
        hud.skipBtn = Ui<Button>("Skip", t);
        hud.moneyPanel = Go("MoneyPanel", t);
        hud.moneyAmountText = Ui<Text>("Amount", hud.moneyPanel.transform);
        hud.productsPanel = Go("ProductsPanel", t);
        Ui<Text>("Label", hud.productsPanel.transform);
        // The four skip and tap-to-continue fields share one object.
        hud.verticalSkip = hud.horizontalSkip = hud.verticalTapToContinue = hud.horizontalTapToContinue = Go("Skips", t);
        hud.tapToContinueGroup = Go("TapToContinue", t);
        var side = Ui<Canvas>("SideObjective", t).gameObject;
        side.AddComponent<Animator>();
        Ui<Animator>("TaskPanel", side.transform).gameObject.AddComponent<Button>();
        Ui<Text>("TaskLabel", side.transform.Find("TaskPanel"));
        Ui<Button>("SmallInfo", side.transform);
        Ui<Image>("SideObjectiveIcon", side.transform);
        Go("SideObjectiveCompleted", side.transform);
        Go("SideObjectiveFailed", side.transform);
        Ui<Image>("Fill", Go("Obj_01", side.transform).transform);
        // An empty Panel under BubbleCanvas; LevelPlayScene adds the canvas scaler and
        // BubbleCanvas to it.
        Go("Panel", Go("BubbleCanvas").transform);
    }

    private static void GameUI()
    {
        var linker = Go("GameUI").AddComponent<MenuSceneLinker>();
        var inGame = Go("StateInGame", linker.transform);
        // Each menu object starts inactive before it is listed on the linker.
        inGame.SetActive(false);
        linker.menus.Add(inGame.AddComponent<StateInGame>());
        var edit = Go("StateInLevelEdit", linker.transform);
        edit.SetActive(false);
        linker.menus.Add(edit.AddComponent<StateInLevelEdit>());
        var complete = Go("LevelComplete", linker.transform);
        complete.SetActive(false);
        var menu = complete.AddComponent<LevelComplete>();
        menu.completeTitle = Ui<Image>("Complete", complete.transform).gameObject;
        menu.failedTitle = Ui<Image>("Failed", complete.transform).gameObject;
        linker.menus.Add(menu);
    }

    private static void Prefabs()
    {
        // Eight sprite materials, each named by its suffix, plus an additive one; the tests read
        // these names, as the Blinking check on a clicked station shows.
        foreach (string m in new[] { "Default", "Highlight", "Blinking", "BlinkingFast", "BlinkingSlow", "BlinkingAggressive", "Burned", "Sepia" })
            Loop.Register("Prefabs/Materials/Sprite" + m, new Material(Shader.Find("Sprites/Default")) { name = m });
        Loop.Register("Prefabs/Materials/Sprites-Additive", new Material(Shader.Find("Sprites/Additive")));
        // The same ten clips, named by clip, for Meggie and for customers.
        foreach (string actor in new[] { "Meggie", "Customer" })
            foreach (string clip in new[] { "idle", "yawn", "walk_n", "walk_e", "walk_s", "walk_w", "order_n", "order_e", "order_s", "order_w" })
                Loop.Register("Prefabs/Actors/Animator/" + actor + "/" + clip, new AnimationClip { name = clip });
        Loop.Prefab("Prefabs/Actors/Customer", c =>
        {
            // Customers start at the exit's position and get a BoxCollider2D as their collider.
            c.transform.position = new Vector3(-8, -4, 0);
            Actor(c, Character.CharacterType.generic).collider = c.AddComponent<BoxCollider2D>();
        });
        // onService moves actionOrder to actionPay and actionPay to actionLeave, and onTimeout
        // leads from any state to actionLeave.
        Loop.Prefab("Prefabs/ActionFSM/actionOrderFSM", f => f.AddComponent<PlayMakerFSM>().startState = "actionOrder").GetComponent<PlayMakerFSM>()
            .AddTransition("actionOrder", "onService", "actionPay").AddTransition("actionPay", "onService", "actionLeave").AddTransition("*", "onTimeout", "actionLeave");
        Loop.Prefab("Prefabs/UsableUI/MovingImage", m => { m.AddComponent<Image>(); m.AddComponent<ImageMover>(); });
        Loop.Prefab("Prefabs/BubbleSpeech/BubbleSpeechGroup", b =>
        {
            b.AddComponent<GridLayoutGroup>();
            b.AddComponent<BubbleSpeechPrefab>();
            Go("Tip", b.transform).AddComponent<RectTransform>();
        });
        Loop.Prefab("Prefabs/Satisfaction/SatisfactionMetter", s => s.AddComponent<CanvasGroup>());
        Loop.Prefab("Prefabs/Other/Coin/RotationgCoin", c => Ui<Image>("Coin", c.AddComponent<RectTransform>().transform));
        // One bonus prefab for each BonusType value, each with a 1 s BonusFire clip; only the
        // Message bonus gets a Text, set to its side objective key.
        foreach (BonusManagerV2.BonusType type in Enum.GetValues(typeof(BonusManagerV2.BonusType)))
            Loop.Prefab("Prefabs/NewBonusTMP/" + type, b =>
            {
                var bonus = b.AddComponent<RectTransform>().gameObject.AddComponent<BonusElement>();
                bonus.bonusType = type;
                bonus.animator = b.AddComponent<Animator>();
                bonus.animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "BonusFire", length = 1 } } };
                if (type == BonusManagerV2.BonusType.Message) (bonus.bonusText = Ui<Text>("Text", b.transform)).text = "#bonusText_sideObjective";
            });
    }
}
