// Achievements, the achievement room and the trophy room. The UI manager's FSM goes from the main
// menu ("LevelMenu" in scene "GUI", which also holds the pop-up frame and menu particles) to each room and back.
using System.Collections.Generic;
using System.Linq;
using PlayerProfileNS;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds the world with Start, drives it through the achievement manager and the looped
/// frames, and checks the popup, the rooms and what was saved. The three static events are
/// subscribed per instance and removed in Dispose, so the lists below see only the current test's
/// events.
/// </summary>
public class AchievementTests : WorldTest, System.IDisposable
{
    /// <summary>
    /// The lists fill in event order, and tests compare them with ordered arrays, so a duplicate or
    /// reordered event fails the assert.
    /// </summary>
    private readonly List<string> _unlocked = new List<string>(), _bought = new List<string>(), _checked = new List<string>();

    public AchievementTests()
    {
        AchievementManager.OnAchiUnlockedEv += Unlocked;
        TrophyBuyFrame.OnBuy += _bought.Add;
        AchievementInfoFrame.OnAchievementCheck += _checked.Add;
    }

    /// <summary>
    /// The class lists System.IDisposable itself, so the interface maps to this method and not to
    /// the hidden base one. Teardown unsubscribes first, then clears the input block list of any
    /// menu left in the scene, and only then runs the base teardown.
    /// </summary>
    public new void Dispose()
    {
        AchievementManager.OnAchiUnlockedEv -= Unlocked;
        // Removing the method group works because a new delegate to the same method on the same
        // list compares equal to the one that was added.
        TrophyBuyFrame.OnBuy -= _bought.Add;
        AchievementInfoFrame.OnAchievementCheck -= _checked.Add;
        Object.FindObjectOfType<BaseMenu>()?.ClearInputBlockList();
        base.Dispose();
    }

    private void Unlocked(string id, AchievementData data) { _unlocked.Add(id); }

    private static AchievementManager Am { get { return AchievementManager.Instance; } }

    /// <summary>
    /// Parses the profile string stored for Ann, so asserts check what was written to PlayerPrefs
    /// rather than the in-memory data.
    /// </summary>
    private static PlayerProfileData Saved() { return PlayerProfileData.FromString(PlayerPrefs.GetString("PlayerProfile_Ann")); }

    private class MainMenu : BaseMenu { public override void OnExitButton() { } }

