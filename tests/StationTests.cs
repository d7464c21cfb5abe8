// J32-J37, J40: stations, their states and the player's actions on them, in level 1_1's Gameplay (tests/StationScene.cs).
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static StationScene;

public class StationTests : WorldTest, System.IDisposable
{
    public new void Dispose()
    {
        TMInitManager.ActivatePlayMode();
        if (PlayerProfile.Data != null) PlayerProfile.Instance.DeleteProfile(PlayerProfile.Data.ProfileName);
        base.Dispose();
    }

    private static Inventory Tray { get { return GameObject.Find("Meggie").GetComponent<Inventory>(); } }

    private static Usable Stove(float x)
    {
        Usable stove = Station("Stove", x, -3, "steak", "start stoveRaw\nstoveRaw OnService stoveCooking\nstoveCooking OnTimeout stoveReady\n" +
            "stoveReady OnTimeout stoveBurned\nstoveReady OnService stoveRaw\nstoveBurned OnTimeout stoveRaw");
        stove.GetUsableSlotItem().stagesCount = 1;
        return stove;
    }

    [Fact]
    public void AStoveCooksRawThroughItsStageToReadyThenBurnsAndItsNextSteakIsPickedIntoTheTray()
    {
        Boot();
        Usable stove = null;
        Gameplay("Ann", () => stove = Stove(4));
        Until(() => Sprite(stove) == "steak_raw Default");
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));

        Loop.Click(stove.gameObject);
        Until(() => stove.currentState is StateTimerCounting);
        Until(() => Sprite(stove) == "steak_stage1 Default", 1.5f);
        Assert.True(SoundManager.Instance.IsLoopingSoundPlaying("TimerCountingLoop"));
        Until(() => Sprite(stove) == "steak BlinkingAggressive", 1.5f);
        Assert.Equal("StateTimerOfferItem stoveReady", State(stove));
        Until(() => Sprite(stove) == "steak_burned Default", 2.5f);
        Until(() => State(stove) == "StateTimerRequireActivate stoveRaw", 1.5f);
        Assert.False(SoundManager.Instance.IsLoopingSoundPlaying("TimerReadyLoop"));

        Loop.Click(stove.gameObject);
        Until(() => stove.currentState is StateTimerOfferItem);
        Loop.Step();
        Loop.Click(stove.gameObject);
        Until(() => Tray.items.Contains("steak"), 3);
        Assert.Equal("StateTimerRequireActivate stoveRaw", State(stove));
        Assert.False(SoundManager.Instance.IsLoopingSoundPlaying("TimerCountingLoop"));
        AssertNoErrors();
    }
}
