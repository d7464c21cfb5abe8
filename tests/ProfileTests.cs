using System.Linq;
using PlayerProfileNS;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class ProfileTests : WorldTest
{
    private readonly ITestOutputHelper _out;
    public ProfileTests(ITestOutputHelper o) { _out = o; }

    private static void IntroWatched(bool watched) { typeof(TMInitManager).Assembly.GetType("Intro").GetField("WasIntroWatched").SetValue(null, watched); }

    [Fact]
    public void Scratch2()
    {
        Boot();
        TMUIManager ui = ProfileScene.Add();
        IntroWatched(true);
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName);
        var input = ProfileScene.Find<InputField>("PlayerProfileNew/Input");
        input.text = "Ann";
        Loop.PressKey(KeyCode.Return);
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName);
        _out.WriteLine(PlayerProfile.Data?.ProfileName + " " + PlayerProfile.Data?.difficulty);
        _out.WriteLine(ProfileScene.Find<Text>("MainMenu/Welcome").text);
        Loop.Click(GameObject.Find("PersistentUI/MainMenu/ProfileBtn"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName);
        foreach (var p in Object.FindObjectsOfType<PlayerProfilePlate>()) _out.WriteLine(p.name + " " + p.profileName.text + " " + p.activeFrame.activeSelf);
        _out.WriteLine(string.Join("\n", Loop.Log));
        PlayerProfile.Instance.DeleteProfile("Ann");
        IntroWatched(false);
    }

    [Fact]
    public void Scratch3()
    {
        Boot();
        TMUIManager ui = ProfileScene.Add();
        IntroWatched(true);
        PlayerProfile.Instance.CreateProfile("Ann");
        PlayerProfile.Instance.SelectProfile("Ann");
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName);
        Loop.Click(GameObject.Find("PersistentUI/MainMenu/ProfileBtn"));
        Loop.Run(1.5f);
        Loop.Click(GameObject.Find("PersistentUI/PlayerProfileMenu/NewName"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " text=" + ProfileScene.Find<Text>("PlayerProfileNew/Input/Text").text);
        Loop.PressKey(KeyCode.Return);
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " profiles=" + string.Join(",", PlayerProfile.Instance.ProfileArray));
        ProfileScene.Find<InputField>("PlayerProfileNew/Input").text = "Ann";
        try { Loop.PressKey(KeyCode.Return); Loop.Step(); } catch (System.Exception e) { _out.WriteLine("EXC " + e.Message); }
        _out.WriteLine(ui.fsm.ActiveStateName + " taken=" + GameObject.Find("PersistentUI/PlayerProfileNew/NameTaken")?.activeInHierarchy + " " + ProfileScene.Find<Text>("PlayerProfileNew/NameTaken").text);
        ProfileScene.Find<InputField>("PlayerProfileNew/Input").text = "Bo";
        _out.WriteLine("taken=" + GameObject.Find("PersistentUI/PlayerProfileNew/NameTaken")?.activeInHierarchy);
        Loop.Click(GameObject.Find("PersistentUI/PlayerProfileNew/Difficulty/Expert"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " " + ProfileScene.Find<Text>("ConfirmationMenu/Title").text + "|" + ProfileScene.Find<Text>("ConfirmationMenu/Question").text + "|" + ProfileScene.Find<Text>("PlayerProfileNew/Description").text);
        Loop.Click(GameObject.Find("PersistentUI/ConfirmationMenu/No"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " " + ProfileScene.Find<Text>("PlayerProfileNew/Description").text + " " + ProfileScene.Find<WLToggle>("PlayerProfileNew/Difficulty/Normal").IsOn+ ProfileScene.Find<WLToggle>("PlayerProfileNew/Difficulty/Expert").IsOn);
        var pn = ProfileScene.Find<Transform>("PlayerProfileNew"); _out.WriteLine(pn.gameObject.activeSelf + " " + pn.Find("Difficulty").gameObject.activeSelf+ " " + pn.Find("Difficulty/Expert").gameObject.activeSelf);
        Loop.Click(GameObject.Find("PersistentUI/PlayerProfileNew/Difficulty/Expert"));
        Loop.Run(1.5f);
        Loop.Click(GameObject.Find("PersistentUI/ConfirmationMenu/Yes"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " " + ProfileScene.Find<Text>("PlayerProfileNew/Description").text);
        Loop.Click(GameObject.Find("PersistentUI/PlayerProfileNew/Confirm"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " " + PlayerProfile.Data.ProfileName + PlayerProfile.Data.difficulty);
        Loop.Click(GameObject.Find("PersistentUI/MainMenu/ProfileBtn"));
        Loop.Run(1.5f);
        foreach (var p in Object.FindObjectsOfType<PlayerProfilePlate>()) _out.WriteLine(p.name + " " + p.profileName.text + " " + p.activeFrame.activeSelf);
        Loop.Click(GameObject.Find("PersistentUI/PlayerProfileMenu/Plate0"));
        foreach (var p in Object.FindObjectsOfType<PlayerProfilePlate>()) _out.WriteLine(p.name + " " + p.profileName.text + " " + p.activeFrame.activeSelf);
        Loop.Click(GameObject.Find("PersistentUI/PlayerProfileMenu/Delete"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " " + ProfileScene.Find<Text>("ConfirmationMenu/Title").text + "|" + ProfileScene.Find<Text>("ConfirmationMenu/Question").text);
        Loop.Click(GameObject.Find("PersistentUI/ConfirmationMenu/Yes"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " profiles=" + string.Join(",", PlayerProfile.Instance.ProfileArray) + " data=" + PlayerProfile.Data?.ProfileName + " cur=" + PlayerPrefs.GetString("PlayerProfileCurrent"));
        foreach (var p in Object.FindObjectsOfType<PlayerProfilePlate>()) _out.WriteLine(p.name + " " + p.profileName.text + " " + p.activeFrame.activeSelf);
        Loop.Click(GameObject.Find("PersistentUI/PlayerProfileMenu/Select"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " data=" + PlayerProfile.Data?.ProfileName + " " + ProfileScene.Find<Text>("MainMenu/Welcome").text);
        Loop.Click(GameObject.Find("PersistentUI/MainMenu/ProfileBtn"));
        Loop.Run(1.5f);
        Loop.Click(GameObject.Find("PersistentUI/PlayerProfileMenu/Delete"));
        Loop.Run(1.5f);
        Loop.Click(GameObject.Find("PersistentUI/ConfirmationMenu/Yes"));
        Loop.Run(1.5f);
        _out.WriteLine(ui.fsm.ActiveStateName + " profiles=" + string.Join(",", PlayerProfile.Instance.ProfileArray) + " data=" + PlayerProfile.Data?.ProfileName + " cur=" + PlayerPrefs.GetString("PlayerProfileCurrent"));
        _out.WriteLine(string.Join("\n", Loop.Log));
        foreach (var n in PlayerProfile.Instance.ProfileArray) PlayerProfile.Instance.DeleteProfile(n);
        IntroWatched(false);
    }
}
