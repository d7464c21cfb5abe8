/*
 * Checks smaller game systems one by one: icon and image loading, camera fitting and zoom, touch
 * input, parallax, animated objects, character click reactions, parsing, delayed calls, file
 * readers, a compression encoder, bundles and play statistics. Most tests build their own objects
 * in code. LoadScene takes a build action that runs when the scene loads, so components wake in a
 * loaded scene. Set writes private fields through reflection, and internal types are found by name
 * in the assembly that holds Utils. Loop steps frames, runs loop time, feeds touches and clicks,
 * and collects the game's log and errors.
 */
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

/// <summary>Icons and sprites, camera and screen, animated objects, utilities.</summary>
public class UtilityTests : ServiceWorld
{
    /// <summary>
    /// Resolves a data file three directories above the test binary's base directory and returns it
    /// as a full path.
    /// </summary>
    private static string TestFile(string name) { return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../..", name)); }

    private static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the new object's local transform as it is; a null parent
        // leaves it at the scene root.
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    private static void Set(object target, string field, object value)
    {
        // Finds public or non-public instance fields by name; a wrong name makes GetField return
        // null, and SetValue then throws.
        target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).SetValue(target, value);
    }

    private static Camera MainCamera()
    {
        Camera cam = Make<Camera>("Main Camera");
        // Unity finds Camera.main by this tag, and z -10 puts the camera in front of objects at z
        // 0.
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        return cam;
    }

    [Fact]
    public void IconsLoadOnceFromTheObjectsAndLanguageFoldersAndImagesLoadCentred()
    {
        Boot();
        Image title = null, again = null;
        LoadScene("Hud", () => { title = Make<Image>("Title"); again = Make<Image>("Again"); });
        int calls = 0;
        IconManager.Instance.LoadSprite(title, "i18n/LevelComplete", () => calls++);
        // The load finishes a frame later, so the callback has not run yet.
        Assert.Equal(0, calls);
        Loop.Step();
        // The "i18n/" path resolves into the current language's folder, here en-US.
        Assert.Equal("i18n/en-US/LevelComplete|1", title.sprite.name + "|" + calls);
        IconManager.Instance.LoadSprite(again, "i18n/LevelComplete", () => calls++);
        // A second request for the same path reuses the cached sprite and runs its callback at
        // once, without a frame step.
        Assert.Same(title.sprite, again.sprite);
        Assert.Equal(2, calls);

        bool done = false;
        title.StartCoroutine(Utils.LoadImage(title, "/Sprites/Objects/tray.png", "tray", again, () => done = true));
        Loop.Step();
        // The loaded image goes to both images; its texture is 40 pixels wide.
        Assert.True(done && title.sprite == again.sprite && title.sprite.texture.width == 40);
        // A bounds centre of zero shows the sprite's pivot is at its centre.
        Assert.Equal(Vector3.zero, title.sprite.bounds.center);
        AssertNoErrors();

        IconManager.Instance.LoadSprite(again, "missing");
        Loop.Step();
        Assert.Contains(Loop.Errors, e => e.Contains("ICON MANAGER ERROR: Couldn't load 'missing'"));
    }

    [Fact]
    public void CameraFitsTheBackgroundToTheAspectZoomsToATargetAndBack()
    {
        Camera cam = null;
        CanvasScaler ui = null;
        LoadScene("01_louisiana_studio", () =>
        {
            cam = MainCamera();
            // The target size of 3 is the orthographic size that Zoom ends at, as checked below.
            Set(cam.gameObject.AddComponent<CameraScaller>(), "_targetSize", 3f);
            Make<Transform>("Stove").position = new Vector3(4, -9, 0);
            (ui = Make<CanvasScaler>("GUI")).gameObject.AddComponent<ScaleFactorController>();
        });
        Func<Vector3> topRight = () => cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        Loop.Step();
        // The default screen gives a UI scale factor of 0.5.
        Assert.Equal(0.5f, ui.scaleFactor);
        Assert.Equal(0f, cam.ScreenToWorldPoint(Vector3.zero).x, 3); // 4:3: the background's width fits, its top at the top
        // At 4:3 the right edge of the view lands at x 20.48 and its top at y 0.
        Assert.Equal(20.48f, topRight().x, 3);
        Assert.Equal(0f, topRight().y, 3);

        Screen.SetResolution(1920, 1000, false);
        Loop.Run(0.6f);
        // The scaler recomputes only when it gets this message, so it is sent by hand after the
        // resolution change.
        ui.SendMessage("OnRectTransformDimensionsChange");
        Assert.Equal("1920x1080 0.875", Screen.width + "x" + Screen.height + " " + ui.scaleFactor);
        Loop.Step();
        Assert.Equal(6.9f, cam.orthographicSize, 3); // 16:9: the height fits, its right side at the right
        Assert.Equal(20.48f, topRight().x, 3);
        // The fitted position is kept so UnZoom can be checked to return to it.
        Vector3 fitted = cam.transform.position;

        cam.GetComponent<CameraScaller>().Zoom(GameObject.Find("Stove").transform, 1f);
        Loop.Run(1.1f);
        // Zoom centres on the stove's x and y, keeps the camera's z of -10 and sets the size to
        // the target size.
        Assert.Equal(new Vector4(4, -9, -10, 3), new Vector4(cam.transform.position.x, cam.transform.position.y, cam.transform.position.z, cam.orthographicSize));
        cam.GetComponent<CameraScaller>().UnZoom(0.5f);
        Loop.Run(0.6f);
        Assert.Equal(fitted, cam.transform.position);
        AssertNoErrors();
    }

