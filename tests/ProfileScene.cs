// Test helper: the UI manager (FSM starting in "MainMenu") and scene "PersistentUI" holding the main, profile, new-profile,
// confirmation, settings and language menus: inactive menus, inspector references, button handlers.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the menus for the profile and settings tests. The game's own components are used, and
/// each one is wired by hand the way the game's scenes wire them.
/// </summary>
public static class ProfileScene
{
    /// <summary>
    /// Each line is "state event target", and the first line names the start state. Only MainMenu's
    /// two button events are tied to MainMenu; the others are written with "*". The tests raise
    /// those events from several menus: for example, OnComplete takes both SettingsMenu and
    /// LangMenu back to MainMenu.
    /// </summary>
    private const string Fsm = "start MainMenu\nMainMenu OnProfileBtn PlayerProfileMenu\nMainMenu OnSettingsBtn SettingsMenu\n* OnLangBtn LangMenu\n" +
        "* OnComplete MainMenu\n* OnFirstProfile MainMenu\n* OnNoProfile PlayerProfileNew\n* OnNewName PlayerProfileNew\n" +
        "* OnDeleteBtn ConfirmationMenu\n* OnHardSelect ConfirmationMenu\n* OnBackToPlayerProfileMenu PlayerProfileMenu\n" +
        "* OnBackToPlayerProfileNew PlayerProfileNew\n* OnBackToSettingsMenu SettingsMenu";

