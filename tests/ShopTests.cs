// The shop of level 1_1: the menu edition of its slots and the upgrades of its stations (tests/StationScene.cs).
using System.Linq;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static StationScene;

/// <summary>
/// Each test boots, runs the level through Gameplay with a setup callback, and builds the shop UI
/// by hand with the Ui, Go and Animator helpers from StationScene.
/// </summary>
public class ShopTests : WorldTest
{
    // Sprites/Normal and Sprites/Upgraded under a station or its upgradable
    private static void States(Transform t) { foreach (string s in new[] { "Normal", "Upgraded" }) Ui<SpriteRenderer>("Sprites/" + s + "/main", t); }

    /// <summary>
    /// Builds the upgrade menu under the Canvas. Its buttons are wired to the menu's handlers, its
    /// three texts read in order as name, description and cost, and its private _mouseInputBlocker
    /// is set by reflection.
    /// </summary>
    private static UpgradeMenu Menu()
    {
        var menu = Ui<UpgradeMenu>("UpgradeMenu", GameObject.Find("Canvas").transform);
        Transform t = menu.transform;
        menu.hud = Object.FindObjectOfType<HUD>();
        Animator(menu.gameObject, "WindowPopOut");
        Ui<Outline>("UpgradeBtn/Text", t);
        Ui<Button>("UpgradeBtn", t).onClick.AddListener(menu.UpgradeBtnHandler);
        Ui<Button>("UpgradeExit", t).onClick.AddListener(menu.ExitBtnHandler);
        foreach (string text in new[] { "DescLayout/UpgradeName", "DescLayout/UpgradeDesc", "Mask/CostPanel/UpgradeCost" }) Ui<Text>(text, t);
        Ui<Image>("Mask/UpgradeImage", t);
        typeof(UpgradeMenu).GetField("_mouseInputBlocker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(menu, Go("Blocker", t));
        return menu;
    }

    [Fact]
    public void UpgradeRefusedUntilAffordableThenBoughtSavedAndAppliedWithItsBonus()
    {
        Boot();
        Usable stove = null;
        Upgradable upgradable = null;
        Gameplay("Ann", () =>
        {
            // The menu is built each time the Hud scene loads, so it ends up under that scene's
            // Canvas.
            SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Hud") Menu(); };
            // 30 money is less than the 40 the upgrade costs, so the first attempt is refused.
            PlayerProfile.Data.money = 30;
            stove = Station("Stove", 4, -3, null, "start signOff");
            States(stove.transform);
            stove.gameObject.AddComponent<UpgradableLinker>();
            stove.gameObject.AddComponent<UpgradeBonusSpeed>();
            upgradable = Go("StoveUpgradable", null, 4, -3).AddComponent<Upgradable>();
            upgradable.upgradableId = "stove";
            upgradable.labelOn = Go("LabelOn", upgradable.transform);
            upgradable.labelOff = Go("LabelOff", upgradable.transform);
            States(upgradable.transform);
        }, true);
        int modes = 0;
        TMLevelGenericEvHandler onMode = () => modes++;
        TMLevel.OnUpgradeMode += onMode;
        HUD.Instance.ChangeShopState(true);
        TMLevel.OnUpgradeMode -= onMode;
        // Entering shop mode raises OnUpgradeMode once, and the handler is removed right away so
        // it counts only this call.
        Assert.Equal(1, modes);
        // When the upgrade cannot be afforded, the upgradable shows its off label.
        Assert.True(upgradable.labelOff.activeSelf && !upgradable.labelOn.activeSelf);
        Loop.Click(upgradable.gameObject);
        UpgradeMenu menu = TMLevel.Instance.upgradeMenu;
        Assert.False(menu.transform.Find("UpgradeBtn").GetComponent<Button>().interactable);
        Loop.Click(menu.transform.Find("UpgradeBtn").gameObject);
        Loop.Click(menu.transform.Find("UpgradeExit").gameObject);
        Loop.Run(0.5f);
        // The disabled button changes nothing: after exit and half a second the menu is hidden,
        // nothing is upgraded and the money is still 30.
        Assert.False(upgradable.isUpgraded || menu.gameObject.activeSelf);
        Assert.Equal(30, PlayerProfile.Data.money);

        PlayerProfile.Data.money = 50;
        HUD.Instance.ChangeShopState(false);
        // With 50 money, leaving and re-entering the shop switches the labels to on.
        HUD.Instance.ChangeShopState(true);
        Assert.True(upgradable.labelOn.activeSelf && !upgradable.labelOff.activeSelf);
        Loop.Click(upgradable.gameObject);
        Assert.True(menu.isVisible && menu.gameObject.activeSelf);
        Assert.Equal(new[] { "Big stove", "Cooks twice as fast", "40" }, menu.GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.Equal("Upgrades/stove_up", menu.transform.Find("Mask/UpgradeImage").GetComponent<Image>().sprite?.name);
        Loop.Click(menu.transform.Find("UpgradeBtn").gameObject);
        // 50 minus the 40 cost leaves 10.
        Assert.Equal(10, PlayerProfile.Data.money);
        Assert.True(upgradable.isUpgraded && upgradable.transform.Find("Sprites/Upgraded").gameObject.activeSelf && !upgradable.transform.Find("Sprites/Normal").gameObject.activeSelf);
        // The purchase is saved into the profile's PlayerPrefs entry under the upgradable's object
        // name.
        Assert.Contains("StoveUpgradable", PlayerPrefs.GetString("PlayerProfile_Ann"));
        Loop.Run(0.5f);
        Assert.False(menu.gameObject.activeSelf);

        TMLevel.Instance.ApplyUpgrades();
        // ApplyUpgrades carries the upgraded sprites over to the stove with its UpgradableLinker,
        // and the stove's speed bonus reads 0.5.
        Assert.True(stove.transform.Find("Sprites/Upgraded").gameObject.activeSelf && !stove.transform.Find("Sprites/Normal").gameObject.activeSelf);
        Assert.Equal(0.5f, stove.GetUpgradeBonusValue());
        AssertNoErrors();
    }

    // the choice menu: header, bonus legend, info bubble, and six choices with icon, marks, bonus grid, progress bar and name
    private static void ChoiceMenu()
    {
        Loop.Prefab("Prefabs/Particles/UnlockSparkles", p => p.AddComponent<ParticleSystem>());
        Loop.Prefab("Prefabs/Other/ChoiceMenuLeft", m =>
        {
            var menu = m.AddComponent<RectTransform>().gameObject.AddComponent<MenuChoiceMenu>();
            Transform t = m.transform;
            menu.animator = Animator(m, "MenuShow", "InfoHide", "MenuHide");
            menu.headerText = Ui<Text>("Header", t);
            menu.legendHeader = Ui<Text>("Legend", t);
            menu.bubble = Animator(Go("Bubble", t), "BubbleShow").gameObject;
            menu.bubbleTitle = Ui<Text>("Bubble/Title", t);
            menu.bubbleDesc = Ui<Text>("Bubble/Desc", t);
            // Four bonus rows, each stored as the parent object of its Text.
            menu.bonusList = Enumerable.Range(0, 4).Select(i => Ui<Text>("Bonus" + i + "/Text", t).transform.parent.gameObject).ToList();
            // Six choices, each adding one entry to every per-choice list, so index i refers to
            // the same choice in all of them.
            for (int i = 1; i <= 6; i++)
            {
                Transform c = Ui<Button>("Choice" + i, t).transform;
                menu.choiceButtons.Add(c.gameObject);
                menu.choiceImages.Add(Ui<Image>("Icon", c));
                menu.selectedImages.Add(Ui<Image>("Selected", c));
                menu.lockedImages.Add(Ui<Image>("Locked", c));
                menu.unlockedImages.Add(Ui<Image>("Unlocked", c));
                menu.grids.Add(Ui<RectTransform>("Grid", c).gameObject);
                foreach (string bonus in new[] { "Burn", "Spill", "Tip", "Quick" }) Ui<Image>("Grid/" + bonus, c);
                menu.bars.Add(Ui<Image>("Bar/Progress", c).transform.parent.gameObject);
                menu.nameLabels.Add(Ui<Text>("Name", c));
            }
        });
    }

    [Fact]
    public void SlotChoiceListsDrinksLockedUntilServedAndTheChosenTeaSetsOrdersAndTip()
    {
        Boot();
        ChoiceMenu();
        Gameplay("Bo", () =>
        {
            GameObject.Find("CoffeeSlot").AddComponent<BoxCollider2D>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Hud") Object.FindObjectOfType<HUD>().camera = GameObject.Find("HudCamera").GetComponent<Camera>(); };
        }, true);
        SlotItem slot = GameObject.Find("CoffeeSlot").GetComponent<SlotItem>();
        Assert.Equal("coffee", slot.itemId);
        Loop.Click(slot.gameObject);
        MenuChoiceMenu menu = TMLevel.Instance.menuMenuManager.menuChoiceMenu;
        Assert.Equal("Drinks", menu.headerText.text);
        Assert.Equal(new[] { "Coffee", "Tea" }, menu.nameLabels.Take(2).Select(t => t.text));
        // Coffee is marked as selected and tea is not, tea's unlocked mark is active, and the
        // third choice is hidden because only two drinks are listed.
        Assert.Equal(new[] { true, false, true, false }, new[] { menu.selectedImages[0].enabled, menu.selectedImages[1].enabled, menu.unlockedImages[1].gameObject.activeSelf, menu.choiceButtons[2].activeSelf });
        Assert.Equal("Blinking", slot.spriteRenderer.material.name);
        menu.ChoiceHandler(menu.choiceButtons[1]);
        // Picking the locked tea shows its serve goal in the info bubble and leaves the slot on
        // coffee.
        Assert.Equal("Serve 3 drinks", menu.bubbleTitle.text);
        Assert.Equal("coffee", slot.itemId);

        ((TMPlayerData)PlayerProfile.Data)[1].SetServeCount("drink", 3);
        Loop.Click(slot.gameObject);
        menu = TMLevel.Instance.menuMenuManager.menuChoiceMenu;
        // After 3 drinks have been served, tea shows neither its locked mark nor its unlocked
        // mark.
        Assert.False(menu.unlockedImages[1].gameObject.activeSelf || menu.lockedImages[1].gameObject.activeSelf);
        menu.ChoiceHandler(menu.choiceButtons[1]);
        Loop.Run(1f);
        Assert.Equal("tea Default", slot.spriteRenderer.sprite.name + " " + slot.spriteRenderer.material.name);
        // Picking tea now swaps the slot's sprite, ends the Blinking material and closes the menu,
        // which Unity reports as null once it is destroyed.
        Assert.True(menu == null);

        TMLevel.Instance.SetNextTimeline();
        Loop.Run(1f);
        // From the next timeline on, tea is the only drink offered, it is saved in the profile,
        // and it gives a tip.
        Assert.Equal(new[] { "tea" }, TMLevel.Instance.GetPossibilities()["drink"]);
        Assert.Contains("<content>tea</content>", PlayerPrefs.GetString("PlayerProfile_Bo"));
        Assert.True(TMLevel.Instance.GetTip("tea"));
        AssertNoErrors();
    }
}
