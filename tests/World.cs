// Test helpers: a clean world for each test, and the scenes' objects built as the scenes hold them.
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests share the game's statics and Loop, so each test resets them and tests run one at a time.
/// </summary>
public abstract class WorldTest : IDisposable
{
    protected WorldTest()
    {
        Loop.Reset();
        // The game's statics as a new process starts them
        TMInitManager.currentLevel = TMInitManager.currentScene = string.Empty;
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        TMInitManager.isShopModeActivated = TMInitManager.showShopHUD = TMStatics.debug = false;
        TMInitManager.isShopInMenuMode = true;
        // Clears PlayerProfile's private static data so a profile selected in an earlier test
        // doesn't carry into this one.
        typeof(PlayerProfile).GetField("data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    }

    public void Dispose()
    {
        Loop.Reset();
    }

    /// <summary>Loads a scene whose objects <paramref name="build"/> makes, and steps the frame that loads it.</summary>
    protected static void LoadScene(string name, System.Action build, LoadSceneMode mode = LoadSceneMode.Additive)
    {
        // The handler goes in before the load so it is in place when sceneLoaded fires during the
        // step.
        OnSceneLoaded(name, build);
        SceneManager.LoadScene(name, mode);
        // Until this step the scene's objects don't exist.
        Loop.Step();
    }

    /// <summary>Builds a scene's objects whenever the game loads it.</summary>
    protected static void OnSceneLoaded(string name, System.Action build)
    {
        // sceneLoaded fires for every scene, so only loads of this name build. The handler stays
        // subscribed, so each call adds another.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == name) build(); };
    }

    /// <summary>The Init scene: the language manager and the TMInitManager object, whose Awake boots the game.</summary>
    protected static TMInitManager Boot()
    {
        LoadScene("Init", InitScene, LoadSceneMode.Single);
        return UnityEngine.Object.FindObjectOfType<TMInitManager>();
    }

    protected static void InitScene()
    {
        new GameObject("LangManager").AddComponent<LangManager>();
        new GameObject("TMInitManager").AddComponent<TMInitManager>();
    }

    /// <summary>A new profile selected as the profile menu selects one (its achievements set up), the intro watched.</summary>
    public static void NewProfile(string name)
    {
        PlayerProfile.Instance.CreateProfile(name);
        PlayerProfile.Instance.SelectProfile(name);
        AchievementManager.Instance.UpdateProfileAchievementData(PlayerProfile.Data);
        PlayerProfile.Data.introWatched = true;
    }

    /// <summary>The game's log, for an assertion's message.</summary>
    protected static string Log() { return string.Join("\n", Loop.Log); }

    /// <summary>The clip an actor's animator plays for "idle" (its emote or mood overrides it).</summary>
    protected static string Clip(Component c) { return ((AnimatorOverrideController)c.GetComponent<Animator>().runtimeAnimatorController)["idle"].name; }

    protected static void AssertNoErrors()
    {
        Assert.Empty(Loop.Errors);
    }
}