    /// <summary>
    /// Building the menus is deferred to the sceneLoaded handler, so they appear only once a scene
    /// named PersistentUI loads. The handler stays subscribed for the rest of the run. All six menu
    /// names map to that one scene in the manager's dictionary.
    /// </summary>
    public static TMUIManager Add()
    {
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "PersistentUI") Build(); };
        var go = new GameObject("TMUIManager");
        go.AddComponent<PlayMakerFSM>().Load(Fsm);
        var ui = go.AddComponent<TMUIManager>();
        foreach (string menu in new[] { "MainMenu", "PlayerProfileMenu", "PlayerProfileNew", "ConfirmationMenu", "SettingsMenu", "LangMenu" })
            ui.dictionary.Add(new TMUIManager.MenuSceneIndexer { menuName = menu, sceneName = "PersistentUI" });
        return ui;
    }

    /// <summary>
    /// The path is relative to the PersistentUI root; for example, "PlayerProfileNew/Input" returns
    /// the InputField that Build creates. If the root or the child is missing, the chain hits a
    /// null and throws NullReferenceException.
    /// </summary>
    public static T Find<T>(string path) where T : Component { return GameObject.Find("PersistentUI").transform.Find(path).GetComponent<T>(); }

    public static void Set(object target, string field, object value)
    {
        // GetField with NonPublic finds a private field only on the type that declares it, so the
        // loop climbs from the runtime type through every base type. Each type in the chain that
        // declares the name gets the value, and a name that no type declares is ignored without
        // error.
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            t.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(target, value);
    }

    public static T Ui<T>(string name, Transform parent, string text = null) where T : Component
    {
        var go = new GameObject(name);
        // The RectTransform is added before parenting so the object is a UI element. SetParent
        // with false keeps the local values, and a null parent leaves the object at the scene
        // root.
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        T c = go.AddComponent<T>();
        // The text goes to the component itself when T is Text. Otherwise a new Text is added on
        // the same object, as for a Button labelled "#gui_yes".
        if (text != null) (c as Text ?? go.AddComponent<Text>()).text = text;
        return c;
    }

    private static Button Btn(string name, Component parent, UnityEngine.Events.UnityAction onClick)
    {
        Button b = Ui<Button>(name, parent.transform);
        b.onClick.AddListener(onClick);
        return b;
    }

    private static T Menu<T>(MenuSceneLinker linker, string name, GameObject blocker) where T : BaseMenu
    {
        // The object is deactivated before the menu component is added, so Unity delays that
        // component's Awake until the object is first activated. By then the references set here
        // and in Build are in place. All menus share one blocker.
        var go = Ui<CanvasGroup>(name, linker.transform).gameObject;
        go.SetActive(false);
        T menu = go.AddComponent<T>();
        Set(menu, "_mouseInputBlocker", blocker);
        linker.menus.Add(menu);
        return menu;
    }

    private static WLToggle Toggle(string name, Component parent)
    {
        WLToggle t = Ui<WLToggle>(name, parent.transform);
        Set(t, "_targetImage", Ui<Image>("Check", t.transform));
        return t;
    }

    private static WLToggleGroup Difficulty(BaseMenu menu)
    {
        // The toggle order Easy, Normal, Expert matches the difficulty values the tests read back:
        // Easy saves difficulty 0 and Expert saves difficulty 2.
        WLToggleGroup group = Ui<WLToggleGroup>("Difficulty", menu.transform);
        Set(group, "_toggles", new List<WLToggle> { Toggle("Easy", group), Toggle("Normal", group), Toggle("Expert", group) });
        Set(menu, "_difficultyToggles", group);
        return group;
    }

    private static void Build()
    {
        var linker = Ui<MenuSceneLinker>("PersistentUI", null);
        Ui<EventSystem>("EventSystem", null);
        var blocker = Ui<Image>("MouseBlocker", null).gameObject;
        blocker.SetActive(false);

        // The confirmation menu is built first because the profile menu takes it. The profile and
        // new-profile menus are linked to each other only once both exist.
        var confirm = Menu<ConfirmationMenu>(linker, "ConfirmationMenu", blocker);
        confirm.title = Ui<Text>("Title", confirm.transform);
        confirm.question = Ui<Text>("Question", confirm.transform);
        confirm.yesBtn = Btn("Yes", confirm, confirm.YesButtonHandler);
        confirm.noBtn = Btn("No", confirm, confirm.NoButtonHandler);

        var profiles = Menu<PlayerProfileMenu>(linker, "PlayerProfileMenu", blocker);
        // The plate array's length comes from PlayerProfileMenu itself. Each slot gets a plate
        // named Plate0, Plate1 and so on, which are the paths the tests click.
        for (int i = 0; i < profiles.profilePlates.Length; i++)
        {
            PlayerProfilePlate plate = profiles.profilePlates[i] = Ui<PlayerProfilePlate>("Plate" + i, profiles.transform);
            plate.profileName = Ui<Text>("Name", plate.transform);
            plate.activeFrame = Ui<Image>("Frame", plate.transform).gameObject;
            plate.gameObject.AddComponent<Button>().onClick.AddListener(plate.OnPlateClick);
        }
        profiles.backButton = Btn("Back", profiles, profiles.CloseButtonhandler);
        profiles.newNameButton = Btn("NewName", profiles, () => profiles.NewNameButtonHandler(false));
        profiles.deleteButton = Btn("Delete", profiles, profiles.DeletaButtonHandler);
        profiles.selectButton = Btn("Select", profiles, profiles.SelectProfile);
        profiles.confirmationMenu = confirm;

        var newName = Menu<TMPlayerProfileNew>(linker, "PlayerProfileNew", blocker);
        newName.backButton = Btn("Back", newName, newName.CloseButtonHandler);
        newName.cancelButton = Btn("Cancel", newName, newName.CloseButtonHandler);
        newName.confirmButton = Btn("Confirm", newName, newName.ConfirmButtonHandler);
        newName.inputField = Ui<InputField>("Input", newName.transform);
        // One Text serves both as the input field's display and as the menu's textField.
        newName.textField = newName.inputField.textComponent = Ui<Text>("Text", newName.inputField.transform);
        newName.nameTaken = Ui<Text>("NameTaken", newName.transform, "#gui_nameTaken");
        newName.difficultyDescription = Ui<Text>("Description", newName.transform);
        Difficulty(newName);
        newName.playerMenu = profiles;
        profiles.enterNameMenu = newName;

        var main = Menu<MainMenu>(linker, "MainMenu", blocker);
        main.welcomeText = Ui<Text>("Welcome", main.transform);
        main.profileButton = Btn("ProfileBtn", main, main.OnProfileButton);
        main.settingsButton = Btn("SettingsBtn", main, main.OnSettingsButton);
        main.exitBtn = Btn("ExitBtn", main, main.OnExitButton);
        main.playerMenu = profiles;

        var settings = Menu<SettingsMenu>(linker, "SettingsMenu", blocker);
        settings.hintsToggle = Toggle("Hints", settings);
        settings.fullscreenToggle = Toggle("Fullscreen", settings);
        settings.musicSlider = Ui<Slider>("Music", settings.transform);
        settings.soundSlider = Ui<Slider>("Sound", settings.transform);
        settings.acceptBtn = Btn("Accept", settings, settings.BackButtonHandler);
        settings.difficultyDescription = Ui<Text>("Description", settings.transform);
        Set(settings, "_difficultyContainer", Difficulty(settings).gameObject);
        LanguageSelector selector = Ui<LanguageSelector>("Language", settings.transform);
        // The binding order gives the dropdown indices: value 0 is en-US and value 1 is fr-FR,
        // which the settings test selects.
        Set(selector, "_bindings", new List<string> { "en-US", "fr-FR" });
        selector.gameObject.AddComponent<Dropdown>().onValueChanged.AddListener(selector.ChangeLanguage);
        Set(settings, "_langSelector", selector.gameObject);

        var lang = Menu<LangMenu>(linker, "LangMenu", blocker);
        ChangeLangButton french = Ui<ChangeLangButton>("fr-FR", lang.transform);
        french.gameObject.AddComponent<Button>().onClick.AddListener(() => french.ChangeLanguage("fr-FR"));
    }
}
