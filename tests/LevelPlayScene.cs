// Test helper: what levels show beyond level 1_1's scenes (LevelScene): a second location scene, the camera container and a
// lamp in the level, the HUD's challenge bar, icons and pop-ups, the level complete screen's content, the text bubble prefab.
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
    public const string Street = "01_louisiana_street";

    public static void Add()
    {
        LevelScene.Add();
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == Street) Go(Street).AddComponent<Location>();
            if (scene.name == LevelScene.Name) Level();
            if (scene.name == "Hud") Hud(Object.FindObjectOfType<HUD>());
            if (scene.name == "GameUI") Complete(GameObject.Find("GameUI").GetComponent<MenuSceneLinker>().menus.OfType<LevelComplete>().First());
        };
        Loop.Prefab("Prefabs/BubbleSpeech/BubbleSpeechText", b =>
        {
            b.AddComponent<BubbleSpeechPrefab>().text = Ui<Text>("Text", b.transform);
            Ui<RectTransform>("Tip", b.transform);
        });
    }

    public static void Set(object o, string field, object value)
    {
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy).SetValue(o, value);
    }

    private static GameObject Go(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static T Ui<T>(string name, Transform parent) where T : Component { return Go(name, parent).AddComponent<T>(); }

    // An animator whose clips last the given seconds
    private static Animator Anim(GameObject go, params (string, float)[] clips)
    {
        var a = go.AddComponent<Animator>();
        a.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips.Select(c => new AnimationClip { name = c.Item1, length = c.Item2 }).ToArray() };
        return a;
    }

    private static void Level()
    {
        var camera = GameObject.Find("Main Camera");
        camera.transform.SetParent(Go("CameraContainer").transform);
        Set(camera.AddComponent<CameraScaller>(), "_targetSize", 3f);
        var lamp = Go("Lamp", GameObject.Find(LevelScene.Name).transform).AddComponent<Togglable>();
        lamp.objectToToggle = Go("Light", lamp.transform);
    }

    private static ProgressBar Bar(string name, Transform parent)
    {
        var bar = Ui<ProgressBar>(name, parent);
        bar.Fill = Ui<Image>("Fill", bar.transform);
        bar.Ranges = new float[] { 100, 200, 300, 350 };
        return bar;
    }

    private static void Hud(HUD hud)
    {
        HUD.HudElements h = hud.horizontal;
        h.challengeBar = Bar("ChallengeBar", h.root.transform);
        h.mouse = Anim(Go("Mouse", h.root.transform)).gameObject;
        h.diamond = Anim(Ui<Image>("Diamond", h.root.transform).gameObject).gameObject;
        Ui<Image>("Icon", h.diamond.transform);
        var clock = Ui<ClockCounter>("ClockCounter", h.root.transform);
        Set(clock, "_hand", Go("Hand", clock.transform).transform);
        Set(clock, "_fill", clock.gameObject.AddComponent<Image>());
        Set(h, "_clock", clock);
        var pop = Go("PopUp", hud.transform).AddComponent<PopUp>();
        var day = Go("DayEnd", pop.transform).AddComponent<BasePopUp>();
        Set(day, "animator", Anim(day.gameObject, ("DayEndAnim", 2f)));
        var star = Ui<Text>("Star", pop.transform).gameObject.AddComponent<TextPopUp>();
        Set(star, "_text", star.GetComponent<Text>());
        Set(star, "animator", Anim(star.gameObject, ("ShowTextPopUp", 1f)));
        var intro = Go("ChapterIntro", pop.transform).AddComponent<IntroPopUp>();
        Set(intro, "animator", Anim(intro.gameObject, ("ChapterIntroAnim", 1f)));
        foreach (string image in new[] { "_tergetNameImage", "_tergetNoumberImage", "_chapterImage" }) Set(intro, image, Ui<Image>(image, intro.transform));
        var stream = Ui<Image>("Streaming", pop.transform).gameObject.AddComponent<StreamingPopUp>();
        Set(stream, "_image", stream.GetComponent<Image>());
        Set(stream, "animator", Anim(stream.gameObject, ("Pop", 1f), ("StreamingHide", 0.5f)));
        foreach (var (field, p) in new (string, BasePopUp)[] { ("_dayEndPopUp", day), ("_chapterIntroPopUp", intro), ("_starReachedPopUp", star), ("_streamingPopUp", stream) }) Set(pop, field, p);
    }

    private static ProgressBarIcon Icon(string name, Transform parent)
    {
        var icon = Ui<ProgressBarIcon>(name, parent);
        icon.completedImage = icon.gameObject.AddComponent<Image>();
        icon.animator = icon.gameObject.AddComponent<Animator>();
        (icon.inAnimation, icon.outAnimation, icon.popAnimation) = ("in", "out", "pop");
        return icon;
    }

    private static void Complete(LevelComplete menu)
    {
        Transform t = menu.transform;
        menu.gameObject.AddComponent<CanvasGroup>();
        Set(menu, "_mouseInputBlocker", Go("Blocker", t));
        menu.normalButtonSet = Go("Buttons", t);
        menu.failedButtonSet = Go("FailedButtons", t);
        menu.coinsContainer = Go("Coins", t);
        menu.newProductContainer = Go("NewProducts", t);
        menu.tokensAmount = Ui<Text>("Tokens", t);
        menu.newProductIcon = Go("NewProduct", t).AddComponent<PopIcon>();
        menu.newProductIcon._animtionController = menu.newProductIcon.gameObject.AddComponent<Animator>();
        Set(menu.newProductIcon, "_image", menu.newProductIcon.gameObject.AddComponent<Image>());
        menu.defaultPhoto = Icon("Photo", t);
        menu.photo1 = Icon("Photo1", t);
        menu.photo2 = Icon("Photo2", t);
        menu.photo3 = Icon("Photo3", t);
        menu.challengeIcon = Icon("Diamond", t);
        menu.tokensIcon = Icon("TokensIcon", t);
        menu.mouseIcon = Icon("MouseIcon", t);
        foreach (ProgressBar bar in new[] { menu.progressBar = Bar("ScoreBar", t), menu.challengeProgressBar = Bar("ChallengeBar", t) })
        {
            bar.Points = new ProgressBarPoint[] { Icon("Star1", bar.transform), Icon("Star2", bar.transform), Icon("Star3", bar.transform) };
            bar.UpdateDelay = 1f;
            bar.pointReachedCallback = new Utils.IntEvent();
            bar.pointReachedCallback.AddListener(menu.StarAcquiredHandler);
            bar.barFilledCallback = new Utils.IntEvent();
            bar.barFilledCallback.AddListener(menu.BarFilledHandler);
        }
    }
}
