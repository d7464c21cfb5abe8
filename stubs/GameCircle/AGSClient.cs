// Stand-in for the Amazon GameCircle plug-in (AGSClient, AGSAchievementsClient): the service is never ready;
// Init raises ServiceNotReadyEvent with the reason, and achievement updates are only recorded.
using System;
using System.Collections.Generic;
using StandIn;

public static class AGSClient
{
    static AGSClient() { Loop.ResetHooks += () => { ServiceReadyEvent = null; ServiceNotReadyEvent = null; }; }

    public const string NotReadyReason = "GameCircle is not available here (stand-in): the service is never ready";

#pragma warning disable CS0414 // never raised: the service is never ready
    public static event Action ServiceReadyEvent;
#pragma warning restore CS0414
    public static event Action<string> ServiceNotReadyEvent;

    public static void Init(bool supportsLeaderboards, bool supportsAchievements, bool supportsWhispersync)
    {
        ServiceNotReadyEvent?.Invoke(NotReadyReason);
    }

    public static bool IsServiceReady() { return false; }
}

public static class AGSAchievementsClient
{
    static AGSAchievementsClient() { Loop.ResetHooks += () => Requested.Clear(); }

    /// <summary>Stand-in only: each update asked for (id, percent); none reaches a service.</summary>
    public static readonly List<KeyValuePair<string, float>> Requested = new List<KeyValuePair<string, float>>();

    public static void UpdateAchievementProgress(string achievementId, float progress, int userData = 0)
    {
        Requested.Add(new KeyValuePair<string, float>(achievementId, progress));
    }
}
