// Test helper: the menu side of the app as its scenes hold it. "Init" holds the scene manager and the UI manager, whose FSM
// has the transitions of the start, splash, intro and overlay paths (no code names the event into the plain fade: "OnFade");
// "PersistentUI" holds the splash and the overlays; "Intro" the intro with its skip button (closes the current menu, also on
// Return), black overlay and caption.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class MenuScene
{
    /// <summary>
    /// Line format: "start &lt;state&gt;", then "&lt;from&gt; &lt;event&gt; &lt;to&gt;". StartApp
    /// can replace the start state.
    /// </summary>
    public const string Fsm = @"start Start
Start OnComplete Splash
Splash OnComplete Intro
Intro OnComplete LevelMenu
Intro OnNoProfile PlayerProfileNew
PauseMenu OnTryAgainNoShop Overlay
Overlay OnComplete StateInGame
StateInLevelEdit OnComplete MidLevelOverlay
MidLevelOverlay OnComplete StateInGame
StateInGame OnFade Fade
Fade OnComplete StateInGame";

    /// <summary>Builds "PersistentUI" and "Intro" when the game loads them (and, for a level, its hidden upgrade window and the level-edit menu).</summary>
    public static void Add()
    {
        // Call once per app. Every call adds another handler that is never removed, and two would
        // build each scene twice.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "PersistentUI") PersistentUI();
            if (scene.name == "Intro") Intro();
            // Assumes the level scene already holds a TMLevel when sceneLoaded fires.
            if (scene.name == LevelScene.Name) UnityEngine.Object.FindObjectOfType<TMLevel>().upgradeMenu = Inactive("UpgradeMenu", null).AddComponent<UpgradeMenu>();
            // GameUI must hold a root object named "GameUI" with a MenuSceneLinker.
            if (scene.name == "GameUI") Menu<StateInLevelEdit>("StateInLevelEdit", GameObject.Find("GameUI").GetComponent<MenuSceneLinker>());
        };
    }

    /// <summary>The Init scene's managers: the UI manager, its FSM in <paramref name="start"/>, and the scene manager.</summary>
    public static TMUIManager Managers(string start = null)
    {
        new GameObject("SceneManager").AddComponent<TMSceneManager>();
        var go = new GameObject("UI");
        go.AddComponent<PlayMakerFSM>().Load(Fsm);
        if (start != null) go.GetComponent<PlayMakerFSM>().startState = start;
        var ui = go.AddComponent<TMUIManager>();
        // "menu:scene" pairs separated by spaces, so neither name may contain a space or a colon.
        // ChangeFSMState looks the scene up here.
        foreach (string pair in "Splash:PersistentUI Overlay:PersistentUI Fade:PersistentUI MidLevelOverlay:PersistentUI Intro:Intro StateInGame:GameUI StateInLevelEdit:GameUI LevelMenu:GUI PlayerProfileNew:GUI".Split(' '))
            ui.dictionary.Add(new TMUIManager.MenuSceneIndexer { menuName = pair.Split(':')[0], sceneName = pair.Split(':')[1] });
        return ui;
    }

    /// <summary>
    /// Menus start inactive and are shown by activating them. A null parent leaves the object at
    /// the scene root.
    /// </summary>
    private static GameObject Inactive(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(false);
        return go;
    }

    private static T Menu<T>(string name, MenuSceneLinker linker) where T : BaseMenu
    {
        GameObject go = Inactive(name, linker.transform);
        go.AddComponent<Image>();
        go.AddComponent<CanvasGroup>();
        var menu = go.AddComponent<T>();
        // Only menus added to the linker are found when their scene loads.
        linker.menus.Add(menu);
        return menu;
    }

    private static void PersistentUI()
    {
        var linker = new GameObject("PersistentUI").AddComponent<MenuSceneLinker>();
        Menu<Splash>("Splash", linker);
        new GameObject("Text").AddComponent<Text>().transform.SetParent(Menu<Overlay>("Overlay", linker).transform, false);
        Menu<Fade>("Fade", linker);
        Menu<MidLevelOverlay>("MidLevelOverlay", linker);
    }

    // Intro and IntroEvents are internal to the game: the scene refers to them by type.
    private static void Intro()
    {
        var linker = new GameObject("Intro").AddComponent<MenuSceneLinker>();
        new GameObject("blackOverlay").AddComponent<Image>().transform.SetParent(linker.transform, false);
        GameObject go = Inactive("Intro", linker.transform);
        go.AddComponent<CanvasGroup>();
        var intro = (BaseMenu)go.AddComponent(Type.GetType("Intro, Assembly-CSharp"));
        linker.menus.Add(intro);
        var skip = new GameObject("SkipBtn").AddComponent<Button>();
        skip.transform.SetParent(go.transform, false);
        // Stays disabled until the intro enables it after its delay. KeyToButton then lets Return
        // press it.
        skip.enabled = false;
        skip.onClick.AddListener(skip.gameObject.AddComponent<CloseCurrentMenu>().Execute);
        // _keysToListen is private, so it is set by reflection.
        typeof(KeyToButton).GetField("_keysToListen", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(skip.gameObject.AddComponent<KeyToButton>(), new[] { KeyCode.Return });
        var label = new GameObject("Text").AddComponent<Text>();
        label.transform.SetParent(skip.transform, false);
        label.enabled = false;
        intro.GetType().GetField("skipBtn").SetValue(intro, skip.gameObject);
        var caption = new GameObject("Captions").AddComponent<Text>();
        caption.transform.SetParent(go.transform, false);
        // The Animator and IntroEvents live on the caption, so a ChangeText message sent to it
        // reaches IntroEvents.
        caption.gameObject.AddComponent<Animator>();
        caption.gameObject.AddComponent(Type.GetType("IntroEvents, Assembly-CSharp"));
    }
}