    [Fact]
    public void TouchesPanPinchRotateAndPulse()
    {
        Camera cam = null;
        Animator pulse = Loop.Asset("Pulse", go => go.AddComponent<Animator>().runtimeAnimatorController =
            new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Pulse", length = 0.5f } } }).GetComponent<Animator>();
        LoadScene("Map", () =>
        {
            Make<EventSystem>("EventSystem");
            cam = MainCamera();
            cam.gameObject.AddComponent<Mover>().maxMoveRadius = new Vector2(2, 2);
            cam.gameObject.AddComponent<Pinchzoom>().orthoZoomSpeed = 0.01f;
            cam.gameObject.AddComponent<Rotator>();
            Set(Make<TapVisualizer>("Taps"), "_pulseAnimator", pulse);
        });
        Loop.Step();
        Loop.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(2, -1) });
        Loop.Step();
        // A one-finger drag of (2, -1) moves the camera by (-1, 0.5), opposite to the drag and
        // half as far.
        Assert.Equal(new Vector3(-1, 0.5f, -10), cam.transform.position);
        Loop.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(10, 0) });
        Loop.Step();
        // The further drag of (10, 0) is clamped at x -2, the x of maxMoveRadius.
        Assert.Equal(new Vector3(-2, 0.5f, -10), cam.transform.position); // held within its radius

        // the second finger moves from (100, 100) to (0, 100): further from the first, 45 degrees round from the origin
        Loop.SetTouches(new Touch { phase = TouchPhase.Began, position = new Vector2(100, 0) },
                        new Touch { fingerId = 1, phase = TouchPhase.Moved, position = new Vector2(0, 100), deltaPosition = new Vector2(-100, 0) });
        Loop.Step();
        // The finger gap grows from 100 to 141.42, so the size drops by 0.01 × 41.42 from 5, to
        // about 4.586.
        Assert.Equal(5f - 0.01f * (141.4214f - 100f), cam.orthographicSize, 3);
        Quaternion q = cam.transform.localRotation;
        // The rotation must stay a unit quaternion after the pinch.
        Assert.Equal(1f, q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w, 4);
        // The camera turns by half of the finger's 45-degree swing and in the other direction,
        // which gives 337.5 degrees.
        Assert.Equal(360f - 22.5f, q.eulerAngles.z, 3);

        Transform taps = GameObject.Find("Taps").transform;
        // The touch that began at (100, 0) spawns a pulsing child of Taps at x 100.
        Assert.True(taps.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Pulse") && taps.GetChild(0).position.x == 100);
        Loop.Run(0.6f);
        // After the 0.5-second pulse has ended, the marker is removed.
        Assert.Equal(0, taps.childCount);
        AssertNoErrors();
    }

    [Fact]
    public void ParallaxFollowsTheScrollAndWeighsItsSideAnimation()
    {
        ParalaxController paralax = null;
        ParalaxAnimation balloon = null;
        LoadScene("LevelMenu", () =>
        {
            paralax = Make<ParalaxController>("Clouds");
            paralax.rect = paralax.gameObject.AddComponent<RectTransform>();
            paralax.paralaxAnimations.Add(balloon = Make<ParalaxAnimation>("Balloon", paralax.transform));
            balloon.animator = balloon.gameObject.AddComponent<Animator>();
            balloon.leftAnim = "Left"; balloon.rightAnim = "Right"; balloon.bounceAnim = "Bounce"; balloon.bounce = true;
            // These bounds on the scroll position decide which side animation plays and how much
            // weight layer 1 gets.
            balloon.leftTo = 0.2f; balloon.rightFrom = 0.8f; balloon.rightTo = 1f;
        });
        Func<int, string, bool> playing = (layer, name) => balloon.animator.GetCurrentAnimatorStateInfo(layer).IsName(name);
        paralax.UpdatePosition(new Vector2(0.1f, 0));
        Loop.Step();
        // A scroll of 0.1 moves the layer to an anchored x of 1000.
        Assert.Equal(1000f, paralax.rect.anchoredPosition.x, 2);
        // At 0.1, inside leftTo of 0.2, layer 1 weighs 0.5.
        Assert.True(playing(0, "Right") && balloon.animator.GetLayerWeight(1) == 0.5f);
        paralax.UpdatePosition(new Vector2(0.6f, 0));
        Loop.Step();
        // At 0.6, between the two ranges, layer 1 has full weight and the bounce plays on layer 2.
        Assert.True(playing(0, "Left") && playing(2, "Bounce") && balloon.animator.GetLayerWeight(1) == 1f);
        paralax.UpdatePosition(new Vector2(1.5f, 0));
        Loop.Step();
        // At 1.5, past rightTo, layer 1 has no weight.
        Assert.Equal(0f, balloon.animator.GetLayerWeight(1));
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
        Func<AnimatedObject, string, bool> playing = (o, name) => o.animator.GetCurrentAnimatorStateInfo(0).IsName(name);

        door.Trigger();
        // A trigger without a parameter does not start the door, which has a requiredParam of 1.
        Assert.False(playing(door, "Open"));
        foreach (ITriggerable t in all) t.Trigger(1);
        // One Trigger(1) shows each type: the door animates, the sign swaps sprites, the lamp
        // swaps which renderer is on, and the chained tap plays the clip from index 0 to 1.
        Assert.True(playing(door, "Open") && sign.tarrgetSprite.sprite == open && !lamp.startSR.enabled && lamp.stopSR.enabled && playing(tap, "Flow_0_1"));
        tap.Trigger(3);
        // Chained clips are named with the previous and new index, so 1 then 3 plays Flow_1_3.
        Assert.True(playing(tap, "Flow_1_3"));
        tap.isChained = false;
        tap.Trigger(5);
        tap.Trigger(2);
        // Unchained, a trigger after 5 plays the clip named only by its own index, 2.
        Assert.True(playing(tap, "Flow_2"));

        // Each object is restored twice to show that a repeated Restore leaves the stop state as
        // it is.
        foreach (ITriggerable t in all) { t.Restore(1); t.Restore(1); }
        Assert.True(playing(door, "Close") && sign.tarrgetSprite.sprite == shut && lamp.startSR.enabled && !lamp.stopSR.enabled);
        AssertNoErrors();
    }

    /// <summary>Level 1_1 in play, Meggie with a click area (a child) that plays the given emotes, with their chances, and a giggle.</summary>
    private static Character ClickableMeggie(params (int chance, string emote)[] reactions)
    {
        // Both types are looked up by name in the game assembly, so the test needs no compile-time
        // reference to them.
        Type type = typeof(Utils).Assembly.GetType("AnimateAndSoundOnClick"), arg = typeof(Utils).Assembly.GetType("AnimateAndSoundOnClickStruct");
        BootWithProfile(Popup);
        LevelScene.Add();
        // The builder is registered before UIManager loads the level, so the click area exists
        // when the level starts.
        OnSceneLoaded(LevelScene.Name, () =>
        {
            // A List of the looked-up struct type is built at run time and handled through IList
            // so boxed values can be added.
            var args = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(arg));
            foreach (var r in reactions)
            {
                object a = Activator.CreateInstance(arg, true);
                // Reflection writes into the boxed struct itself, and that same box is what the
                // list receives.
                Set(a, "chance", r.chance); Set(a, "soundClip", "Giggle"); Set(a, "animationClip", r.emote);
                args.Add(a);
                // Each emote clip is registered at the path under which the character's animations
                // are loaded.
                Loop.Register("Prefabs/Actors/Animator/Meggie/" + r.emote, new AnimationClip { name = r.emote });
            }
            var meggie = GameObject.Find("Meggie").GetComponent<Character>();
            // The click area is a child collider, assigned as the character's collider, that
            // carries the click component and its reactions.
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
        // The emote is chosen from the configured reactions by their chances, so either one may
        // come up.
        Assert.Contains(meggie.GetComponent<Action>().aData.emot, new[] { "laugh", "wave" });
        Loop.Step();
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "giggle");
        Loop.Run(0.5f);
        // The click reaction is removed after half a second.
        Assert.Null(meggie.GetComponent<Action>());
        Loop.Run(0.3f);

        // Clicking the machine gives the character an action of its own, whose emote the click
        // must borrow and give back.
        Loop.Click(GameObject.Find("CoffeeMachine"));
        Action pick = meggie.GetComponent<Action>();
        string own = pick.aData.emot;
        Loop.Click(click);
        // A click during that action swaps in a reaction emote.
        Assert.NotEqual(own, pick.aData.emot);
        Loop.Run(0.55f);
        // After 0.55 seconds the action's own emote is back.
        Assert.Equal(own, pick.aData.emot);
        Assert.True(Loop.RunUntil(() => meggie.GetComponent<Action>() == null), Log());

        Loop.Click(click);
        Assert.NotNull(meggie.GetComponent<Action>());
        Loop.Run(0.55f);
        // A click on an idle character adds an action that is gone after 0.55 seconds.
        Assert.Null(meggie.GetComponent<Action>());
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void UtilsParseValuesTimesAndLevelNumbers()
    {
        // Missing vector parts read as 0.
        Assert.Equal(new Vector4(1, 2.5f, 0, 0), "1 2.5".ToVector4());
        // Text that is not a number reads as 0.
        Assert.Equal(0, "x".ToInt());
        Assert.True("Yes".ToBool() && "1".ToBool() && !"no".ToBool());
        // A colour with too few parts reads as white.
        Assert.Equal(new[] { new Color(1, 0, 0, 0.5f), Color.white }, new[] { "1 0 0 0.5".ToColor(), "1 0".ToColor() });
        // Names in the first cell are paired with numbers in the second by position, so "tea" gets
        // 3.
        Assert.Equal(3, Utils.ExtractDataFromTwoCells("coffee tea", "2 3")["tea"]);
        // "1:05" is 65 seconds; in "0:01:50" the third part adds fractions of a second, 50 giving
        // 0.5 on top of 1 second, for 1.5.
        Assert.Equal(new[] { 65f, 1.5f }, new[] { Utils.StringToTime("1:05"), Utils.StringToTime("0:01:50") });
        // 65.2 seconds is shown rounded up to 1:06, and negative times keep their sign.
        Assert.Equal("1:06 -0:05", Utils.TimeToString(65.2f) + " " + Utils.TimeToString(-5f));
        // The two-argument form gives the same number as the joined "2_3".
        Assert.Equal(new[] { 13, 4, 1, 13 }, new[] { Utils.GenerateLevelNumber("2_3"), Utils.GenerateLevelNumber("2_11"),
            Utils.GenerateLevelNumber("7_13"), Utils.GenerateLevelNumber("2", "3") });
    }

    [Fact]
    public void DelayedCallsWaitInScaledOrRealTimeAndTheVersionLabelIsRead()
    {
        var version = Make<VersionNo>("Version");
        Set(version, "_text", version.gameObject.AddComponent<Text>());
        string calls = "";
        // WaitFrame runs on the next frame, even with time paused.
        Utils.WaitFrame(version, () => calls += "frame ");
        version.DelayedCall(0.5f, () => calls += "scaled ");
        version.DelayedCall(0.5f, () => calls += "real ", true);
        Time.timeScale = 0f;
        // With timeScale at 0, only the real-time call fires within 0.6 seconds.
        Loop.Run(0.6f);
        Assert.Equal("frame real ", calls);
        Time.timeScale = 1f;
        Loop.Run(0.6f);
        // Once time runs again, the scaled call fires as well.
        Assert.Equal("frame real scaled ", calls);
        // The label is filled through the private _text field set above.
        Assert.Equal("Version: 2026-12-10 18:00:00Z", version.GetComponent<Text>().text);
        AssertNoErrors();
    }

    /// <summary>
    /// An empty node type is enough for the graph reader to build nodes from.
    /// </summary>
    public class Room : S3NodeData<Room> { }

    [Fact]
    public void SpreadsheetXmlAndYedGraphFilesAreRead()
    {
        // The header row is skipped; empty cells come back as empty strings.
        Assert.Equal(new[] { new[] { "menu", "", "0.5" }, new[] { "night", "", "" } }, Utils.ReadSpreadsheet(TestFile("services.xml"))[0].Skip(1).Select(r => r.ToArray()));
        Assert.Equal("Music", Utils.ReadSpreadsheetExpand(TestFile("services.xml")).sheetName.Single());

        var graph = new YedGraph<Room>(true);
        graph.ReadXMLGraph(TestFile("services.graphml"));
        YedGraphGroup<Room> kitchen = graph.groups.Single();
        // Nodes inside the group node become the group's labelled children.
        Assert.Equal("Kitchen: Stove Sink", kitchen.label + ": " + string.Join(" ", kitchen.children.Select(c => c.label)));
        Assert.Equal("Door", graph.freenodes.Single().label); // the shelf has no edge
        // Only the first edge carries positions and bend points, so only its text shows the full
        // form; the others print as source, label and target.
        Assert.Equal(new[] { "ID(e0) LABEL(leads to) SOURCE(n1) TARGET(n0::n0) SOURCEPOS(0,0) TARGETPOS(1.5,0) POINTS((200,15))",
            "Kitchen->(contains)->Stove", "Kitchen->(contains)->Sink", "Sink->(covers)->Stove" }, graph.edges.Select(e => e.ToString()));
        // The nested node's id joins its group and node ids with "::".
        Assert.Equal(3, graph.nodeDict["n0::n0"].edges.Length);
        Assert.Equal(new Vector2(65.5f, 35f), (Vector2)graph.nodeDict["n0::n1"].geometry.center);
    }

    [Fact]
    public void CopyEncoderWritesStoredBlocksThatInflateBack()
    {
        Type encoder = typeof(Utils).Assembly.GetType("Unity.IO.Compression.CopyEncoder");
        object copy = Activator.CreateInstance(encoder, true);
        // The 16-byte first buffer is too small for the 21-byte text, which forces the text over
        // two stored blocks.
        byte[] text = System.Text.Encoding.ASCII.GetBytes("Coffee for table four"), first = new byte[16], last = new byte[64];
        var input = new DeflateInput { Buffer = text, Count = text.Length };
        var output = new OutputBuffer(first);
        encoder.GetMethod("GetBlock").Invoke(copy, new object[] { input, output, false });
        // 21 bytes went in and 11 remain, so the first block stored 10.
        Assert.Equal(11, input.Count); // the block holds what fits
        int firstLength = output.BytesWritten;
        output.UpdateBuffer(last);
        // Passing true marks the second block as the final one, which ends the stream for the
        // decoder.
        encoder.GetMethod("GetBlock").Invoke(copy, new object[] { input, output, true });

        var read = new MemoryStream();
        // Only the bytes written into each buffer are joined, and the standard DeflateStream must
        // inflate them back to the text.
        new System.IO.Compression.DeflateStream(new MemoryStream(first.Take(firstLength).Concat(last.Take(output.BytesWritten)).ToArray()),
            System.IO.Compression.CompressionMode.Decompress).CopyTo(read);
        Assert.Equal("Coffee for table four", System.Text.Encoding.ASCII.GetString(read.ToArray()));
    }

    [Fact]
    public void BundlesLoadOnceAndPlaysWriteTheirStatisticLine()
    {
        // The first request only starts loading, so it returns null; the bundle is there after one
        // frame.
        Assert.Null(AssetBundleManager.Instance.GetBundle("menu"));
        Loop.Step();
        Assert.Equal("menu", AssetBundleManager.Instance.GetBundle("menu").name);

        var play = new Engine.TM.Statistics.Play("1_1", 2) { dateTimeStart = new DateTime(2026, 12, 10, 18, 0, 0), stars = 2, score = 250, sideObjectiveDone = true };
        // Two increments of the same stat give a count of 2.
        play.IncrementStat("served", "coffee");
        play.IncrementStat("served", "coffee");
        play.SetStat(5, "tips");
        // The play prints as one row of values followed by a row for each statistic.
        Assert.Equal("'1_1',2,'2026-12-10 18:00:00',NULL,2,250,NULL,NULL,1,NULL,NULL,'Manual' ,'served','coffee',2) ,'tips','',5)", play + " " + string.Join(" ", play.playStatistics));
        AssertNoErrors();
    }
}
