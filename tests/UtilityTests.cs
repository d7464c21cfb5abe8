using System;
using System.Collections;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Unity.IO.Compression;
using Xunit;

/// <summary>J67-J70: icons and sprites, camera and screen, animated objects, utilities.</summary>
public class UtilityTests : ServiceWorld
{

    private static string TestFile(string name) { return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../..", name)); }

    private static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    private static Camera MainCamera()
    {
        Camera cam = Make<Camera>("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        return cam;
    }

    private static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).SetValue(target, value);
    }

    [Fact]
    public void IconsLoadOnceFromTheObjectsAndLanguageFoldersAndRunTheirCallbacks()
    {
        Boot();
        Image title = null, again = null;
        SpriteRenderer tray = null;
        LoadScene("Hud", () => { title = Make<Image>("Title"); again = Make<Image>("Again"); tray = Make<SpriteRenderer>("Tray"); });
        int calls = 0;
        IconManager.Instance.LoadSprite(title, "i18n/LevelComplete", () => calls++);
        IconManager.Instance.LoadSprite(tray, "tray");
        Assert.Equal(0, calls);
        Loop.Step();
        Assert.Equal(1, calls);
        Assert.Equal("i18n/en-US/LevelComplete", title.sprite.name);
        Assert.Equal(new Vector2(40, 20), new Vector2(tray.sprite.texture.width, tray.sprite.texture.height));
        Assert.Equal(new Vector3(0, 0, 0), tray.sprite.bounds.center);
        Assert.Equal(20f / 75f, tray.sprite.bounds.size.y, 4);

        IconManager.Instance.LoadSprite(again, "i18n/LevelComplete", () => calls++);
        Assert.Same(title.sprite, again.sprite);
        Assert.Equal(2, calls);
        AssertNoErrors();

        IconManager.Instance.LoadSprite(again, "missing");
        Loop.Step();
        Assert.Contains(Loop.Errors, e => e.Contains("ICON MANAGER ERROR: Couldn't load 'missing'"));
    }

    [Fact]
    public void LoadImageCentresTheSpriteAndLoadSpritePlacesTheRendererByItsSize()
    {
        Image image = Make<Image>("Image"), duplicate = Make<Image>("Duplicate");
        SpriteRenderer sr = Make<SpriteRenderer>("Sr"), bottom = Make<SpriteRenderer>("Bottom");
        bottom.transform.localPosition = new Vector3(5, 3, 0);
        bool done = false;
        image.StartCoroutine(Utils.LoadImage(image, "/Sprites/Objects/tray.png", "tray", duplicate, () => done = true));
        image.StartCoroutine(Utils.LoadSprite(sr, "/Sprites/Objects/tray.png", "tray"));
        image.StartCoroutine(Utils.LoadSprite(bottom, "/Sprites/Objects/tray.png", "tray", true));
        Loop.Step();
        Assert.True(done);
        Assert.Same(image.sprite, duplicate.sprite);
        Assert.Equal(Vector3.zero, image.sprite.bounds.center);
        Assert.Equal(new Vector3(-0.2f, -0.1f, 0), sr.transform.localPosition);
        Assert.Equal(new Vector3(-0.2f, 3f, 0), bottom.transform.localPosition);
        AssertNoErrors();
    }

