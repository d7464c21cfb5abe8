/*
 * Boots the game the way a device does and checks the result: the Preloader scene leads to Init,
 * whose manager must have set the profile data factory and loaded the scene sheet, texts and
 * achievements, and the menu theme plays only after a short wait.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class BootTests : WorldTest
{
    [Fact]
    public void PreloaderLoadsInitWhoseManagerBootsTheGameAndStartsTheMenuMusic()
    {
        // The Init handler is registered before Preloader loads, so Init is built as soon as the
        // preloader loads it.
        OnSceneLoaded("Init", InitScene);
        LoadScene("Preloader", () =>
        {
            var preloader = new GameObject("Preloader").AddComponent<AndroidScenePreloader>();
            preloader.dog = new GameObject("Dog").AddComponent<Animator>();
        }, UnityEngine.SceneManagement.LoadSceneMode.Single);
        Loop.Step();

        TMInitManager init = Object.FindObjectOfType<TMInitManager>();
        Assert.NotNull(init);
        Assert.IsType<TMPlayerData.TMPlayerDataFactory>(PlayerProfile.PlayerProfileDataFactory);
        Assert.Equal("01_louisiana_studio", init.sceneSheet["1_1"]["#scene"]);
        Assert.Equal("Serve a customer", LangManager.Instance["sideObjective_description_1_1"]);
        Assert.Contains("achi_watch_credits", AchievementManager.Instance.achievements.Keys);

        // Right after boot nothing plays; within 1.2 s the menu theme must be playing.
        Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying);
        Loop.Run(1.2f);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "menu_theme");
        AssertNoErrors();
    }
}
