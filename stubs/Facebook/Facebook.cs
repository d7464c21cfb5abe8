// Stand-in for the Facebook SDK for Unity (Facebook.Unity): Init succeeds, nobody is signed in, log-in is refused
// (the result comes back cancelled), Graph API calls come back with an error, ShareLink is recorded and cancelled.
using System;
using System.Collections.Generic;
using StandIn;

namespace Facebook.Unity
{
    /// <summary>
    /// One internal Result class answers every callback, with an empty ResultDictionary and a null
    /// AccessToken, and ResetHooks clears the records and IsInitialized between runs.
    /// </summary>
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }

    public class AccessToken
    {
        /// <summary>Always null: nobody is signed in.</summary>
        public static AccessToken CurrentAccessToken { get; private set; }
        private AccessToken() { }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    internal class Result : ILoginResult, IGraphResult, IShareResult
    {
        public Result(bool cancelled, string error, string raw) { Cancelled = cancelled; Error = error; RawResult = raw; }
        public string Error { get; }
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        public string RawResult { get; }
        public bool Cancelled { get; }
        public AccessToken AccessToken { get { return null; } }
    }

    public static class FB
    {
        static FB() { Loop.ResetHooks += () => { IsInitialized = false; SharedLinks.Clear(); LogInRequests.Clear(); }; }

        private const string Refused = "Log-in refused: there is no Facebook account here (stand-in)";

        /// <summary>Stand-in only: each ShareLink asked for.</summary>
        public static readonly List<(Uri link, string title, string description, Uri photo)> SharedLinks = new List<(Uri, string, string, Uri)>();
        /// <summary>Stand-in only: the permissions of each log-in asked for (each refused).</summary>
        public static readonly List<string[]> LogInRequests = new List<string[]>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return false; } }

        /// <summary>
        /// Calls onInitComplete at once and never calls onHideUnity, which the Facebook SDK calls
        /// as its views show or hide.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LogInRequests.Add(permissions == null ? new string[0] : new List<string>(permissions).ToArray());
            callback?.Invoke(new Result(true, Refused, "{\"cancelled\":true}"));
        }

        public static void LogOut() { }

        /// <summary>
        /// Ignores formData and sends no request; the SDK sends the Graph API call.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            callback?.Invoke(new Result(false, "Not signed in to Facebook (stand-in): " + method + " " + query, string.Empty));
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            SharedLinks.Add((contentURL, contentTitle, contentDescription, photoURL));
            callback?.Invoke(new Result(true, null, "{\"cancelled\":true}"));
        }
    }
}