    [Fact]
    public void CameraFitsTheBackgroundToTheAspectZoomsToATargetAndBack()
    {
        Camera cam = null;
        CanvasScaler scaler = null;
        LoadScene("01_louisiana_studio", () =>
        {
            cam = MainCamera();
            var scaller = cam.gameObject.AddComponent<CameraScaller>();
            Set(scaller, "_targetSize", 3f);
            Make<Transform>("Stove").position = new Vector3(4, -9, 0);
            scaler = Make<Canvas>("GUI").gameObject.AddComponent<CanvasScaler>();
            scaler.gameObject.AddComponent<ScaleFactorController>();
        });
        Func<Vector3, Vector3> corner = c => cam.ScreenToWorldPoint(new Vector3(Screen.width * c.x, Screen.height * c.y, 0));
        Loop.Step();
        Assert.Equal(0.5f, scaler.scaleFactor);
        Assert.Equal(0f, corner(new Vector3(0, 1)).x, 3); // 4:3, the background's width fits, its top at the top
        Assert.Equal(20.48f, corner(new Vector3(1, 1)).x, 3);
        Assert.Equal(0f, corner(new Vector3(1, 1)).y, 3);

        Screen.SetResolution(1920, 1000, false);
        Loop.Run(0.6f);
        scaler.SendMessage("OnRectTransformDimensionsChange");
        Assert.Equal(new Vector2(1920, 1080), new Vector2(Screen.width, Screen.height));
        Assert.Equal(0.875f, scaler.scaleFactor);
        Loop.Step();
        Assert.Equal(6.9f, cam.orthographicSize, 3); // 16:9, the background's height fits, its right side at the right
        Assert.Equal(20.48f, corner(new Vector3(1, 1)).x, 3);
        Vector3 fitted = cam.transform.position;

        cam.GetComponent<CameraScaller>().Zoom(GameObject.Find("Stove").transform, 1f);
        Loop.Run(1.1f);
        Assert.Equal(new Vector3(4, -9, -10), cam.transform.position);
        Assert.Equal(3f, cam.orthographicSize);
        cam.GetComponent<CameraScaller>().UnZoom(0.5f);
        Loop.Run(0.6f);
        Assert.Equal(fitted, cam.transform.position);
        Assert.Equal(6.9f, cam.orthographicSize, 3);
        AssertNoErrors();
    }

