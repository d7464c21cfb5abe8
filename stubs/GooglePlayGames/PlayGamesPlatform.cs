// Stand-in for the Google Play Games plug-in (GooglePlayGames): Activate only records that it was asked;
// nobody is signed in (Social.localUser stays unauthenticated).
using StandIn;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform() { Loop.ResetHooks += () => { DebugLogEnabled = false; IsActivated = false; }; }

        private static readonly PlayGamesPlatform _instance = new PlayGamesPlatform();

        private PlayGamesPlatform() { }

        public static bool DebugLogEnabled { get; set; }
        /// <summary>Stand-in only: whether Activate was called.</summary>
        public static bool IsActivated { get; private set; }

        public static PlayGamesPlatform Activate()
        {
            IsActivated = true;
            if (DebugLogEnabled) Debug.Log("GooglePlayGames: activated (stand-in: nobody is signed in)");
            return _instance;
        }
    }
}
