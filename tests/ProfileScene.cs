// Test helper: the UI manager (FSM starting in "MainMenu") and scene "PersistentUI" with the main, profile, new-profile,
// confirmation, settings and language menus as the scene holds them: inactive menus, inspector references and button handlers.
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class ProfileScene
{
    private const string Fsm = @"start MainMenu
MainMenu OnProfileBtn PlayerProfileMenu
MainMenu OnSettingsBtn SettingsMenu
MainMenu OnNoProfile PlayerProfileNew
MainMenu OnLangBtn LangMenu
LangMenu OnComplete MainMenu
PlayerProfileMenu OnComplete MainMenu
PlayerProfileMenu OnNewName PlayerProfileNew
PlayerProfileMenu OnDeleteBtn ConfirmationMenu
PlayerProfileNew OnComplete MainMenu
PlayerProfileNew OnClose MainMenu
PlayerProfileNew OnFirstProfile MainMenu
PlayerProfileNew OnHardSelect ConfirmationMenu
SettingsMenu OnComplete MainMenu
SettingsMenu OnHardSelect ConfirmationMenu
ConfirmationMenu OnBackToPlayerProfileMenu PlayerProfileMenu
ConfirmationMenu OnBackToPlayerProfileNew PlayerProfileNew
ConfirmationMenu OnBackToSettingsMenu SettingsMenu";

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

    public static T Find<T>(string path) where T : Component { return GameObject.Find("PersistentUI").transform.Find(path).GetComponent<T>(); }

    public static void Set(object target, string field, object value)
    {
        target.GetType().BaseType.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(target, value);
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(target, value);
    }

    public static T Ui<T>(string name, Transform parent, string text = null) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        T c = go.AddComponent<T>();
        if (text != null) (c as Text ?? go.AddComponent<Text>()).text = text;
        return c;
    }

    private static Button Btn(string name, Transform parent, UnityAction onClick)
    {
        Button b = Ui<Button>(name, parent);
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    private static T Menu<T>(MenuSceneLinker linker, string name, GameObject blocker) where T : BaseMenu
    {
        var go = Ui<CanvasGroup>(name, linker.transform).gameObject;
        go.SetActive(false);
        T menu = go.AddComponent<T>();
        Set(menu, "_mouseInputBlocker", blocker);
        linker.menus.Add(menu);
        return menu;
    }

    private static WLToggle Toggle(string name, Transform parent)
    {
        WLToggle t = Ui<WLToggle>(name, parent);
        Set(t, "_targetImage", Ui<Image>("Check", t.transform));
        return t;
    }

    private static WLToggleGroup Difficulty(Transform parent)
    {
        WLToggleGroup group = Ui<WLToggleGroup>("Difficulty", parent);
        Set(group, "_toggles", new System.Collections.Generic.List<WLToggle> { Toggle("Easy", group.transform), Toggle("Normal", group.transform), Toggle("Expert", group.transform) });
        return group;
    }

    private static void Build()
    {
        var linker = Ui<MenuSceneLinker>("PersistentUI", null);
        Ui<EventSystem>("EventSystem", null);
        var blocker = Ui<Image>("MouseBlocker", null).gameObject;
        blocker.SetActive(false);

        var confirm = Menu<ConfirmationMenu>(linker, "ConfirmationMenu", blocker);
        confirm.title = Ui<Text>("Title", confirm.transform);
        confirm.question = Ui<Text>("Question", confirm.transform);
        confirm.yesBtn = Btn("Yes", confirm.transform, confirm.YesButtonHandler);
        confirm.noBtn = Btn("No", confirm.transform, confirm.NoButtonHandler);

        var profiles = Menu<PlayerProfileMenu>(linker, "PlayerProfileMenu", blocker);
        for (int i = 0; i < profiles.profilePlates.Length; i++)
        {
            PlayerProfilePlate plate = profiles.profilePlates[i] = Ui<PlayerProfilePlate>("Plate" + i, profiles.transform);
            plate.profileName = Ui<Text>("Name", plate.transform);
            plate.activeFrame = Ui<Image>("Frame", plate.transform).gameObject;
            plate.gameObject.AddComponent<Button>().onClick.AddListener(plate.OnPlateClick);
        }
        profiles.backButton = Btn("Back", profiles.transform, profiles.CloseButtonhandler);
        profiles.newNameButton = Btn("NewName", profiles.transform, () => profiles.NewNameButtonHandler(false));
        profiles.deleteButton = Btn("Delete", profiles.transform, profiles.DeletaButtonHandler);
        profiles.selectButton = Btn("Select", profiles.transform, profiles.SelectProfile);
        profiles.confirmationMenu = confirm;

        var newName = Menu<TMPlayerProfileNew>(linker, "PlayerProfileNew", blocker);
        newName.backButton = Btn("Back", newName.transform, newName.CloseButtonHandler);
        newName.cancelButton = Btn("Cancel", newName.transform, newName.CloseButtonHandler);
        newName.confirmButton = Btn("Confirm", newName.transform, newName.ConfirmButtonHandler);
        newName.inputField = Ui<InputField>("Input", newName.transform);
        newName.textField = newName.inputField.textComponent = Ui<Text>("Text", newName.inputField.transform);
        newName.nameTaken = Ui<Text>("NameTaken", newName.transform, "#gui_nameTaken");
        newName.difficultyDescription = Ui<Text>("Description", newName.transform);
        Set(newName, "_difficultyToggles", Difficulty(newName.transform));
        newName.playerMenu = profiles;
        profiles.enterNameMenu = newName;

        var main = Menu<MainMenu>(linker, "MainMenu", blocker);
        main.welcomeText = Ui<Text>("Welcome", main.transform);
        main.profileButton = Btn("ProfileBtn", main.transform, main.OnProfileButton);
        main.settingsButton = Btn("SettingsBtn", main.transform, main.OnSettingsButton);
        main.exitBtn = Btn("ExitBtn", main.transform, main.OnExitButton);
        main.playerMenu = profiles;

        var settings = Menu<SettingsMenu>(linker, "SettingsMenu", blocker);
        settings.hintsToggle = Toggle("Hints", settings.transform);
        settings.fullscreenToggle = Toggle("Fullscreen", settings.transform);
        settings.musicSlider = Ui<Slider>("Music", settings.transform);
        settings.soundSlider = Ui<Slider>("Sound", settings.transform);
        settings.crossBtn = Btn("Cross", settings.transform, settings.BackButtonHandler);
        settings.acceptBtn = Btn("Accept", settings.transform, settings.BackButtonHandler);
        settings.difficultyDescription = Ui<Text>("Description", settings.transform);
        WLToggleGroup difficulty = Difficulty(settings.transform);
        Set(settings, "_difficultyToggles", difficulty);
        Set(settings, "_difficultyContainer", difficulty.gameObject);
        Set(settings, "_fullHeight", 600f);
        Set(settings, "_smallHeight", 300f);

        var lang = Menu<LangMenu>(linker, "LangMenu", blocker);
        foreach (string code in new[] { "en-US", "fr-FR", "xx-XX" })
        {
            Button b = Btn(code, lang.transform, null);
            ChangeLangButton changer = b.gameObject.AddComponent<ChangeLangButton>();
            b.onClick.AddListener(() => changer.ChangeLanguage(code));
        }
    }
}
