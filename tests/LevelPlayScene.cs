// Test helper: a level started from the in-game state with a new profile, and what levels show beyond level 1_1's scenes
// (LevelScene): a second location, the camera container and a lamp; the HUD's challenge bar, icons, clock and pop-ups and
// the bubble layer; the level complete screen's content; the text bubble, kid and steam particle prefabs.
using System.Linq;
using System.Reflection;
using Engine.Base.UI;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class LevelPlayScene
{
    /// <summary>
    /// Scene name of the second location; the sceneLoaded handler gives its root a Location.
    /// </summary>
    public const string Street = "01_louisiana_street";

    /// <summary>Starts the level after the boot; with the menus, "try again" leads through the overlay back into the level.</summary>
    public static TMUIManager Play(string level, bool menus = false)
    {
        // LevelScene's sceneLoaded handler is added first, and handlers run in the order they were
        // added, so its scenes are built before the handler below adds to them.
        LevelScene.Add();
        if (menus) MenuScene.Add();
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == Street) Go(Street).AddComponent<Location>();
            if (scene.name == LevelScene.Name) Level();
            if (scene.name == "Hud") Hud(Object.FindObjectOfType<HUD>());
            // The level complete menu is the LevelComplete in the GameUI linker's menu list.
            if (scene.name == "GameUI") Complete(GameObject.Find("GameUI").GetComponent<MenuSceneLinker>().menus.OfType<LevelComplete>().First());
        };
        // The text bubble prefab gets a RectTransform before its BubbleSpeechPrefab, then a Text
        // child as its text and a Tip child.
        Loop.Prefab("Prefabs/BubbleSpeech/BubbleSpeechText", b =>
        {
            b.AddComponent<RectTransform>().gameObject.AddComponent<BubbleSpeechPrefab>().text = Ui<Text>("Text", b.transform);
            Ui<RectTransform>("Tip", b.transform);
        });
        // A kid is built from the Customer prefab, with its own idle and walk clips.
        Loop.Register("Prefabs/Actors/Kid", Resources.Load("Prefabs/Actors/Customer"));
        foreach (string clip in new[] { "idle", "walk_n", "walk_e", "walk_s", "walk_w" }) Loop.Register("Prefabs/Actors/Animator/Kid/" + clip, new AnimationClip { name = clip });
        Loop.Prefab("Prefabs/Particles/Steam", p => p.AddComponent<ParticleSystem>());
        // Profile, level and intro timeline are set before either UI manager is returned, so they
        // hold on both paths.
        WorldTest.NewProfile("Ann");
        TMInitManager.currentLevel = level;
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        if (!menus) return LevelScene.UIManager();
        TMUIManager ui = MenuScene.Managers("StateInGame");
        // With menus, OnComplete leads from the in-game state to LevelComplete, and
        // OnTryAgainNoShop leads from there to Overlay; LevelComplete is looked up in GameUI.
        ui.GetComponent<PlayMakerFSM>().AddTransition("StateInGame", "OnComplete", "LevelComplete").AddTransition("LevelComplete", "OnTryAgainNoShop", "Overlay");
        ui.dictionary.Add(new TMUIManager.MenuSceneIndexer { menuName = "LevelComplete", sceneName = "GameUI" });
        return ui;
    }

    private static void Set(object o, string field, object value)
    {
        // Writes a public or non-public instance field by name; Type.GetField returns null for an
        // unknown name, so a wrong field name throws a NullReferenceException here.
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
    }

    private static GameObject Go(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the new object keeps its local values; a null parent
        // leaves it at the scene root.
        go.transform.SetParent(parent, false);
        return go;
    }

    private static T Ui<T>(string name, Transform parent) where T : Component { return Go(name, parent).AddComponent<T>(); }

    // An animator whose clips last the given seconds
    private static Animator Anim(GameObject go, params (string, float)[] clips)
    {
        var a = go.AddComponent<Animator>();
        // With no clips given, the controller has an empty clip list, as for the HUD's mouse and
        // diamond.
        a.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips.Select(c => new AnimationClip { name = c.Item1, length = c.Item2 }).ToArray() };
        return a;
    }

    private static void Level()
    {
        var camera = GameObject.Find("Main Camera");
        // The camera is moved under a CameraContainer and given a target size of 3.
        camera.transform.SetParent(Go("CameraContainer").transform);
        Set(camera.AddComponent<CameraScaller>(), "_targetSize", 3f);
        // The lamp goes under the level's root and toggles a Light child; it has to exist before
        // the next line finds it by name to add its SpriteRenderer.
        Go("Lamp", GameObject.Find(LevelScene.Name).transform).AddComponent<Togglable>().objectToToggle = Go("Light", GameObject.Find("Lamp").transform);
        GameObject.Find("Lamp").AddComponent<SpriteRenderer>();
    }

    private static ProgressBar Bar(string name, Transform parent)
    {
        var bar = Ui<ProgressBar>(name, parent);
        bar.Fill = Ui<Image>("Fill", bar.transform);
        bar.Ranges = new float[] { 100, 200, 300, 350 };
        return bar;
    }

    private static T Pop<T>(PopUp pop, string field, string name, params (string, float)[] clips) where T : BasePopUp
    {
        var p = Go(name, pop.transform).AddComponent<T>();
        // The pop-up's animator gets one clip per name, each with the given length, and the pop-up
        // is stored in the PopUp field the caller names.
        Set(p, "animator", Anim(p.gameObject, clips));
        Set(pop, field, p);
        return p;
    }

    private static void Hud(HUD hud)
    {
        HUD.HudElements h = hud.horizontal;
        h.root.AddComponent<CanvasGroup>();
        GameObject layer = GameObject.Find("BubbleCanvas");
        layer.AddComponent<CanvasScaler>();
        // Adding a RectTransform to the plain Panel object from LevelScene replaces its Transform;
        // BubbleCanvas keeps it as the layer it sizes.
        layer.transform.Find("Panel").gameObject.AddComponent<BubbleCanvas>().rectTransform = layer.transform.Find("Panel").gameObject.AddComponent<RectTransform>();
        h.challengeBar = Bar("ChallengeBar", h.root.transform);
        h.mouse = Anim(Go("Mouse", h.root.transform)).gameObject;
        h.diamond = Anim(Ui<Image>("Diamond", h.root.transform).gameObject).gameObject;
        var clock = Ui<ClockCounter>("ClockCounter", h.root.transform);
        Set(clock, "_hand", Go("Hand", clock.transform).transform);
        Set(clock, "_fill", clock.gameObject.AddComponent<Image>());
        Set(h, "_clock", clock);
        var pop = Go("PopUp", hud.transform).AddComponent<PopUp>();
        Pop<BasePopUp>(pop, "_dayEndPopUp", "DayEnd", ("DayEndAnim", 2f));
        var star = Pop<TextPopUp>(pop, "_starReachedPopUp", "Star", ("ShowTextPopUp", 1f));
        Set(star, "_text", star.gameObject.AddComponent<Text>());
        var intro = Pop<IntroPopUp>(pop, "_chapterIntroPopUp", "ChapterIntro", ("ChapterIntroAnim", 1f));
        // The chapter intro gets one Image child per field, each named after its field.
        foreach (string image in new[] { "_tergetNameImage", "_tergetNoumberImage", "_chapterImage" }) Set(intro, image, Ui<Image>(image, intro.transform));
        var stream = Pop<StreamingPopUp>(pop, "_streamingPopUp", "Streaming", ("Pop", 1f), ("StreamingHide", 0.5f));
        Set(stream, "_image", stream.gameObject.AddComponent<Image>());
    }

    private static ProgressBarIcon Icon(string name, Transform parent)
    {
        var icon = Ui<ProgressBarIcon>(name, parent);
        icon.completedImage = icon.gameObject.AddComponent<Image>();
        icon.animator = icon.gameObject.AddComponent<Animator>();
        return icon;
    }

    private static void Complete(LevelComplete menu)
    {
        Transform t = menu.transform;
        menu.gameObject.AddComponent<CanvasGroup>();
        // Plain objects and progress icons are put into the menu's fields by field name.
        foreach (string go in new[] { "_mouseInputBlocker", "normalButtonSet", "failedButtonSet", "coinsContainer", "newProductContainer" }) Set(menu, go, Go(go, t));
        foreach (string icon in new[] { "defaultPhoto", "photo1", "photo2", "photo3", "challengeIcon", "tokensIcon", "mouseIcon" }) Set(menu, icon, Icon(icon, t));
        menu.tokensAmount = Ui<Text>("Tokens", t);
        // Both bars get three star icons, a 1 s update delay, and callbacks to the menu's star and
        // bar-filled handlers.
        foreach (ProgressBar bar in new[] { menu.progressBar = Bar("ScoreBar", t), menu.challengeProgressBar = Bar("ChallengeBar", t) })
        {
            bar.Points = new ProgressBarPoint[] { Icon("Star1", bar.transform), Icon("Star2", bar.transform), Icon("Star3", bar.transform) };
            bar.UpdateDelay = 1f;
            (bar.pointReachedCallback = new Utils.IntEvent()).AddListener(menu.StarAcquiredHandler);
            (bar.barFilledCallback = new Utils.IntEvent()).AddListener(menu.BarFilledHandler);
        }
    }
}
