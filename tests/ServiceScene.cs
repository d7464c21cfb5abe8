// Test helper for the services and utilities tests: the game booted from an Init scene that also holds the given
// objects, a new profile at level 1_1, and the HUD's achievement pop-up with the achievements' pictures.
using StandIn;
using UnityEngine;
using UnityEngine.UI;

public abstract class ServiceWorld : WorldTest
{
    /// <summary>Boots from the Init scene holding <paramref name="scene"/>'s objects too, with a new profile at level 1_1.</summary>
    protected static void BootWithProfile(System.Action scene)
    {
        // Single mode replaces any open scene. The Init objects are added before the caller's, so
        // the caller can build on them.
        LoadScene("Init", () => { InitScene(); scene(); }, UnityEngine.SceneManagement.LoadSceneMode.Single);
        NewProfile("Ann");
        // These are set only after loading, so they apply to what runs next, not to the Init
        // scene.
        TMInitManager.currentLevel = "1_1";
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
    }

    /// <summary>The achievement pop-up of the HUD, with the achievements' pictures.</summary>
    protected static void Popup()
    {
        var frame = new GameObject("PopupFrame").AddComponent<PopupFrame>();
        frame.animator = frame.gameObject.AddComponent<Animator>();
        frame.title = new GameObject("Title").AddComponent<Text>();
        frame.descriptoion = new GameObject("Description").AddComponent<Text>();
        frame.icon = new GameObject("Icon").AddComponent<Image>();
        // Only these two achievements get pictures, so the tests unlock only these.
        foreach (string id in new[] { "achi_watch_credits", "achi_mind_reader" })
            Loop.Register("Prefabs/Achievements/" + id, Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero));
    }
}
