/*
 * Story and scripted actions run in the intro of level 1_1. The constructor plays the level and
 * waits until LevelTime moves; it then adds an ActionWait to the level object, so the intro
 * timeline cannot end until a test calls ForceTimeout on it. Create builds an action from its row,
 * either on its own actor or on a given object. The tests check bubble text, whether LevelTime
 * stands still while a story action runs, and each action's effect on scene objects. Comparing an
 * action with null works because Unity's equality treats a destroyed object as null.
 */
using System.Linq;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Story and scripted actions, each made by ActionManager from its Action sheet row, in level 1_1's intro held open by a wait
public class StoryActionTests : WorldTest, System.IDisposable
{
    private readonly TMLevel _level;
    /// <summary>
    /// The wait that holds the intro open; only the first test releases it.
    /// </summary>
    private readonly ActionWait _hold;

    public StoryActionTests()
    {
        Boot();
        LevelPlayScene.Play("1_1");
        // LevelTime above zero shows the level has loaded and its timeline is running.
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<TMLevel>()?.LevelTime > 0f));
        _level = TMLevel.Instance;
        _hold = (ActionWait)Create("actionWait", _level.gameObject);
    }

    public new void Dispose()
    {
        // Deletes the player profile created when the level started.
        PlayerProfile.Instance.DeleteProfile("Ann");
        base.Dispose();
    }

    // The row's action for its actor, or added to the given one
    private static Action Create(string id, GameObject actor = null)
    {
        ActionData data = ActionManager.Instance[id];
        return actor == null ? ActionManager.Instance.CreateAction(data) : ActionManager.Instance.CreateAction(data, actor);
    }

    /// <summary>
    /// The speech bubble's text, or null when no bubble of that name exists.
    /// </summary>
    private static string Bubble() { return GameObject.Find("TextBubble_Meggie")?.GetComponent<BubbleSpeechPrefab>().text.text; }

    [Fact]
    public void AStoryShowsItsPagesClickByClickWhileTheTimelineWaitsAndALineGoesWithItsAction()
    {
        Action story = Create("actionStory");
        // One step lets the first page appear; from then on LevelTime must stand still while the
        // story runs.
        Loop.Step();
        float time = _level.LevelTime;
        Assert.Equal("Hello!", Bubble());
        Loop.Run(3.1f);
        Assert.True(HUD.Instance.tapToContinueGroup.activeSelf && _level.LevelTime == time);
        // The first tap starts turning to the next page; the tap 0.35 s later falls inside that
        // turn and is ignored, so the bubble shows the second page.
        Loop.PressKey(KeyCode.Space);
        Loop.Run(0.35f);
        Loop.PressKey(KeyCode.Space); // a second tap while the page is on its way turns no page
        Loop.Run(0.8f);
        Assert.Equal("Coffee is ready.", Bubble());
        // The tap on the last page ends the story: the action is destroyed, its bubble and the tap
        // prompt go away, and LevelTime moves again.
        Loop.PressKey(KeyCode.Space);
        Loop.Run(0.5f);
        Assert.True(story == null && Bubble() == null && !HUD.Instance.tapToContinueGroup.activeSelf && _level.LevelTime > time);

        foreach (string line in new[] { "actionStory", "actionStoryBackground" })
        {
            Create(line);
            Loop.Step();
            Assert.NotNull(Bubble());
            // Each line is replaced by actionSetSpeed, and the character's walk speed is "4" only
            // after both lines.
            Create("actionSetSpeed"); // replaces the line, and sets the walk speed as it ends
            Loop.Run(0.5f);
            Assert.Null(Bubble());
        }
        Assert.Equal("4", GameObject.Find("Meggie").GetComponent<Character>().characterData.walkSpeed);
        Loop.Run(3f);
        Assert.Equal(TMLevel.TimelineType.Intro, _level.currentTimelineType);
        // Until the hold is released the timeline stays Intro; releasing it lets Gameplay begin.
        _hold.ForceTimeout();
        Assert.True(Loop.RunUntil(() => _level.currentTimelineType == TMLevel.TimelineType.Gameplay));
        AssertNoErrors();
    }

    [Fact]
    public void StoryActionsHoldTheTimelineUntilTheyEnd()
    {
        Action leave = Create("actionLeaveStory");
        Loop.Step();
        float time = _level.LevelTime;
        // The timeline does not move while the customer walks; it resumes one step after the
        // action ends at the counter's NPC node.
        Assert.True(Loop.RunUntil(() => leave == null));
        Assert.True(GameObject.Find("Customer").transform.position == GameObject.Find("Counter").transform.Find("Nodes/NodeNPC").position && _level.LevelTime == time);
        Loop.Step();
        Assert.True(_level.LevelTime > time);

        GameObject camera = GameObject.Find("Main Camera");
        Action move = Create("actionCamera", camera);
        Loop.Run(0.5f);
        time = _level.LevelTime;
        Loop.Run(0.6f);
        Assert.True(move == null && _level.LevelTime > time);
        Assert.Equal(GameObject.Find("CashRegister").transform.position, GameObject.Find("CameraContainer").transform.position);

        // The fade's image is the Canvas's last child: it is fully opaque after 0.6 s and is
        // destroyed along with the action.
        Action fade = Create("actionFade", camera); // black, then the characters go and the finished intro moves on
        Loop.Run(0.6f);
        Image black = GameObject.Find("Canvas").transform.Cast<Transform>().Last().GetComponent<Image>();
        Assert.Equal(1f, black.color.a);
        Loop.Run(1f);
        Assert.True(_level.currentTimelineType == TMLevel.TimelineType.Gameplay && !Object.FindObjectsOfType<Character>().Any());
        Loop.Run(0.6f);
        Assert.True(fade == null && black == null);
        AssertNoErrors();
    }

    [Fact]
    public void ScriptedActionsActAndEndAfterTheirTime()
    {
        GameObject camera = GameObject.Find("Main Camera"), meggie = GameObject.Find("Meggie");
        Create("actionPlayAnimation", meggie);
        Create("actionRetrospect");
        // All of these actions on the camera must end within 0.6 s, leaving no Action component on
        // it.
        foreach (string id in new[] { "actionPlaySound", "actionPlayMusic", "actionToggleOn", "actionCameraZoom", "actionDisableUsable", "actionFadeHud", "actionPlaySoundLooping", "actionPlayParticles" }) Create(id, camera);
        Create("actionAddAnimationPrefix", meggie);
        Action spawn = Create("actionSpawn");
        // The spawn action is placed at the Exit object at once.
        Assert.Equal(GameObject.Find("Exit").transform.position, spawn.transform.position);
        Assert.True(meggie.GetComponent<Character>().animPrefix == "happy_" && !GameObject.Find("CashRegister").GetComponent<Usable>().enabled && !GameObject.Find("CashRegister/Nodes"));

        Loop.Run(0.6f);
        Assert.Empty(camera.GetComponents<Action>());
        Assert.True(GameObject.Find("Lamp").GetComponent<Togglable>().objectToToggle.activeSelf && GameObject.Find("ButtonClick").GetComponent<AudioSource>().isPlaying);
        Assert.Equal(3f, camera.GetComponent<Camera>().orthographicSize, 2);
        Assert.Equal(0f, HUD.Instance.CurrentHUD.root.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(2, Loop.Log.Count(l => l == "Log: Now playing menu_theme"));
        AudioSource loop = GameObject.Find("Fryer").GetComponent<AudioSource>();
        Assert.True(loop.isPlaying && loop.loop && GameObject.Find("CoffeeSteam").GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal("yawn", Clip(meggie.transform));
        Assert.True(meggie.transform.Find("Sprite").gameObject.layer == LayerMask.NameToLayer("TransparentFX") && MaterialManager.Instance[MaterialManager.Mat.SEPIA].GetFloat("_Fill") == 1f);
        // The second batch undoes the zoom, the looping sound and the particles; the lamp's
        // renderer is off right after creation.
        foreach (string id in new[] { "actionCameraUnzoom", "actionStopLoopingSound", "actionStopParticles" }) Create(id, camera);
        Create("actionMergedAnimation", meggie);
        Create("actionMecanim", meggie);
        Assert.False(GameObject.Find("Lamp").GetComponent<SpriteRenderer>().enabled);
        Loop.Run(0.6f);
        Assert.True(camera.GetComponent<Camera>().orthographicSize > 6 && meggie.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("wave"));
        Assert.True(!loop.isPlaying && !GameObject.Find("CoffeeSteam") && !GameObject.Find("Lamp"));
        Assert.True(Loop.RunUntil(() => spawn.IsActionFired()));

        // the customer at the counter orders; a ghost at the coffee machine drops every customer's patience, then fades away
        Action order = Create("actionOrder");
        ImageBubble bubble = GameObject.Find("CoffeeMachine").GetComponent<Usable>().imageBubble = ActorScene.ImageBubble();
        bubble.gameObject.AddComponent<CanvasGroup>();
        Action drop = Create("actionDropSatisfactionGlobal");
        Assert.True(Loop.RunUntil(() => drop.IsActionFired()));
        Assert.True(order.GetComponent<Satisfaction>().SatisfactionLevel == 40 && bubble.gameObject.activeSelf);
        Assert.True(Loop.RunUntil(() => drop == null));
        Create("actionGhostStationary");
        // Halfway through its fade the ghost is partly transparent; it is destroyed at the end.
        SpriteRenderer ghost = GameObject.Find("Kid/Sprite").GetComponent<SpriteRenderer>();
        Loop.Run(0.3f);
        Assert.InRange(ghost.color.a, 0.1f, 0.9f);
        Assert.True(Loop.RunUntil(() => !GameObject.Find("Kid")));
        AssertNoErrors();
    }
}
