// J38, J39: the shop of level 1_1: the menu edition of its slots and the upgrades of its stations (tests/StationScene.cs).
using System.Linq;
using Engine.TM.UI;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static StationScene;

public class ShopTests : WorldTest, System.IDisposable
{
    public new void Dispose()
    {
        TMInitManager.ActivatePlayMode();
        TMInitManager.isShopInMenuMode = true;
        if (PlayerProfile.Data != null) PlayerProfile.Instance.DeleteProfile(PlayerProfile.Data.ProfileName);
        base.Dispose();
    }

    private static T Ui<T>(string path, Transform root) where T : Component
    {
        Transform t = root;
        foreach (string name in path.Split('/')) t = t.Find(name) ?? Go(name, t).AddComponent<RectTransform>().transform;
        return t.GetComponent<T>() ?? t.gameObject.AddComponent<T>();
    }

    // Sprites/Normal and Sprites/Upgraded under a station or its upgradable
    private static void States(Transform t) { foreach (string s in new[] { "Normal", "Upgraded" }) Go("main", Go(s, Go("Sprites", t).transform.parent.Find("Sprites")).transform).AddComponent<SpriteRenderer>(); }

    private static UpgradeMenu Menu()
    {
        var menu = Ui<UpgradeMenu>("UpgradeMenu", GameObject.Find("Canvas").transform);
        Transform t = menu.transform;
        menu.hud = Object.FindObjectOfType<HUD>();
        menu.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "WindowPopOut", length = 0.3f } } };
        Ui<Outline>("UpgradeBtn/Text", t);
        Ui<Button>("UpgradeBtn", t).onClick.AddListener(menu.UpgradeBtnHandler);
        Ui<Button>("UpgradeExit", t).onClick.AddListener(menu.ExitBtnHandler);
        foreach (string text in new[] { "DescLayout/UpgradeName", "DescLayout/UpgradeDesc", "Mask/CostPanel/UpgradeCost" }) Ui<Text>(text, t);
        Ui<Image>("Mask/UpgradeImage", t);
        typeof(UpgradeMenu).GetField("_mouseInputBlocker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(menu, Go("Blocker", t));
        return menu;
    }

    [Fact]
    public void InTheShopTheStovesUpgradeIsRefusedUntilAffordableThenBoughtSavedAndAppliedWithItsBonus()
    {
        Boot();
        Usable stove = null;
        Upgradable upgradable = null;
        Gameplay("Ann", () =>
        {
            SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Hud") Menu(); };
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
        Assert.Equal(1, modes);
        Assert.True(upgradable.labelOff.activeSelf && !upgradable.labelOn.activeSelf);
        Loop.Click(upgradable.gameObject);
        UpgradeMenu menu = TMLevel.Instance.upgradeMenu;
        Loop.Click(menu.transform.Find("UpgradeBtn").gameObject);
        Loop.Click(menu.transform.Find("UpgradeExit").gameObject);
        Loop.Run(0.5f);
        Assert.False(upgradable.isUpgraded || menu.gameObject.activeSelf);
        Assert.Equal(30, PlayerProfile.Data.money);

        PlayerProfile.Data.money = 50;
        HUD.Instance.ChangeShopState(false);
        HUD.Instance.ChangeShopState(true);
        Assert.True(upgradable.labelOn.activeSelf && !upgradable.labelOff.activeSelf);
        Loop.Click(upgradable.gameObject);
        Assert.True(menu.isVisible && menu.gameObject.activeSelf);
        Assert.Equal(new[] { "Big stove", "Cooks twice as fast", "40" }, menu.GetComponentsInChildren<Text>().Select(t => t.text));
        Loop.Click(menu.transform.Find("UpgradeBtn").gameObject);
        Assert.Equal(10, PlayerProfile.Data.money);
        Assert.True(upgradable.isUpgraded && upgradable.transform.Find("Sprites/Upgraded").gameObject.activeSelf && !upgradable.transform.Find("Sprites/Normal").gameObject.activeSelf);
        Assert.Contains("StoveUpgradable", PlayerPrefs.GetString("PlayerProfile_Ann"));
        Loop.Run(0.5f);
        Assert.False(menu.gameObject.activeSelf);

        TMLevel.Instance.ApplyUpgrades();
        Assert.True(stove.transform.Find("Sprites/Upgraded").gameObject.activeSelf && !stove.transform.Find("Sprites/Normal").gameObject.activeSelf);
        Assert.Equal(0.5f, stove.GetUpgradeBonusValue());
        AssertNoErrors();
    }
}
