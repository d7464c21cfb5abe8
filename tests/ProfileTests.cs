/*
 * Drives the profile, settings, dialog box and language code through the game's own components on
 * the simulated loop. Most tests boot the game, build the menus with ProfileScene, then click
 * objects by their path under PersistentUI. Each click or Return runs 1.5 seconds of loop time
 * before the test checks the FSM's active state, the texts and the saved PlayerPrefs. Restart
 * imitates a fresh run of the program: the in-memory profile data is dropped but the saved prefs
 * are kept. Dispose resets the static state each test touches, so the next test starts clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class ProfileTests : WorldTest, IDisposable
{
    /// <summary>
    /// These are the names passed to OnPlayerNameSelectEv, in order. Deleting the last profile adds
    /// an empty string, as the profile menu test expects.
    /// </summary>
    private readonly List<string> _selected = new List<string>();

    public ProfileTests() { PlayerProfileMenu.OnPlayerNameSelectEv += _selected.Add; }

    /// <summary>
    /// Static state is cleared first and base.Dispose runs last. Saved profiles are deleted only
    /// when a PlayerProfile object exists, so tests that never booted skip that step.
    /// </summary>
    public new void Dispose()
    {
        PlayerProfileMenu.OnPlayerNameSelectEv -= _selected.Add;
        if (Object.FindObjectOfType<PlayerProfile>() != null)
            foreach (string name in PlayerProfile.Instance.ProfileArray) PlayerProfile.Instance.DeleteProfile(name);
        IntroWatched(false);
        ChangeLangButton.blockedButtons = PlayerProfileNew.fromIntro = false;
        TMInitManager.currentLevel = TMInitManager.currentScene = string.Empty;
        base.Dispose();
    }

    /// <summary>
    /// Looks up the type named Intro in the game's assembly through TMInitManager and sets its
    /// static WasIntroWatched field by reflection.
    /// </summary>
    private static void IntroWatched(bool watched) { typeof(TMInitManager).Assembly.GetType("Intro").GetField("WasIntroWatched").SetValue(null, watched); }

    private static string Text(string path) { return ProfileScene.Find<Text>(path).text; }

    /// <summary>
    /// After each click, 1.5 seconds of loop time run so that the menu changes and the FSM
    /// transitions started by the click have taken place.
    /// </summary>
    private static void Click(string path) { Loop.Click(GameObject.Find("PersistentUI/" + path)); Loop.Run(1.5f); }

    /// <summary>
    /// Sets the field's text directly, with no key presses.
    /// </summary>
    private static void Type(string name) { ProfileScene.Find<InputField>("PlayerProfileNew/Input").text = name; }

    private static void Return() { Loop.PressKey(KeyCode.Return); Loop.Run(1.5f); }

    private static T Get<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

    /// <summary>Boots with these profiles (the last one current) and shows the main menu of scene "PersistentUI".</summary>
    private static TMUIManager Menus(params string[] profiles)
    {
        // A test may already have booted by loading the Init scene itself, as the language test
        // does.
        if (Object.FindObjectOfType<TMInitManager>() == null) Boot();
        // Each profile is created and then selected, so the last one is current: Menus("Ann",
        // "Bo") leaves Bo current, and plate 1 shows the active frame.
        foreach (string name in profiles) { PlayerProfile.Instance.CreateProfile(name); PlayerProfile.Instance.SelectProfile(name); }
        TMUIManager ui = ProfileScene.Add();
        Loop.Run(1.5f);
        return ui;
    }

    /// <summary>A new run of the program on the saved PlayerPrefs: no profile data in memory.</summary>
    private static void Restart()
    {
        Loop.Step();
        // Clearing the private static data forces the next boot to read the profile back from
        // PlayerPrefs. If it stayed set, PlayerProfile.Data would still be the old object.
        typeof(PlayerProfile).GetField("data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        // keepPrefs keeps the saved "PlayerProfile_<name>" strings, which the reload needs.
        Loop.Reset(keepPrefs: true);
        Boot();
    }

    /// <summary>
    /// A profile whose money, hints, achievements, location data, volume and resolution are set
    /// must save XML equal to ToString. After a restart it must be a new object with the same XML.
    /// Locations 1 and 2 exist only because data[1] and data[2] were used.
    /// </summary>
    [Fact]
    public void ProfileIsSavedAsXmlAndReadBackEqualAfterARestartWithVolumesAndResolution()
    {
        Boot();
        PlayerProfile profiles = PlayerProfile.Instance;
        profiles.CreateProfile("Ann");
        profiles.SelectProfile("Ann");
        var data = (TMPlayerData)PlayerProfile.Data;
        data.money = 42;
        data.SetHintSeen("hint_coffee");
        data.UpdateAchievement("achi_watch_credits", 1, true);
        data[1][2].stars = 3;
        data[1].SetMenuContent("drink", "coffee");
        data[1].SetServeCount("drinks", 4);
        data[2].UnlockedProducts.Add("tea");
        profiles.VolumeMusic = 0.3f;
        profiles.SetResolution(1280, 720, false);
        profiles.SaveProfile();
        string xml = data.ToString();
        Assert.Equal(xml, PlayerPrefs.GetString("PlayerProfile_Ann"));

        Restart();
        Assert.NotSame(data, PlayerProfile.Data);
        Assert.Equal(xml, PlayerProfile.Data.ToString());
        Assert.Equal(new[] { 1, 2 }, ((TMPlayerData)PlayerProfile.Data).Locations.Select(l => l.number));
        Assert.Equal(0.3f, SoundManager.Instance.musicVolume);
        PlayerProfile.Instance.GetResolution(out int x, out int y, false);
        Assert.Equal((1280, 720), (x, y));
        AssertNoErrors();
    }

    /// <summary>
    /// A name starting with "ch8tr " gets cheats, no tutorial, 100000 money and 1000 premium. A
    /// duplicate name or an unknown name throws ArgumentException. Deleting the current profile
    /// leaves Data null, and after a restart the remaining profile, Ann, becomes current.
    /// </summary>
    [Fact]
    public void CheatNameStartsRichTakenOrUnknownNamesThrowAndAMissingCurrentFallsBackToTheFirst()
    {
        Boot();
        PlayerProfile profiles = PlayerProfile.Instance;
        profiles.CreateProfile("Ann");
        profiles.CreateProfile("ch8tr Bo");
        Assert.Throws<ArgumentException>(() => profiles.CreateProfile("Ann"));
        Assert.Throws<ArgumentException>(() => profiles.SelectProfile("Cy"));
        profiles.SelectProfile("ch8tr Bo");
        Assert.True(PlayerProfile.Data.cheats && !PlayerProfile.Data.tutorial);
        Assert.Equal((100000, 1000), (PlayerProfile.Data.money, PlayerProfile.Data.premium));

        profiles.DeleteProfile("ch8tr Bo");
        Assert.Null(PlayerProfile.Data);
        Restart();
        Assert.Equal(new[] { "Ann" }, PlayerProfile.Instance.ProfileArray);
        Assert.Equal("Ann", PlayerProfile.Data.ProfileName);
        PlayerProfile.Instance.DeleteProfile("Ann");
        Assert.False(PlayerProfile.Instance.HasCurrentProfile());
        AssertNoErrors();
    }

    /// <summary>
    /// With fromIntro set and no profiles, the FSM opens PlayerProfileNew with Cancel hidden.
    /// Choosing Easy and pressing Return saves difficulty 0, sets level 1_1, scene
    /// 01_louisiana_studio and LM state, and greets Ann on the main menu.
    /// </summary>
    [Fact]
    public void FirstProfileAfterTheIntroGetsItsDifficultyAndTheDefaultLevel()
    {
        PlayerProfileNew.fromIntro = true;
        TMUIManager ui = Menus();
        Assert.Equal("PlayerProfileNew", ui.fsm.ActiveStateName);
        Assert.False(ProfileScene.Find<Button>("PlayerProfileNew/Cancel").gameObject.activeSelf);

        Type("Ann");
        Click("PlayerProfileNew/Difficulty/Easy");
        Assert.Equal("Relaxed play", Text("PlayerProfileNew/Description"));
        Return();

        Assert.Equal("Ann", PlayerProfile.Data.ProfileName);
        Assert.Contains("difficulty=\"0\"", PlayerPrefs.GetString("PlayerProfile_Ann"));
        Assert.Equal(("1_1", "01_louisiana_studio", "LM"), (TMInitManager.currentLevel, TMInitManager.currentScene, ui.currentLMState));
        Assert.Equal("MainMenu", ui.fsm.ActiveStateName);
        Assert.Equal("Welcome Ann", Text("MainMenu/Welcome"));
        AssertNoErrors();
    }

    /// <summary>
    /// Return with the field empty creates nothing. "Ann" is refused with the "taken" message and a
    /// logged error, and typing another name hides the message. Choosing Expert opens the
    /// confirmation menu: No falls back to Normal, while Yes keeps Expert, which saves difficulty
    /// 2.
    /// </summary>
    [Fact]
    public void EmptyOrTakenNameIsRefusedAndExpertAsksForConfirmation()
    {
        IntroWatched(true);
        TMUIManager ui = Menus("Ann");
        Click("MainMenu/ProfileBtn");
        Click("PlayerProfileMenu/NewName");
        Return();
        Type("Ann");
        Return();
        Assert.Equal(new[] { "Ann" }, PlayerProfile.Instance.ProfileArray);
        Assert.Equal("This name is taken", Text("PlayerProfileNew/NameTaken"));
        Assert.True(ProfileScene.Find<Text>("PlayerProfileNew/NameTaken").gameObject.activeSelf);
        Assert.Contains(Loop.Errors, l => l.Contains("profile 'Ann' already exists"));
        Type("Bo");
        Assert.False(ProfileScene.Find<Text>("PlayerProfileNew/NameTaken").gameObject.activeSelf);

        Click("PlayerProfileNew/Difficulty/Expert");
        Assert.Equal(("ConfirmationMenu", "Expert mode", "Fewer hearts. Sure?"), (ui.fsm.ActiveStateName, Text("ConfirmationMenu/Title"), Text("ConfirmationMenu/Question")));
        Click("ConfirmationMenu/No");
        Assert.Equal((true, "Normal play"), (ProfileScene.Find<WLToggle>("PlayerProfileNew/Difficulty/Normal").IsOn, Text("PlayerProfileNew/Description")));
        Click("PlayerProfileNew/Difficulty/Expert");
        Click("ConfirmationMenu/Yes");
        Click("PlayerProfileNew/Confirm");
        Assert.Equal(("Bo", 2, "MainMenu"), (PlayerProfile.Data.ProfileName, PlayerProfile.Data.difficulty, ui.fsm.ActiveStateName));
    }

    /// <summary>
    /// Plates list the profiles in order and leave unused plates empty; the active frame marks the
    /// current profile, Bo. Clicking the empty Plate2 after Plate0 keeps the frame on Plate0.
    /// Deletion needs the Yes answer. Deleting the last profile selects an empty name and opens
    /// PlayerProfileNew with Cancel not interactable.
    /// </summary>
    [Fact]
    public void ProfileMenuMarksTheCurrentSelectsTheClickedAndDeletesAfterAsking()
    {
        TMUIManager ui = Menus("Ann", "Bo");
        Click("MainMenu/ProfileBtn");
        PlayerProfilePlate[] plates = ProfileScene.Find<PlayerProfileMenu>("PlayerProfileMenu").profilePlates;
        Assert.Equal(new[] { "Ann", "Bo", "", "", "" }, plates.Select(p => p.profileName.text));
        Assert.Equal(new[] { false, true, false, false, false }, plates.Select(p => p.activeFrame.activeSelf));
        Click("PlayerProfileMenu/Plate0");
        Click("PlayerProfileMenu/Plate2");
        Assert.Equal(new[] { true, false, false, false, false }, plates.Select(p => p.activeFrame.activeSelf));
        Click("PlayerProfileMenu/Select");
        Assert.Equal(("Ann", "MainMenu", "Welcome Ann"), (PlayerProfile.Data.ProfileName, ui.fsm.ActiveStateName, Text("MainMenu/Welcome")));

        Click("MainMenu/ProfileBtn");
        Click("PlayerProfileMenu/Plate1");
        Click("PlayerProfileMenu/Delete");
        Assert.Equal(("Delete profile", "Delete Bo?"), (Text("ConfirmationMenu/Title"), Text("ConfirmationMenu/Question")));
        Click("ConfirmationMenu/No");
        Assert.Equal(2, PlayerProfile.Instance.ProfileArray.Length);
        Click("PlayerProfileMenu/Plate1");
        Click("PlayerProfileMenu/Delete");
        Click("ConfirmationMenu/Yes");
        Assert.Equal(new[] { "Ann", "", "", "", "" }, plates.Select(p => p.profileName.text));
        Click("PlayerProfileMenu/Delete");
        Click("ConfirmationMenu/Yes");
        Assert.Empty(PlayerProfile.Instance.ProfileArray);
        Assert.Null(PlayerProfile.Data);
        Assert.Equal(new[] { "Ann", "" }, _selected);
        Assert.Equal("PlayerProfileNew", ui.fsm.ActiveStateName);
        Assert.False(ProfileScene.Find<Button>("PlayerProfileNew/Cancel").interactable);
        AssertNoErrors();
    }

    /// <summary>
    /// Both sliders start at 0.5, and their new values reach the SoundManager within 0.25 seconds
    /// while a test sound plays. Turning hints off saves tutorial False, and a confirmed Expert
    /// saves difficulty 2. Going fullscreen gives 1920×1080, and leaving it gives 1440×810, which
    /// is also the saved resolution.
    /// </summary>
    [Fact]
    public void SettingsApplyAndSaveVolumesHintsAndConfirmedExpertAndSetTheResolution()
    {
        TMUIManager ui = Menus("Ann");
        Click("MainMenu/SettingsBtn");
        Slider music = ProfileScene.Find<Slider>("SettingsMenu/Music"), sound = ProfileScene.Find<Slider>("SettingsMenu/Sound");
        Assert.Equal((0.5f, 0.5f), (music.value, sound.value));
        music.value = 0.2f;
        sound.value = 0.9f;
        Loop.Run(0.25f);
        Assert.Equal((0.2f, 0.9f), (SoundManager.Instance.musicVolume, SoundManager.Instance.soundVolume));
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.name == "settingsTestSound");

        Click("SettingsMenu/Hints");
        Click("SettingsMenu/Difficulty/Expert");
        Click("ConfirmationMenu/No");
        Assert.Equal("Normal play", Text("SettingsMenu/Description"));
        Click("SettingsMenu/Difficulty/Expert");
        Click("ConfirmationMenu/Yes");
        Click("SettingsMenu/Accept");
        Assert.Equal("MainMenu", ui.fsm.ActiveStateName);
        Assert.Equal((0.2f, 0.9f), (PlayerProfile.Instance.VolumeMusic, PlayerProfile.Instance.VolumeSound));
        Assert.Contains("tutorial=\"False\" difficulty=\"2\"", PlayerPrefs.GetString("PlayerProfile_Ann"));

        Screen.fullScreen = true;
        Loop.Step();
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
        Screen.fullScreen = false;
        Loop.Step();
        PlayerProfile.Instance.GetResolution(out int x, out int y, false);
        Assert.Equal((1440, 810, 1440, 810), (Screen.width, Screen.height, x, y));
        AssertNoErrors();
    }

    /// <summary>
    /// The dialog box is built in the Tutorial scene, and its "#gui_yes" label reads "Yes". No runs
    /// the second callback and hides the box. With only a yes callback, the No button is hidden.
    /// </summary>
    [Fact]
    public void DialogboxShowsTranslatedTextsAndCallsBackYesOrNo()
    {
        Boot();
        LoadScene("Tutorial", () =>
        {
            Dialogbox box = ProfileScene.Ui<Dialogbox>("DialogBox", null);
            Transform panel = (box.dialogBoxObject = ProfileScene.Ui<Image>("Panel", box.transform).gameObject).transform;
            box.question = ProfileScene.Ui<Text>("Question", panel);
            box.confirmButton = ProfileScene.Ui<Button>("Yes", panel, "#gui_yes");
            box.discardButton = ProfileScene.Ui<Button>("No", panel);
        });
        Dialogbox dialog = Dialogbox.Instance();
        Assert.Equal("Yes", dialog.confirmButton.GetComponent<Text>().text);
        string answer = null;
        dialog.Choice("Play the tutorial?", () => answer = "yes", () => answer = "no");
        Assert.Equal("Play the tutorial?", dialog.question.text);
        Loop.Click(dialog.discardButton.gameObject);
        Assert.Equal(("no", false), (answer, dialog.dialogBoxObject.activeSelf));

        dialog.Choice("Sure?", () => answer = "yes");
        Assert.False(dialog.discardButton.gameObject.activeSelf);
        Loop.Click(dialog.confirmButton.gameObject);
        Assert.Equal("yes", answer);
        AssertNoErrors();
    }

    /// <summary>
    /// The fonts are set on the LangManager of the Init scene before the Title scene's translating
    /// objects load. Switching to fr-FR through the language menu saves AppLanguage and changes
    /// texts, image sprite names (i18n/&lt;language&gt;/&lt;name&gt;), fonts and flags. A key with
    /// no entry reads as "!" followed by the key, and the language menu closes back to MainMenu.
    /// </summary>
    [Fact]
    public void LanguageMenuChangesTextsImagesAndFontsKeepsTheChoiceAndCloses()
    {
        Font en = new Font(), fr = new Font();
        LoadScene("Init", () =>
        {
            InitScene();
            LangManager lang = Object.FindObjectOfType<LangManager>();
            ProfileScene.Set(lang, "_defaultFont", en);
            ProfileScene.Set(lang, "_fontBindings", new List<LangManager.LangFontBinding> { new LangManager.LangFontBinding { langId = "fr-FR", font = fr } });
        }, UnityEngine.SceneManagement.LoadSceneMode.Single);
        Sprite enFlag = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero), frFlag = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        LoadScene("Title", () =>
        {
            ProfileScene.Ui<TranslatingObject>("Title", null, "#gui_yes");
            ProfileScene.Ui<FontLangChanger>("Font", null, "x");
            ProfileScene.Ui<Image>("LevelComplete", null).gameObject.AddComponent<TranslatingImage>();
            LangImage flag = ProfileScene.Ui<LangImage>("Flag", null);
            ProfileScene.Set(flag, "_image", flag.gameObject.AddComponent<Image>());
            ProfileScene.Set(flag, "_bindings", new List<LangImage.LangImageBinding> { new LangImage.LangImageBinding { id = "en-US", sprite = enFlag }, new LangImage.LangImageBinding { id = "fr-FR", sprite = frFlag } });
        });
        TMUIManager ui = Menus("Ann");
        Assert.Equal(("Yes", "i18n/en-US/LevelComplete"), (Get<Text>("Title").text, Get<Image>("LevelComplete").sprite.name));

        ui.ChangeFSMState("OnLangBtn");
        Loop.Run(1.5f);
        Click("LangMenu/fr-FR");
        Assert.Equal(("fr-FR", "fr-FR"), (LangManager.Instance.CurrentLanguage, PlayerPrefs.GetString("AppLanguage")));
        Assert.Equal(("Oui", "i18n/fr-FR/LevelComplete"), (Get<Text>("Title").text, Get<Image>("LevelComplete").sprite.name));
        Assert.Same(fr, Get<Text>("Font").font);
        Assert.Same(frFlag, Get<Image>("Flag").sprite);
        Assert.Equal(("Nouveau\nprofil", "!gui_missing"), (LangManager.Instance["gui_newProfile"], LangManager.Instance["gui_missing"]));
        Assert.Equal(("MainMenu", false), (ui.fsm.ActiveStateName, ProfileScene.Find<LangMenu>("LangMenu").gameObject.activeSelf));
        AssertNoErrors();
    }

    /// <summary>
    /// An unknown saved language falls back to en-US and overwrites the pref, and asking for it
    /// directly throws. Setting the settings dropdown to index 1 switches the language to fr-FR and
    /// translates the difficulty description.
    /// </summary>
    [Fact]
    public void ALanguageWithoutSheetIsRefusedAndTheSettingsListChangesTheLanguage()
    {
        PlayerPrefs.SetString("AppLanguage", "xx-XX");
        Boot();
        Assert.Equal(("en-US", "en-US"), (LangManager.Instance.CurrentLanguage, PlayerPrefs.GetString("AppLanguage")));
        Assert.Throws<ArgumentException>(() => LangManager.Instance.ChangeLanguage("xx-XX"));
        Assert.Equal("Yes", LangManager.Instance["gui_yes"]);

        Menus("Ann");
        Click("MainMenu/SettingsBtn");
        Dropdown list = ProfileScene.Find<Dropdown>("SettingsMenu/Language");
        Assert.Equal((true, 0), (list.gameObject.activeSelf, list.value));
        list.value = 1;
        Assert.Equal(("fr-FR", "Jeu tranquille"), (LangManager.Instance.CurrentLanguage, Text("SettingsMenu/Description")));
        AssertNoErrors();
    }
}
