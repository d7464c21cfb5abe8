/*
 * Each test puts one outside-service manager to work and then checks what the game recorded: log
 * lines, opened URLs, Facebook permission requests, reported achievements or analytics events. The
 * tests that need extra scene objects boot through BootWithProfile, whose callback adds the
 * managers, HUD pop-up or buttons while the Init scene loads, before the profile and level are
 * set. The rate and link tests use a plain Boot and add their menus afterwards, and the Facebook
 * test calls no boot of its own. Every test ends by checking that no error was logged.
 */
using System.Linq;
using Assets.Scripts.sdk.GameCircle;
using Assets.Scripts.sdk.GooglePlayGames;
using Engine.Facebook;
using Facebook.Unity;
using PaperPlaneTools;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The outside services on their stand-ins (Facebook, platform achievements, analytics, rate box, links and video).</summary>
public class ServiceTests : ServiceWorld
{
    [Fact]
    public void FacebookInitsAndReportsTheRefusedLogInAndShare()
    {
        FacebookManager fb = Singleton<FacebookManager>.Instance;
        Assert.True(FB.IsInitialized && !fb.IsLoggedIn);
        Assert.Contains("Log: Facebook: Initialized", Loop.Log);

        // Login returns true even though the user cancels, and Logout then returns false because
        // no one is logged in.
        Assert.True(fb.Login());
        Assert.Equal(new[] { "public_profile", "email" }, FB.LogInRequests.Single());
        Assert.Contains("Log: Facebook: Login, user cancelled", Loop.Log);
        Assert.False(fb.Logout());

        // Share asks again, this time for publish_actions only, and after the refusal no link is
        // shared.
        fb.Share();
        Assert.Equal(new[] { "publish_actions" }, FB.LogInRequests.Last());
        Assert.Empty(FB.SharedLinks);
        AssertNoErrors();
    }