    [Fact]
    public void TouchesPanPinchRotateAndPulseTheCamera()
    {
        Camera cam = null;
        Animator pulse = Loop.Asset("Pulse", go => go.AddComponent<Animator>().runtimeAnimatorController =
            new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Pulse", length = 0.5f } } }).GetComponent<Animator>();
        LoadScene("Map", () =>
        {
            Make<EventSystem>("EventSystem");
            cam = MainCamera();
            Mover mover = cam.gameObject.AddComponent<Mover>();
            mover.maxMoveRadius = new Vector2(2, 2);
            cam.gameObject.AddComponent<Pinchzoom>().orthoZoomSpeed = 0.01f;
            cam.gameObject.AddComponent<Rotator>();
            Set(Make<TapVisualizer>("Taps"), "_pulseAnimator", pulse);
        });
        Loop.Step();
        Loop.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(2, -1) });
        Loop.Step();
        Assert.Equal(new Vector3(-1, 0.5f, -10), cam.transform.position);
        Loop.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(10, 0) });
        Loop.Step();
        Assert.Equal(new Vector3(-2, 0.5f, -10), cam.transform.position);

        // the second finger moves from (100, 100) to (0, 100): further from the first, and 45 degrees round it from the origin
        Loop.SetTouches(new Touch { phase = TouchPhase.Began, position = new Vector2(100, 0) },
                        new Touch { fingerId = 1, phase = TouchPhase.Moved, position = new Vector2(0, 100), deltaPosition = new Vector2(-100, 0) });
        Loop.Step();
        Assert.Equal(5f - 0.01f * (141.4214f - 100f), cam.orthographicSize, 3);
        Quaternion q = cam.transform.localRotation;
        Assert.Equal(1f, q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w, 4);
        Assert.Equal(360f - 22.5f, q.eulerAngles.z, 3);

        Transform taps = GameObject.Find("Taps").transform;
        Assert.Equal("Pulse", taps.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Pulse") ? "Pulse" : "none");
        Assert.Equal(new Vector3(100, 0, 0), taps.GetChild(0).position);
        Loop.Run(0.6f);
        Assert.Equal(0, taps.childCount);
        AssertNoErrors();
    }

    [Fact]
    public void ParallaxFollowsTheScrollAndWeighsItsSideAnimations()
    {
        ParalaxController paralax = null;
        Animator animator = null;
        LoadScene("LevelMenu", () =>
        {
            paralax = Make<ParalaxController>("Clouds");
            paralax.rect = paralax.gameObject.AddComponent<RectTransform>();
            ParalaxAnimation anim = Make<ParalaxAnimation>("Balloon", paralax.transform);
            anim.animator = animator = anim.gameObject.AddComponent<Animator>();
            anim.leftAnim = "Left"; anim.rightAnim = "Right"; anim.bounceAnim = "Bounce"; anim.bounce = true;
            anim.leftTo = 0.2f; anim.rightFrom = 0.8f; anim.rightTo = 1f;
            paralax.paralaxAnimations.Add(anim);
        });
        paralax.UpdatePosition(new Vector2(0.1f, 0));
        Loop.Step();
        Assert.Equal(1000f, paralax.rect.anchoredPosition.x, 2);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Right"));
        Assert.Equal(0.5f, animator.GetLayerWeight(1), 4);

        paralax.UpdatePosition(new Vector2(0.6f, 0));
        Loop.Step();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Left") && animator.GetCurrentAnimatorStateInfo(2).IsName("Bounce"));
        Assert.Equal(1f, animator.GetLayerWeight(1));
        paralax.UpdatePosition(new Vector2(1.5f, 0));
        Loop.Step();
        Assert.Equal(0f, animator.GetLayerWeight(1));
        AssertNoErrors();
    }

    [Fact]
    public void AnimatedObjectsSwapAnimationsSpritesRenderersAndIndexedClips()
    {
        Sprite open = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero), shut = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        AnimatedObject door = null, sign = null, lamp = null, tap = null;
        LoadScene("01_louisiana_studio", () =>
        {
            door = Make<AnimatedObject>("Door");
            door.animator = door.gameObject.AddComponent<Animator>();
            door.startAnimation = "Open"; door.stopAnimation = "Close"; door.requiredParam = 1;
            sign = Make<AnimatedObject>("Sign");
            sign.AnimationType = AnimationType.SpriteSwap;
            sign.tarrgetSprite = sign.gameObject.AddComponent<SpriteRenderer>();
            sign.startSprite = open; sign.stopSprite = shut;
            lamp = Make<AnimatedObject>("Lamp");
            lamp.AnimationType = AnimationType.SRSwap;
            lamp.startSR = Make<SpriteRenderer>("On", lamp.transform); lamp.stopSR = Make<SpriteRenderer>("Off", lamp.transform);
            tap = Make<AnimatedObject>("Tap");
            tap.AnimationType = AnimationType.Indexed;
            tap.animator = tap.gameObject.AddComponent<Animator>();
            tap.startAnimation = "Flow"; tap.endIndex = 3; tap.isChained = true;
        });
        ITriggerable[] all = { door, sign, lamp, tap };

        door.Trigger();
        Assert.False(door.animator.GetCurrentAnimatorStateInfo(0).IsName("Open"));
        foreach (ITriggerable t in all) t.Trigger(1);
        Assert.True(door.animator.GetCurrentAnimatorStateInfo(0).IsName("Open"));
        Assert.Same(open, sign.tarrgetSprite.sprite);
        Assert.True(!lamp.startSR.enabled && lamp.stopSR.enabled);
        Assert.True(tap.animator.GetCurrentAnimatorStateInfo(0).IsName("Flow_0_1"));
        tap.Trigger(3);
        Assert.True(tap.animator.GetCurrentAnimatorStateInfo(0).IsName("Flow_1_3") && tap.currentIndex == 3);
        tap.isChained = false;
        tap.Trigger(5);
        tap.Trigger(2);
        Assert.True(tap.animator.GetCurrentAnimatorStateInfo(0).IsName("Flow_2"));

        foreach (ITriggerable t in all) t.Restore(1);
        foreach (ITriggerable t in all) t.Restore(1);
        Assert.True(door.animator.GetCurrentAnimatorStateInfo(0).IsName("Close"));
        Assert.Same(shut, sign.tarrgetSprite.sprite);
        Assert.True(lamp.startSR.enabled && !lamp.stopSR.enabled);
        AssertNoErrors();
    }

    /// <summary>Level 1_1 in play, Meggie with a click area (a child) that plays the given emote and sound with the given chances.</summary>
    private static Character ClickableMeggie(params (int chance, string emote)[] reactions)
    {
        Type type = typeof(Utils).Assembly.GetType("AnimateAndSoundOnClick"), arg = typeof(Utils).Assembly.GetType("AnimateAndSoundOnClickStruct");
        BootWithProfile(Popup);
        LevelScene.Add();
        OnSceneLoaded(LevelScene.Name, () =>
        {
            var args = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(arg));
            foreach (var r in reactions)
            {
                object a = Activator.CreateInstance(arg, true);
                Set(a, "chance", r.chance); Set(a, "soundClip", "Giggle"); Set(a, "animationClip", r.emote);
                args.Add(a);
                Loop.Register("Prefabs/Actors/Animator/Meggie/" + r.emote, new AnimationClip { name = r.emote });
            }
            var meggie = GameObject.Find("Meggie").GetComponent<Character>();
            Set((meggie.collider = Make<BoxCollider2D>("ClickArea", meggie.transform)).gameObject.AddComponent(type), "args", args);
        });
        LevelScene.UIManager();
        Assert.True(Loop.RunUntil(() => UnityEngine.Object.FindObjectOfType<TMLevel>()?.currentTimelineType == TMLevel.TimelineType.Gameplay), Log());
        return GameObject.Find("Meggie").GetComponent<Character>();
    }

    [Fact]
    public void AClickedCharacterPlaysARandomEmoteAndSoundThenGetsItsOwnBack()
    {
        Character meggie = ClickableMeggie((30, "laugh"), (70, "wave"));
        GameObject click = GameObject.Find("ClickArea");

        Loop.Click(click);
        Assert.Contains(meggie.GetComponent<Action>().aData.emot, new[] { "laugh", "wave" });
        Loop.Step();
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "giggle");
        Loop.Run(0.5f);
        Assert.Null(meggie.GetComponent<Action>());
        Loop.Run(0.3f);

        Loop.Click(GameObject.Find("CoffeeMachine"));
        Action pick = meggie.GetComponent<Action>();
        string own = pick.aData.emot;
        Loop.Click(click);
        Assert.NotEqual(own, pick.aData.emot);
        Loop.Run(0.55f);
        Assert.Equal(own, pick.aData.emot);
        Assert.True(Loop.RunUntil(() => meggie.GetComponent<Action>() == null), Log());

        Loop.Click(click);
        Assert.NotNull(meggie.GetComponent<Action>());
        Loop.Run(0.55f);
        Assert.Null(meggie.GetComponent<Action>());
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void ClickReactionsWhoseChancesDoNotMakeAHundredAreIgnored()
    {
        Character meggie = ClickableMeggie((30, "laugh"), (30, "wave"));
        Loop.Click(GameObject.Find("ClickArea"));
        Assert.Null(meggie.GetComponent<Action>());
        AssertNoErrors();
    }

    [Fact]
    public void UtilsParseValuesTimesAndLevelNumbers()
    {
        Assert.Equal(new Vector3(1, 2.5f, 0), "1 2.5".ToVector3());
        Assert.Equal(new Vector4(1, 2, 3, 4), "1 2 3 4".ToVector4());
        Assert.Equal(new Vector2(0, 0), "".ToVector2());
        Assert.Equal(0, "x".ToInt());
        Assert.True("Yes".ToBool() && "1".ToBool() && !"no".ToBool());
        Assert.Equal(new Color(1, 0, 0, 0.5f), "1 0 0 0.5".ToColor());
        Assert.Equal(Color.white, "1 0".ToColor());
        Assert.Equal(3, Utils.ExtractDataFromTwoCells("coffee tea", "2 3")["tea"]);

        Assert.Equal(65f, Utils.StringToTime("1:05"));
        Assert.Equal(1.5f, Utils.StringToTime("0:01:50"), 4);
        Assert.Equal("1:06", Utils.TimeToString(65.2f));
        Assert.Equal("-0:05", Utils.TimeToString(-5f));

        Assert.Equal(new[] { 13, 4, 1, 13 }, new[] { Utils.GenerateLevelNumber("2_3"), Utils.GenerateLevelNumber("2_11"),
            Utils.GenerateLevelNumber("7_13"), Utils.GenerateLevelNumber("2", "3") });
    }

    [Fact]
    public void DelayedCallsWaitInScaledOrRealTime()
    {
        var host = Make<VersionNo>("Host");
        Set(host, "_text", host.gameObject.AddComponent<Text>());
        string calls = "";
        Utils.WaitFrame(host, () => calls += "frame ");
        host.DelayedCall(0.5f, () => calls += "scaled ");
        host.DelayedCall(0.5f, () => calls += "real ", true);
        Time.timeScale = 0f;
        Loop.Run(0.6f);
        Assert.Equal("frame real ", calls);
        Time.timeScale = 1f;
        Loop.Run(0.6f);
        Assert.Equal("frame real scaled ", calls);
        Assert.Equal("Version: 2026-12-10 18:00:00Z", host.GetComponent<Text>().text);
        AssertNoErrors();
    }

    [Fact]
    public void SpreadsheetXmlIsReadIntoPaddedRowsOfNamedSheets()
    {
        var sheets = Utils.ReadSpreadsheet(TestFile("services.xml"));
        Assert.Equal(new[] { "menu", "", "0.5" }, sheets[0][1]);
        Assert.Equal(new[] { "night", "", "" }, sheets[0][2]);
        SheetData data = Utils.ReadSpreadsheetExpand(TestFile("services.xml"));
        Assert.Equal("Music", data.sheetName.Single());
        Assert.Equal("#volume", data.sheetContent[0][0][2]);
    }

    public class Room : S3NodeData<Room> { }

    [Fact]
    public void YedGraphReadsGroupsNodesArrowsAndDerivedEdges()
    {
        var graph = new YedGraph<Room>(true);
        graph.ReadXMLGraph(TestFile("services.graphml"));

        YedGraphGroup<Room> kitchen = graph.groups.Single();
        Assert.Equal("Kitchen", kitchen.label);
        Assert.Equal(new[] { "Stove", "Sink" }, kitchen.children.Select(c => c.label));
        Assert.Equal(new[] { "Door" }, graph.freenodes.Select(n => n.label));
        Assert.False(graph.nodeDict.ContainsKey("n2"));
        YedGraphArrow<Room> arrow = graph.arrows.Single();
        Assert.Equal("ID(e0) LABEL(leads to) SOURCE(n1) TARGET(n0::n0) SOURCEPOS(0,0) TARGETPOS(1.5,0) POINTS((200,15))", arrow.ToString());
        Assert.Equal(new[] { "Door->()->Stove", "Kitchen->(contains)->Stove", "Kitchen->(contains)->Sink", "Sink->(covers)->Stove" },
            graph.edges.Select(e => e is YedGraphArrow<Room> ? e.source.label + "->()->" + e.target.label : e.ToString()));
        Assert.Equal(3, graph.nodeDict["n0::n0"].edges.Length);
        Assert.Same(kitchen, kitchen.data.owner);
        Assert.Equal(new Vector2(65.5f, 35f), (Vector2)graph.nodeDict["n0::n1"].geometry.center);
    }

    [Fact]
    public void CopyEncoderWritesStoredBlocksThatInflateBack()
    {
        Type encoder = typeof(Utils).Assembly.GetType("Unity.IO.Compression.CopyEncoder");
        object copy = Activator.CreateInstance(encoder, true);
        byte[] text = System.Text.Encoding.ASCII.GetBytes("Coffee for table four");
        var input = new DeflateInput { Buffer = text, Count = text.Length };
        byte[] first = new byte[16], last = new byte[64];
        var output = new OutputBuffer(first);
        encoder.GetMethod("GetBlock").Invoke(copy, new object[] { input, output, false });
        Assert.Equal(11, input.Count);
        int firstLength = output.BytesWritten;
        output.UpdateBuffer(last);
        encoder.GetMethod("GetBlock").Invoke(copy, new object[] { input, output, true });
        Assert.Equal(0, input.Count);

        var stream = new MemoryStream(first.Take(firstLength).Concat(last.Take(output.BytesWritten)).ToArray());
        var read = new MemoryStream();
        new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Decompress).CopyTo(read);
        Assert.Equal("Coffee for table four", System.Text.Encoding.ASCII.GetString(read.ToArray()));
    }

    [Fact]
    public void BundlesLoadOnceAndPlaysWriteTheirStatisticLine()
    {
        Assert.Null(AssetBundleManager.Instance.GetBundle("menu"));
        Loop.Step();
        Assert.Equal("menu", AssetBundleManager.Instance.GetBundle("menu").name);
        Assert.Contains(Loop.Log, l => l.StartsWith("Log: Loaded bundle in "));

        var play = new Engine.TM.Statistics.Play("1_1", 2) { dateTimeStart = new DateTime(2026, 12, 10, 18, 0, 0), stars = 2, score = 250, sideObjectiveDone = true };
        play.IncrementStat("served", "coffee");
        play.IncrementStat("served", "coffee");
        play.SetStat(5, "tips");
        Assert.Equal("'1_1',2,'2026-12-10 18:00:00',NULL,2,250,NULL,NULL,1,NULL,NULL,'Manual'", play.ToString());
        Assert.Equal(",'served','coffee',2) ,'tips','',5)", string.Join(" ", play.playStatistics));
        AssertNoErrors();
    }
}
