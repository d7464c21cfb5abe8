// Stand-in for the AppsFlyer analytics plug-in (global AppsFlyer): records and logs each event it is sent.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

public static class AppsFlyer
{
    static AppsFlyer() { Loop.ResetHooks += () => { Events.Clear(); AppsFlyerKey = null; AppID = null; IsDebug = false; IsInitialized = false; }; }

    /// <summary>Stand-in only: every event sent, in order, with a copy of its values.</summary>
    public static readonly List<(string name, Dictionary<string, string> values)> Events = new List<(string, Dictionary<string, string>)>();
    public static string AppsFlyerKey { get; private set; }
    public static string AppID { get; private set; }
    public static bool IsDebug { get; private set; }
    public static bool IsInitialized { get; private set; }

    public static void setAppsFlyerKey(string key) { AppsFlyerKey = key; }
    public static void setAppID(string appId) { AppID = appId; }
    public static void setIsDebug(bool shouldEnable) { IsDebug = shouldEnable; }
    public static void init(string devKey) { AppsFlyerKey = devKey; IsInitialized = true; }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var values = eventValues == null ? new Dictionary<string, string>() : new Dictionary<string, string>(eventValues);
        Events.Add((eventName, values));
        Debug.Log("AppsFlyer: " + eventName + " {" + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)) + "}");
    }
}