    [Fact]
    public void PlatformSignInIsRefusedAndAnUnlockIsReportedUnderItsGoogleId()
    {
        BootWithProfile(() =>
        {
            Popup();
            var gpg = new GameObject("GooglePlayGames").AddComponent<TMGooglePlayGamesManager>();
            // Only achi_watch_credits is mapped to a Google id, and Social.Reported records that
            // id rather than the game's achievement name.
            gpg.AchievementsList = new[] { new TMGooglePlayGamesManager.AchiList { AchiID = "achi_watch_credits", GoogleID = "CgkI_credits" } };
            new GameObject("GameCircle").AddComponent<TMGameCircleManager>();
        });
        // One Step lets the GameCircle manager start up and log why it is not ready.
        Loop.Step();
        Assert.Contains("Log: Service is not ready " + AGSClient.NotReadyReason, Loop.Log);
        Assert.Contains("Log: SDK:GC Not logged in", Loop.Log);

        Singleton<TMGooglePlayGamesManager>.Instance.ConnectToGPGames();
        Assert.Contains("Log: SDK:GooglePlayGames Not logged in", Loop.Log);

        AchievementManager.Instance.UpdateAchievementProgress("achi_watch_credits");
        // Unlocking reports 100 percent under the mapped id, and since GameCircle never signed in,
        // its client receives no request.
        Assert.Equal(new[] { new System.Collections.Generic.KeyValuePair<string, double>("CgkI_credits", 100) }, Social.Reported);
        Assert.Contains("Log: SDK:GooglePlayGames achievement succes status: False", Loop.Log);
        Assert.Empty(AGSAchievementsClient.Requested);
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void AnalyticsGetTheAppStartTheLevelTheStoryTheUnlockAndTheButtonEvents()
    {
        BootWithProfile(() =>
        {
            Popup();
            new GameObject("AppsFlyer").AddComponent<MeggieAppsflyer>();
            var button = new GameObject("ShopButton").AddComponent<Button>();
            // The button's event name lives in a non-public instance field, so reflection sets it
            // to shop_opened.
            typeof(AppsFlyerButton).GetField("_eventName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(button.gameObject.AddComponent<AppsFlyerButton>(), "shop_opened");
        });
        LevelScene.Add();
        LevelScene.UIManager();
        // Adding the level scene and its UI manager should lead to level_started, and the log is
        // passed as the message if it never comes.
        Assert.True(Loop.RunUntil(() => AppsFlyer.Events.Any(e => e.name == "level_started")), Log());
        AchievementManager.Instance.UpdateAchievementProgress("achi_watch_credits");
        Loop.Click(GameObject.Find("ShopButton"));

        Assert.Equal(new[] { "app_opened", "story_completed", "level_started", "achievement_unlocked", "shop_opened" }, AppsFlyer.Events.Select(e => e.name));
        // The story event is the second one recorded, and its level and position values are joined
        // to compare them in one assertion.
        Assert.Equal("1|before", string.Join("|", AppsFlyer.Events[1].values["level"], AppsFlyer.Events[1].values["position"]));
        Assert.Equal("Easy 1 regular 1", string.Join(" ", AppsFlyer.Events[2].values.Values));
        Assert.Equal("achi_watch_credits", AppsFlyer.Events[3].values["achievement_name"]);
        Assert.True(Loop.Errors.Count() == 0, Log());
    }

    [Fact]
    public void RatePromptAsksNoOffersMailYesOpensTheRateBoxThenItIsNotAskedAgain()
    {
        Boot();
        LoadScene("LevelMenu", () =>
        {
            var rate = new GameObject("RateDialogs").AddComponent<TMRateDialogs>();
            rate.rateScreen = rate.gameObject.AddComponent<TMRateUs>();
            rate.rateScreen.rateUrl = "market://details?id=com.studio.maggie";
            new GameObject("LevelMenu").AddComponent<MeggieLevelMenu>().rateDialogs = rate;
        });
        MeggieLevelMenu menu = Object.FindObjectOfType<MeggieLevelMenu>();
        // A No to the first question leads to a mail offer, and Send mail opens the support
        // address, which is the first of the two URLs checked below.
        menu.ShowRateScreen();
        Alert like = Alert.LastShown;
        Assert.Equal("Do you like the game?|Yes|No", like.Message + "|" + like.PositiveText + "|" + like.NegativeText);
        like.PressNegative();
        Assert.Equal("Tell us what to improve|Send mail|Close", Alert.LastShown.Message + "|" + Alert.LastShown.PositiveText + "|" + Alert.LastShown.NegativeText);
        Alert.LastShown.PressPositive();

        // On the second prompt, Yes leads to the Rate alert, and pressing Rate opens the store
        // link set on rateScreen.
        menu.ShowRateScreen();
        Alert.LastShown.PressPositive();
        Assert.Equal("Rate", Alert.LastShown.PositiveText);
        Alert rate = Alert.LastShown;
        rate.PressPositive();
        Assert.Equal(new[] { "mailto:mobilesupport@studio.example", "market://details?id=com.studio.maggie" }, Loop.OpenedUrls);
        // Once the game has been rated, ShowRateScreen shows no new alert, so LastShown is still
        // the Rate alert.
        menu.ShowRateScreen();
        Assert.Same(rate, Alert.LastShown);
        AssertNoErrors();
    }

    [Fact]
    public void SupportAndDownloadLinksAreBuiltWithTheirParametersAndOpened()
    {
        Boot();
        PauseMenu pause = new GameObject("PauseMenu").AddComponent<PauseMenu>();
        pause.LinkParameters = new GHLinkData { action = GHLinkData.Action.support, game = GHLinkData.Games.d14, partner = GHLinkData.Partners.none };
        pause.OnCustomerSupport();
        Loop.Step();
        // The support link carries ac, game, lang, pf, udid and version, with pf and udid left
        // empty, and the d14 game maps to mm1.
        Assert.Equal(new[] { "http://redirect.example/redirect?ac=support&game=mm1&lang=en-US&pf=&udid=&version=1.0" }, Loop.OpenedUrls);
        // Reaching the link's host fails, and this is logged as a plain log line rather than an
        // error.
        Assert.Contains("Log: Cannot connect to destination host", Loop.Log);

        var download = new GHLinkData { action = GHLinkData.Action.up, game = GHLinkData.Games.hm3, partner = GHLinkData.Partners.pellano };
        // The download link also puts the chosen game under subject and adds the partner, while
        // game stays mm1.
        Assert.Equal("http://redirect.example/redirect?ac=up&game=mm1&subject=hm3&lang=en-US&partner=pellano&pf=&udid=&version=1.0", new GHLinkGenerator(download).ToString());

        Singleton<VideoManager>.Instance.Play("intro.ogv");
        // Asking to play intro.ogv plays an mp4 of the same base name from FullScreenVideo under
        // the streaming assets path.
        Assert.Equal("file://" + Application.streamingAssetsPath + "/FullScreenVideo/intro.mp4", Handheld.Played.Last());
        AssertNoErrors();
    }
}
