// Test helper: what level 1_1's scene adds for tutorials and hints (the hint manager and its arrow, the in-game tutorial
// pop-ups, the speech bubbles of Meggie and of the tutorial's narrator, the fake mouse), the HUD's product dialog, toggles and play button, and the speech bubble prefabs.
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Add hooks scene loading so that Level and Hud build their objects whenever scenes with those
/// names load; the other methods create the GameObjects and components involved.
/// </summary>
public static class TutorialScene
{
    /// <summary>Adds to the level scene and the HUD as they load (after LevelScene.Add) and registers the bubbles.</summary>
    public static void Add()
    {
        // Runs on every scene load and filters by scene name.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == LevelScene.Name) Level();
            if (scene.name == "Hud") Hud();
        };
        // The text bubble's text field points at its Text child.
        Bubble("BubbleSpeechText", b => b.GetComponent<BubbleSpeechPrefab>().text = Ui<Text>("Text", b.transform));
        // A choice bubble gets a Text child plus the yes/no dialog; a null parent leaves the
        // bubble as a root.
        Bubble("BubbleSpeechChoice", b => { Ui<Text>("Text", b.transform); Dialog(b, null); });
    }

    private static T Ui<T>(string name, Transform parent) where T : Component
    {
        // The RectTransform is given at creation so the UI components attach to a rect;
        // worldPositionStays false keeps the local layout under the parent.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    private static Animator Animator(GameObject go, params string[] clips)
    {
        var animator = go.AddComponent<Animator>();
        // Each named clip lasts 0.5 s.
        animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = System.Array.ConvertAll(clips, c => new AnimationClip { name = c, length = 0.5f }) };
        return animator;
    }

    private static void Bubble(string name, System.Action<GameObject> build)
    {
        // Registers a builder for the prefab path; each bubble gets a BubbleSpeechPrefab and a Tip
        // child before its own parts.
        Loop.Prefab("Prefabs/BubbleSpeech/" + name, b =>
        {
            b.AddComponent<RectTransform>();
            b.AddComponent<BubbleSpeechPrefab>();
            Ui<RectTransform>("Tip", b.transform);
            build(b);
        });
    }

    // A yes/no dialog: the product dialog of the HUD, or the buttons of a choice bubble.
    private static void Dialog(GameObject go, Transform parent)
    {
        go.transform.SetParent(parent, false);
        var box = go.AddComponent<Dialogbox>();
        box.dialogBoxObject = go;
        box.confirmButton = Ui<Button>("Yes", go.transform);
        box.discardButton = Ui<Button>("No", go.transform);
        box.iconImage = Ui<Image>("Icon", go.transform);
        box.iconName = Ui<Text>("IconName", go.transform);
        Animator(go, "WindowPopOut");
        // A Mask/DescLayout/BonusContainer chain holding one child per bonus, each with a Text.
        Transform bonuses = Ui<RectTransform>("BonusContainer", Ui<RectTransform>("DescLayout", Ui<RectTransform>("Mask", go.transform).transform).transform).transform;
        foreach (string bonus in new[] { "Burn", "Quick", "Spill", "Tip" }) Ui<Text>("Text", Ui<RectTransform>(bonus, bonuses).transform);
    }

    private static void Hud()
    {
        // The HUD scene must contain an object named "Canvas".
        Dialog(new GameObject("ProductDialog", typeof(RectTransform)), GameObject.Find("Canvas").transform);
        var hud = Object.FindObjectOfType<Engine.TM.UI.HUD>();
        // Each of the three HUD layouts gets its own toggles and play button.
        foreach (var e in new[] { hud.horizontal, hud.vertical, hud.verticalNarrow })
        {
            e.toggles = Ui<ToggleGroup>("Toggles", e.root.transform);
            e.playButton = Ui<Button>("Play", e.root.transform);
        }
    }

    /// <summary>
    /// Each pop-up starts inactive and is added to the manager's popups list.
    /// </summary>
    private static T Popup<T>(TMInGameTutorialManager tutorials, string name) where T : TMInGameTutorialPopUp
    {
        var popup = Ui<T>(name, tutorials.transform);
        popup.message = Ui<Text>("Message", popup.transform);
        popup.header = Ui<Text>("Header", popup.transform);
        popup.animator = Animator(popup.gameObject, "WindowOut");
        popup.gameObject.SetActive(false);
        tutorials.popups.Add(popup);
        return popup;
    }

    private static void Level()
    {
        // Bubbles for the level's character and for the narrator.
        GameObject.Find("Meggie").AddComponent<Bubble>();
        new GameObject("Narrator").AddComponent<Bubble>();
        var mouse = new GameObject("FakeCollectible");
        mouse.AddComponent<BoxCollider2D>();
        mouse.AddComponent<FakeCollectible>().animator = mouse.AddComponent<Animator>();
        var hints = new GameObject("TMHintManager").AddComponent<TMHintManager>();
        hints.HintArrowPrefab = Loop.Asset("HintArrow", a => a.AddComponent<HintArrow>());
        hints.newSlotPrefab = Loop.Asset("NewSlot", s => { s.AddComponent<RectTransform>(); Animator(s, "NewProductHide"); Ui<Text>("Label", s.transform).text = "gui_level"; });

        var tutorials = new GameObject("InGameTutorials", typeof(RectTransform)).AddComponent<TMInGameTutorialManager>();
        Popup<TMInGameTutorialPopUp>(tutorials, "Tutorial_Machine").usableToClick = GameObject.Find("CoffeeMachine").GetComponent<Usable>();
        var buttonPopup = Popup<TMButtonPopUp>(tutorials, "Tutorial_Button");
        buttonPopup.button = Ui<Button>("Ok", buttonPopup.transform);
        // The Ok button hides its pop-up.
        buttonPopup.button.onClick.AddListener(buttonPopup.Hide);
        Popup<TMShopTutorialPopUp>(tutorials, "Tutorial_Shop");
        // Gives the coffee slot a collider so it can be clicked.
        GameObject.Find("CoffeeSlot").AddComponent<BoxCollider2D>();
    }
}
