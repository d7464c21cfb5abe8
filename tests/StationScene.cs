// Test helper: level 1_1 in Gameplay (tests/LevelScene.cs) with more stations built in its scene. A station is a Usable
// with its nodes, its slot item and its state FSM asset (lines "start STATE" and "FROM EVENT TO").
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public static class StationScene
{
    /// <summary>After the boot: level 1_1 with profile <paramref name="profile"/>, <paramref name="build"/> adding to its scene, run until Gameplay.</summary>
    public static void Gameplay(string profile, System.Action build, bool shop = false)
    {
        LevelScene.Add();
        foreach (string clip in new[] { "no_no", "work_s", "work_n", "clean_s", "clean_n" }) Loop.Register("Prefabs/Actors/Animator/Meggie/" + clip, new AnimationClip { name = clip });
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == LevelScene.Name) build(); };
        PlayerProfile.Instance.CreateProfile(profile);
        PlayerProfile.Instance.SelectProfile(profile);
        AchievementManager.Instance.UpdateProfileAchievementData(PlayerProfile.Data);
        PlayerProfile.Data.introWatched = true;
        TMInitManager.currentLevel = "1_1";
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Gameplay;
        if (shop) { TMInitManager.ActivateShopMode(); Singleton<TMInitManager>.Instance.InitLevel(); }
        else LevelScene.UIManager();
        TMLevel.TimelineType mode = shop ? TMLevel.TimelineType.PRESENT : TMLevel.TimelineType.Gameplay;
        Until(() => Object.FindObjectOfType<TMLevel>()?.currentTimelineType == mode);
    }

    public static void Until(System.Func<bool> condition, float seconds = 30) { Assert.True(Loop.RunUntil(condition, seconds), string.Join("\n", Loop.Log)); }

    /// <summary>Runs until the station is in state <typeparamref name="T"/>, and one frame more for the state's Start.</summary>
    public static void Enter<T>(Usable u, float seconds = 5) where T : UsableState { Until(() => u.currentState is T, seconds); Loop.Step(); }

    public static GameObject Go(string name, Transform parent, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent ?? GameObject.Find(LevelScene.Name).transform, false);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    public static SlotItem Slot(GameObject parent, string item)
    {
        var slot = Go("Slot", parent.transform, parent.transform.position.x, parent.transform.position.y).AddComponent<SlotItem>();
        slot.itemId = item;
        slot.spriteRenderer = slot.gameObject.AddComponent<SpriteRenderer>();
        return slot;
    }

    public static Usable Station(string name, float x, float y, string item, string fsm, string tag = "Untagged")
    {
        var go = Go(name, null, x, y);
        go.tag = tag;
        var usable = go.AddComponent<Usable>();
        usable.nodeContainer = Go("Nodes", go.transform, x, y);
        Go("NodePlayer", usable.nodeContainer.transform, x, y - 1).AddComponent<Node>().tag = "NodePlayable";
        usable.nodeNPC = Go("NodeNPC", usable.nodeContainer.transform, x, y + 1).AddComponent<NodeUsable>();
        usable.usableStateFSM = Loop.Asset(name + "FSM", f => f.AddComponent<PlayMakerFSM>().Load(fsm)).GetComponent<PlayMakerFSM>();
        if (item != null) Slot(go, item);
        return usable;
    }

    public static string State(Usable u) { return u.currentState.GetType().Name + " " + u.currentState.id; }

    public static string Sprite(Usable u) { SpriteRenderer r = u.GetUsableSlotItem().spriteRenderer; return r.enabled ? r.sprite?.name + " " + r.material.name : "hidden"; }
}
