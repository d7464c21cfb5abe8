// Sound and music (SoundManager from its sheets, CustomerAmbientManager in level 1_1) and the audio manager with
// fades (AudioManager from StreamingAssets/Sheets/audioManager, clips from Resources, RepeatedSFX).
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class SoundTests : WorldTest
{
    /// <summary>
    /// Matches the exact clip name, so several sources playing the same clip all come back; an
    /// empty array means nothing is playing it.
    /// </summary>
    private static AudioSource[] Playing(string clip)
    {
        return Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip.name == clip).ToArray();
    }

    /// <summary>
    /// The volume floor leaves out sources still playing but faded to silence, so Single() on the
    /// result checks that exactly one track can be heard.
    /// </summary>
    private static string[] Audible(string prefix)
    {
        return Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.volume > 0.001f && s.clip.name.StartsWith(prefix)).Select(s => s.clip.name).ToArray();
    }

    [Fact]
    public void SoundsMusicAmbientAndCascadePlayFromTheSheetsWithTheirVolumesAndMutes()
    {
        Boot();
        LoadScene("GUI", () => new GameObject("Button").AddComponent<UnityEngine.UI.Button>().gameObject.AddComponent<SimpleSound>().soundId = "AchievementPopUp");
        Loop.Run(1.2f);
        SoundManager sm = SoundManager.Instance;
        sm.SetSoundVolume(1f);
        Loop.Click(GameObject.Find("Button"));
        Loop.Step();
        sm.SetMasterVolume(0.5f);
        sm.TryPlaySound("AchievementPopUp");
        // Both the button's click and the direct call play the clip, once before and once after
        // the master volume is halved; sorting makes the check ignore which source was created
        // first.
        Assert.Equal(new[] { 0.4f, 0.8f }, Playing("achievement_pop").Select(s => s.volume).OrderBy(v => v));

        sm.PlayMusic("Level");
        Loop.Run(2f);
        string first = Audible("level_").Single();
        // Expected 0.5 * 0.5^4 = 0.03125, compared to four decimal places.
        Assert.Equal(0.5f * Mathf.Pow(0.5f, 4), Playing(first).Single().volume, 4);
        Loop.Run(3.5f);
        // After 3.5 more seconds a different level_ track is the only audible one, so the group's
        // music has moved to its next track.
        Assert.NotEqual(first, Audible("level_").Single());
        sm.SetMusicMute(true);
        Loop.Step();
        // Audible filters by volume, so this passes whether muting stops the sources or silences
        // them.
        Assert.Empty(Audible("level_"));

        sm.PlayAmbient("Customers_high");
        Loop.Run(2f);
        Assert.Equal(0.5f, Playing("crowd_high").Single().volume, 3);
        sm.PlayCascade(1);
        sm.PlayCascade(9);
        // Two cascade steps (1 and 9) give pitch and volume pairs (1.2, 0.4) and (1.4, 0.3);
        // sorting by pitch pins each pair regardless of source order.
        Assert.Equal(new[] { (1.2f, 0.4f), (1.4f, 0.3f) }, Playing("cascade").Select(s => (s.pitch, s.volume)).OrderBy(p => p.Item1));
        AssertNoErrors();
    }

    [Fact]
    public void LoopingSoundsRampTheirPitchUntilStoppedAndVariantsPickAFile()
    {
        Boot();
        SoundManager sm = SoundManager.Instance;
        // The returned handle is what StopLoopingSound takes below.
        sm.TryPlayLoopingSound("Fryer", out int fryer);
        Loop.Run(1f);
        AudioSource source = Playing("fryer_loop").Single();
        Assert.True(source.loop && sm.IsLoopingSoundPlaying("Fryer"));
        Assert.InRange(source.pitch, 0.95f, 1.05f);
        Loop.Run(1.5f);
        // The pitch starts near 1 and rises while the loop plays, reaching 1.45–1.5 after another
        // 1.5 s.
        Assert.InRange(source.pitch, 1.45f, 1.5f);
        sm.StopLoopingSound(fryer);
        Assert.False(sm.IsLoopingSoundPlaying("Fryer") || source.isPlaying);

        var coins = new List<(string, float)>();
        // Six plays 0.3 s apart, each read from the single source named Coin; across them every
        // pitch stays within 0.9–1.1 and all three variant files are heard.
        for (int i = 0; i < 6; i++)
        {
            Assert.True(sm.TryPlaySound("Coin"));
            Loop.Step();
            coins.Add(Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.name == "Coin").Select(s => (s.clip.name, s.pitch)).Single());
            Loop.Run(0.3f);
        }
        Assert.All(coins, c => Assert.InRange(c.Item2, 0.9f, 1.1f));
        Assert.Equal(new[] { "coin000", "coin001", "coin002" }, coins.Select(c => c.Item1).Distinct().OrderBy(n => n));

        // An empty id and an unknown id are both refused with false rather than played.
        Assert.False(sm.TryPlaySound(""));
        Assert.False(sm.TryPlaySound("NoSuchSound"));
        AssertNoErrors();
    }

    [Fact]
    public void MusicRotatesOnlyAmongTheTracksOfTheGroupPlaying()
    {
        Boot();
        Loop.Run(1.2f);
        SoundManager.Instance.PlayMusic("Level");
        Loop.Run(2f);
        SoundManager.Instance.PlayMusic("Shop");
        Loop.Run(2f);
        var heard = new HashSet<string>();
        // Forty samples 0.5 s apart cover 20 s after the switch; only the two shop tracks may be
        // heard, none from the level group.
        for (int i = 0; i < 40; i++)
        {
            Loop.Run(0.5f);
            heard.UnionWith(Audible("level_").Concat(Audible("shop_")));
        }
        Assert.Equal(new[] { "shop_a", "shop_b" }, heard.OrderBy(h => h));
        AssertNoErrors();
    }

    [Fact]
    public void TheCustomerAmbientFollowsTheCrowdDuringGameplay()
    {
        // Registered before Boot so the manager is already in the level scene when it loads, with
        // a crowd threshold of 2.
        OnSceneLoaded(LevelScene.Name, () => new GameObject("CustomerAmbientManager").AddComponent<CustomerAmbientManager>().threshold = 2);
        Boot();
        LevelScene.Add();
        PlayerProfile.Instance.CreateProfile("Ann");
        PlayerProfile.Instance.SelectProfile("Ann");
        PlayerProfile.Data.introWatched = true;
        TMInitManager.currentLevel = "1_1";
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
        LevelScene.UIManager();

        // The ambient first settles on crowd_low alone, then changes to crowd_medium once two
        // characters are present.
        Assert.True(Loop.RunUntil(() => Audible("crowd_").SequenceEqual(new[] { "crowd_low" })), Log());
        Assert.True(Loop.RunUntil(() => Audible("crowd_").SequenceEqual(new[] { "crowd_medium" })), Log());
        Assert.Equal(2, Object.FindObjectsOfType<Character>().Length);
        AssertNoErrors();
    }

    private static AudioManager Audio()
    {
        // Each clip is named by the part after the folder, e.g. "fx/door" becomes "door", matching
        // the ids used below.
        foreach (var (path, length) in new[] { ("fx/door", 0.5f), ("fx/steps01", 0.5f), ("fx/steps02", 0.5f), ("ambient/rain", 5f), ("music/theme", 10f), ("music/jingle", 5f) })
            Loop.Register("game/assets/common/audio/" + path, new AudioClip { name = path.Split('/')[1], length = length });
        return AudioManager.Instance;
    }

    [Fact]
    public void EffectsAmbientAndMusicPlayFromTheAudioSheetWithFadesAndVolumes()
    {
        AudioManager am = Audio();
        Assert.True(am.PlayFX("door"));
        // The door effect plays at volume 0.5 and pan -0.5.
        Assert.Equal((0.5f, -0.5f), Playing("door").Select(s => (s.volume, s.panStereo)).Single());
        am.SetMusic("theme");
        am.SetAmbient("rain");
        Loop.Run(1f);
        // One second into the fade the theme is at half its target: 0.5 * 0.7 * 0.6 = 0.21; by 2.5
        // s it reaches 0.42.
        Assert.Equal(0.5f * 0.7f * 0.6f, Playing("theme").Single().volume, 2);
        Loop.Run(1.5f);
        Assert.Equal(0.7f * 0.6f, Playing("theme").Single().volume, 3);
        Assert.Equal(0.6f, Playing("rain").Single().volume, 3);
        am.VolumeMusic = 0.3f;
        // Changing VolumeMusic rescales the playing track at once: 0.7 * 0.3 = 0.21.
        Assert.Equal(0.7f * 0.3f, Playing("theme").Single().volume, 3);

        am.SetMusic("jingle");
        am.ClearAmbient(1f);
        Loop.Run(2.5f);
        Assert.Empty(Playing("theme").Concat(Playing("rain")));
        Assert.Equal(0.3f, Playing("jingle").Single().volume, 3);
        AssertNoErrors();
    }

    [Fact]
    public void NumberedEffectsKeepTheirSheetVolumeAndRepeatWithoutOverlapping()
    {
        AudioManager am = Audio();
        var steps = new RepeatedSFX { SFX = "steps", Interval = new Vector2(0.1f, 0.2f) };
        Transform walker = new GameObject("Walker").transform;
        int most = 0, plays = 0;
        // Over 90 frames, plays counts frames where Update started a new steps source, and most
        // tracks how many play together.
        for (int i = 0; i < 90; i++)
        {
            AudioSource[] now = Playing("steps");
            steps.Update(walker);
            if (Playing("steps").Length > now.Length) plays++;
            most = System.Math.Max(most, Playing("steps").Length);
            Loop.Step();
        }
        Assert.True(plays >= 4 && most == 1, plays + " " + most);
        Assert.True(am.IsPlayingFX("steps"));
        am.VolumeFX = 0.5f;
        // Changing VolumeFX rescales the playing step sound: 0.5 * 0.8 = 0.4.
        Assert.Equal(0.5f * 0.8f, Playing("steps").Single().volume, 3);
        AssertNoErrors();
    }

    [Fact]
    public void ATrackSwitchedWithoutFadePlaysAgainAndAMissingClipIsReported()
    {
        AudioManager am = Audio();
        am.SetMusic("theme", 0);
        Loop.Step();
        am.SetMusic("jingle", 0);
        Loop.Step();
        am.SetMusic("theme", 0);
        Loop.Step();
        Assert.Single(Playing("theme"));
        Assert.Empty(Playing("jingle"));
        am.SetMusic("jingle", 0);
        // Switching away and back within one frame still leaves only the theme playing.
        am.SetMusic("theme", 0); // back in the same frame
        Loop.Step();
        Assert.Single(Playing("theme"));
        am.SetMusic("jingle", 2f);
        Loop.Run(1f);
        // Single mode replaces the loaded scenes; the jingle's fade still completes to 0.6.
        LoadScene("Other", () => { }, UnityEngine.SceneManagement.LoadSceneMode.Single); // the fade goes on across the load
        Loop.Run(1.5f);
        Assert.Equal(0.6f, Playing("jingle").Single().volume, 3);

        Assert.False(am.PlayFX("thunder"));
        am.SetAmbient("wind");
        // Both failures are logged as errors in this order, so this test checks Loop.Errors
        // instead of calling AssertNoErrors.
        Assert.Equal(new[] { "Error: AudioMgr: Could not play FX 'thunder'.", "Error: AudioMgr: Could not play ambient 'wind'." }, Loop.Errors);
    }
}