    /// <summary>Boots, selects a new profile as the profile menu does, and starts the UI manager on the main menu.</summary>
    private static TMPlayerData Start(int premium = 0)
    {
        Boot();
        // The profile must exist and be selected before the achievement manager reads it in the
        // next two calls.
        PlayerProfile.Instance.CreateProfile("Ann");
        PlayerProfile.Instance.SelectProfile("Ann");
        Am.UpdateProfileData();
        Am.UpdateProfileAchievementData(PlayerProfile.Data);
        // Set after the achievement data is read. The trophy tests depend on it: 40 buys the cup
        // for 10 and the medal for the remaining 30.
        PlayerProfile.Data.premium = premium;
        // Registers an icon for every achievement id under Prefabs/Achievements, with its texture
        // named after the id.
        foreach (string id in Am.achievements.Keys) Loop.Register("Prefabs/Achievements/" + id, Icon(id));
        // The scene builders are hooked before the UI manager exists, so the GUI scene it opens
        // for LevelMenu is already handled when it arrives.
        OnSceneLoaded("GUI", Gui);
        OnSceneLoaded("AchievementRoom", AchievementRoom);
        OnSceneLoaded("TrophyRoom", TrophyRoom);
        var go = new GameObject("TMUIManager");
        // The FSM script starts in LevelMenu. OnAchiBtn goes to AchievementMenu, OnTrophyBtn goes
        // to TrophyMenu, and OnComplete from any state returns to LevelMenu.
        go.AddComponent<PlayMakerFSM>().Load("start LevelMenu\nLevelMenu OnAchiBtn AchievementMenu\nLevelMenu OnTrophyBtn TrophyMenu\n* OnComplete LevelMenu");
        // Each pair is split on its space, so "TrophyMenu TrophyRoom" gives menuName TrophyMenu
        // and sceneName TrophyRoom.
        go.AddComponent<TMUIManager>().dictionary.AddRange(new[] { "LevelMenu GUI", "AchievementMenu AchievementRoom", "TrophyMenu TrophyRoom" }
            .Select(p => new TMUIManager.MenuSceneIndexer { menuName = p.Split(' ')[0], sceneName = p.Split(' ')[1] }));
        // The popup frame exists only once Gui has run, so this waits (limit 2) for the GUI scene
        // and fails with the log otherwise.
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<PopupFrame>() != null, 2), Log());
        return (TMPlayerData)PlayerProfile.Data;
    }

    /// <summary>
    /// Fires the FSM event and waits (limit 2) for a menu of type T. It then runs 1f more, so the
    /// room has been running for a while before the test touches it.
    /// </summary>
    private static T Open<T>(string fsmEvent) where T : BaseMenu
    {
        TMUIManager.Instance.ChangeFSMState(fsmEvent);
        Assert.True(Loop.RunUntil(() => Object.FindObjectOfType<T>() != null, 2), Log());
        Loop.Run(1f);
        return Object.FindObjectOfType<T>();
    }

    private static Sprite Icon(string id) { return Sprite.Create(new Texture2D(8, 8) { name = id }, new Rect(0, 0, 8, 8), Vector2.zero); }

    /// <summary>
    /// Reuses a component the new object already has, as with Transform, which every GameObject
    /// carries; other types are added. The parent is set without keeping the world position.
    /// </summary>
    private static T Ui<T>(string name, Component parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    private static Button Button(string name, Component parent, UnityEngine.Events.UnityAction onClick)
    {
        Button b = Ui<Button>(name, parent);
        b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>Private serialized fields, as the inspector sets them.</summary>
    private static void Set(object target, params object[] fieldsAndValues)
    {
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
            target.GetType().GetField((string)fieldsAndValues[i], System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, fieldsAndValues[i + 1]);
    }

    private static List<ImageSwapper.IndexedSprite> Icons(string[] ids) { return ids.Select(id => new ImageSwapper.IndexedSprite { id = id, sprite = Icon(id) }).ToList(); }

    /// <summary>
    /// Builds the GUI scene when it loads. The linker holds the main menu, the popup frame with its
    /// animator, title, description and icon, and the sparks whose particles the achievement room
    /// test watches.
    /// </summary>
    private static void Gui()
    {
        var linker = Ui<MenuSceneLinker>("GUI");
        linker.menus.Add(Ui<MainMenu>("LevelMenu", linker));
        var popup = Ui<PopupFrame>("PopupFrame", linker);
        popup.animator = popup.gameObject.AddComponent<Animator>();
        popup.title = Ui<Text>("Title", popup);
        popup.descriptoion = Ui<Text>("Description", popup);
        popup.icon = Ui<Image>("Icon", popup);
        Ui<AnimParticleEvent>("Sparks", linker).particles = new[] { Ui<ParticleSystem>("Particles", linker) };
    }

    /// <summary>
    /// The menu sits on a CanvasGroup object named after its type. The blocker object fills its
    /// private field and is handed back so the room's frame can share it.
    /// </summary>
    private static T Room<T>(string scene, out GameObject blocker) where T : BaseMenu
    {
        var linker = Ui<MenuSceneLinker>(scene);
        T menu = Ui<CanvasGroup>(typeof(T).Name, linker).gameObject.AddComponent<T>();
        linker.menus.Add(menu);
        Set(menu, "_mouseInputBlocker", blocker = Ui<Transform>("Blocker", menu).gameObject);
        return menu;
    }

    /// <summary>
    /// Three achievements; the test expects the first two shown and achi_secret hidden once the
    /// room opens.
    /// </summary>
    private static void AchievementRoom()
    {
        var menu = Room<AchievementMenu>("AchievementRoom", out GameObject blocker);
        menu._backButton = Button("Back", menu, menu.BackButtonHandler);
        var frame = menu.infoFrame = Ui<AchievementInfoFrame>("AchievementPopup", menu);
        frame.achiTitle = Ui<Text>("Title", frame);
        frame.achiDescription = Ui<Text>("Description", frame);
        frame.achiProgress = Ui<Text>("Progress", frame);
        frame.progressBar = Ui<Image>("Bar", frame);
        frame.achiIcon = Ui<Image>("Icon", frame);
        frame.backBtn = Button("Back", frame, frame.BackButtonHandler);
        frame.animator = frame.gameObject.AddComponent<Animator>();
        frame.achievementMenu = menu;
        Set(frame, "_mouseInputBlocker", blocker);
        string[] ids = { "achi_all_mice", "achi_all_stars", "achi_secret" };
        (frame.swapper = frame.gameObject.AddComponent<ImageSwapper>()).achiIcons = Icons(ids);
        menu._achievementObjects = ids.Select(id =>
        {
            var o = Ui<Button>(id, menu).gameObject.AddComponent<AchievementObject>();
            (o.achiID, o.button, o.unlockedIcon, o.infoFrame) = (id, o.GetComponent<Button>(), Ui<Image>("Unlocked", o), frame);
            // The test expects the unlocked icon to carry a material before a hover and none after
            // it.
            Set(o, "_highlightMaterial", new Material(Shader.Find("Highlight")));
            return o;
        }).ToArray();
    }

    /// <summary>
    /// Four trophies; the test expects trophy_none hidden. The buy frame shares its object with the
    /// ImageSwapper that holds the icons.
    /// </summary>
    private static void TrophyRoom()
    {
        var menu = Room<TrophyMenu>("TrophyRoom", out GameObject blocker);
        menu.backButton = Button("Back", menu, menu.BackButtonHandler);
        menu.diamondsAmount = Ui<Text>("Diamonds", menu);
        string[] ids = { "trophy_cup", "trophy_medal", "trophy_statue", "trophy_none" };
        var swapper = Ui<ImageSwapper>("BuyFrame", menu);
        swapper.achiIcons = Icons(ids);
        var frame = menu.buyFrame = swapper.gameObject.AddComponent<TrophyBuyFrame>();
        frame.trophyTitle = Ui<Text>("Title", frame);
        frame.trophyDescription = Ui<Text>("Description", frame);
        frame.trophyUnlockedDescription = Ui<Text>("Unlocked", frame);
        frame.trophyCost = Ui<Text>("Cost", frame);
        frame.trophyIcon = Ui<Image>("Icon", frame);
        frame.backBtn = Button("Back", frame, frame.BackButtonHandler);
        frame.buyButton = Button("Buy", frame, frame.BuyButtonHandler);
        frame.costInfoPanel = Ui<Transform>("CostInfo", frame).gameObject;
        (frame.animator = frame.gameObject.AddComponent<Animator>()).runtimeAnimatorController = new RuntimeAnimatorController();
        frame.trophyMenu = menu;
        Set(frame, "_scrollRect", Ui<ScrollRect>("Scroll", frame), "_descriptionGroup", Ui<CanvasGroup>("Text", frame),
            "_scrollGroup", Ui<CanvasGroup>("ScrollGroup", frame), "_mouseInputBlocker", blocker);
        menu.trophies = ids.Select(id =>
        {
            var t = Ui<Button>(id, menu).gameObject.AddComponent<TrophyObject>();
            // Trophies open the buy frame on click, while the tests open achievement frames by
            // hovering.
            t.GetComponent<Button>().onClick.AddListener(t.ShowBuyframe);
            (t.trophyID, t.unlockedIcon, t.buyFrame, t.trophyMenu) = (id, Ui<Image>("Unlocked", t), frame, menu);
            return t;
        }).ToArray();
    }

    [Fact]
    public void ProgressIsCappedAndUnlocksWithAPopupAndTheEventAndIsSaved()
    {
        Start();
        PopupFrame popup = Object.FindObjectOfType<PopupFrame>();
        // The updates are below the target, on an id the test expects to stay at 0, and on an
        // unknown id. None of them unlocks, and the unknown id must not log an error, which is
        // checked at the end.
        Am.UpdateAchievementProgress("achi_all_mice", 1);
        Am.UpdateAchievementProgress("achi_secret", 5);
        Am.UpdateAchievementProgress("achi_no_such_id", 1);
        Assert.Empty(_unlocked);
        // Traced: 1, then 5, then 1 leaves saved progress at 2, the target in "Catch 2 mice", with
        // a single unlock event.
        Am.UpdateAchievementProgress("achi_all_mice", 5);
        Am.UpdateAchievementProgress("achi_all_mice", 1);

        Assert.Equal(new[] { "achi_all_mice" }, _unlocked);
        Assert.Equal(("Mouse catcher", "Catch 2 mice", "achi_all_mice"), (popup.title.text, popup.descriptoion.text, popup.icon.sprite.name));
        Assert.True(popup.animator.GetCurrentAnimatorStateInfo(0).IsName("AchiPopupPop"));
        // The pop sound is expected only after one more frame.
        Loop.Step();
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "achievement_pop");
        var saved = Saved().Achievements;
        Assert.Equal((2, true), saved.Where(a => a.id == "achi_all_mice").Select(a => (a.progress, a.completed)).Single());
        Assert.Equal(0, saved.Single(a => a.id == "achi_secret").progress);
        AssertNoErrors();
    }

    [Fact]
    public void ValidateRecountsTheLevelsAndTheMenusCountUnseenAchievementsAndAffordableTrophies()
    {
        // 10 diamonds is enough for the cup (10) but not for the medal (30, as the trophy test
        // spends).
        TMPlayerData data = Start(premium: 10);
        // Only the level data changes here. The test expects the next call to recount it, unlock
        // achi_challenges_complete and save the progress checked below.
        data[1][1].stars = 3;
        data[1][1].diamond = data[1][2].mouse = true;
        data[1].ChallengeLevels.Add(new ChallengeLevel { number = 1, done = true });

        Assert.Equal(1, Am.GetUnseenAchievementsCount());
        Assert.Equal(new[] { "achi_challenges_complete" }, _unlocked);
        var saved = Saved().Achievements;
        Assert.Equal(new[] { 1, 2, 1, 1 }, new[] { "achi_all_stars", "achi_all_diamonds", "achi_all_mice", "achi_challenges_complete" }.Select(id => saved.Single(a => a.id == id).progress));
        // A hint for an id marks it seen, so the unseen count drops from 1 to 0.
        data.Hints.Add("achi_challenges_complete");
        Assert.Equal(0, Am.GetUnseenAchievementsCount());

        Assert.True(Am.GetTrohpyNotification());
        // With the cup owned, only dearer trophies remain for 10 diamonds, so there is no
        // notification.
        data.Trophies.Add("trophy_cup");
        Assert.False(Am.GetTrohpyNotification());
        AssertNoErrors();
    }

    [Fact]
    public void PopupsQueueAndFollowEachOtherWhileTheGameIsPaused()
    {
        Start();
        PopupFrame popup = Object.FindObjectOfType<PopupFrame>();
        // The game is paused here, yet the popups must still advance, so they cannot rely on
        // scaled time.
        Time.timeScale = 0;
        // Two unlocks come in one frame. The first shows at once and the second waits; 4f later it
        // has replaced the first, and 4f after that the queue is empty, so a new unlock shows at
        // once.
        Am.UpdateAchievementProgress("achi_challenges_complete");
        Am.UpdateAchievementProgress("achi_all_trophies");
        Assert.Equal("Challenger", popup.title.text);
        Loop.Run(4f);
        Assert.Equal("Collector", popup.title.text);
        Loop.Run(4f);
        Am.UpdateAchievementProgress("achi_all_mice", 2);
        Assert.Equal("Mouse catcher", popup.title.text);
        AssertNoErrors();
    }

    [Fact]
    public void TheAchievementRoomShowsProgressAndTheInfoFrameMarksSeenAndBackUnloadsIt()
    {
        Start();
        // Mice reaches its target of 2 and unlocks; stars stays at 1 of 3.
        Am.UpdateAchievementProgress("achi_all_mice", 2);
        Am.UpdateAchievementProgress("achi_all_stars", 1);
        AnimParticleEvent sparks = Object.FindObjectOfType<AnimParticleEvent>();
        // The room is expected to stop these menu particles when it opens and restart them when
        // Back is clicked.
        sparks.StartEmitting(0);
        AchievementMenu room = Open<AchievementMenu>("OnAchiBtn");
        Assert.False(sparks.particles[0].isPlaying);
        AchievementObject mice = room._achievementObjects[0], stars = room._achievementObjects[1];
        Assert.Equal(new[] { true, false }, new[] { mice, stars }.Select(o => o.unlockedIcon.enabled));
        Assert.False(room._achievementObjects[2].gameObject.activeSelf);
        Assert.NotNull(stars.unlockedIcon.material);

        // Hovering opens the info frame; the fill of 1/3 is compared to 3 decimals.
        Loop.Hover(stars.gameObject, true);
        AchievementInfoFrame frame = room.infoFrame;
        Assert.True(frame.gameObject.activeSelf && room.isFrameOpen && stars.unlockedIcon.material == null);
        Assert.Equal(("Star collector", "Get three stars in 3 levels", "1 / 3", "achi_all_stars"), (frame.achiTitle.text, frame.achiDescription.text, frame.achiProgress.text, frame.achiIcon.sprite.name));
        Assert.Equal(1f / 3, frame.progressBar.fillAmount, 3);
        Loop.Click(frame.backBtn.gameObject);
        Loop.Run(0.5f);
        Assert.False(frame.gameObject.activeSelf || room.isFrameOpen);
        // Both checks are recorded, but only the unlocked one (mice) goes into Hints, and that
        // brings the unseen count to 0.
        Loop.Hover(mice.gameObject, true);
        Assert.Equal(new[] { "achi_all_stars", "achi_all_mice" }, _checked);
        Assert.Equal(new[] { "achi_all_mice" }, PlayerProfile.Data.Hints);
        Assert.Equal(0, Am.GetUnseenAchievementsCount());
        Loop.Click(frame.backBtn.gameObject);
        Loop.Run(0.5f);

        Loop.Click(room._backButton.gameObject);
        Assert.True(sparks.particles[0].isPlaying);
        // Back unloads the room scene. The destroyed menu compares equal to null, and the FSM is
        // back in LevelMenu.
        Assert.True(Loop.RunUntil(() => room == null, 2), Log());
        Assert.Equal("LevelMenu", TMUIManager.Instance.fsm.ActiveStateName);
        AssertNoErrors();
    }

    [Fact]
    public void TheTrophyRoomSellsTrophiesOnlyForEnoughDiamondsAndSavesEachPurchase()
    {
        Start(premium: 40);
        TrophyMenu room = Open<TrophyMenu>("OnTrophyBtn");
        TrophyBuyFrame frame = room.buyFrame;
        // 40 diamonds are shown, and the statue cannot be bought with them.
        Assert.Equal("40", room.diamondsAmount.text);
        Assert.DoesNotContain(room.trophies, t => t.unlockedIcon.enabled);
        Assert.False(room.trophies[3].gameObject.activeSelf);
        Loop.Click(room.trophies[2].gameObject);
        Assert.True(frame.gameObject.activeSelf && !frame.buyButton.interactable && frame.trophyTitle.text == "Bronze statue");
        Loop.Click(frame.backBtn.gameObject);
        Loop.Run(0.5f);

        Loop.Click(room.trophies[0].gameObject);
        Assert.Equal(("Golden cup", "10", "trophy_cup"), (frame.trophyTitle.text, frame.trophyCost.text, frame.trophyIcon.sprite.name));
        // On the first purchase, 40 - 10 leaves 30 diamonds, the buy button is hidden and
        // achi_all_trophies unlocks.
        Loop.Click(frame.buyButton.gameObject);
        Assert.True(room.trophies[0].unlockedIcon.enabled && !frame.buyButton.gameObject.activeSelf);
        Assert.Equal(new[] { "achi_all_trophies" }, _unlocked);
        Assert.Equal("30", room.diamondsAmount.text);
        Loop.Click(frame.backBtn.gameObject);
        Loop.Run(0.5f);
        Loop.Click(room.trophies[1].gameObject);
        // The medal takes the remaining 30, so the saved premium is 0 and the saved trophies are
        // in purchase order.
        Loop.Click(frame.buyButton.gameObject);
        Assert.Equal(new[] { "trophy_cup", "trophy_medal" }, _bought);
        Assert.Equal((0, "trophy_cup,trophy_medal"), (Saved().premium, string.Join(",", Saved().Trophies)));
        Loop.Click(frame.backBtn.gameObject);
        Loop.Run(0.5f);

        Loop.Click(room.backButton.gameObject);
        Assert.True(Loop.RunUntil(() => room == null, 2), Log());
        AssertNoErrors();
    }
}
