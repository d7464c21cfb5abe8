/*
 * Wraps the Facebook SDK for login, logout and link sharing, and raises events when the login
 * state changes. Awake calls Init, which starts the SDK once. Sharing needs the publish_actions
 * permission: if it is missing, a publish login runs first and its callback then shares. After a
 * read login, the callback raises both events, logs the granted permissions and asks the Graph API
 * for the user's node, whose fields are only logged.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Engine.Facebook
{
    public class FacebookManager : BaseManager<FacebookManager>
    {
        /// <summary>
        /// Keeps FB.Init from being called again when Init runs more than once.
        /// </summary>
        private bool _isInit = false;

        public bool IsLoggedIn
        {
            get
            {
                return FB.IsLoggedIn;
            }
        }

        /// <summary>
        /// The instance event fires on login and logout; the static LoggedIn below fires only on a
        /// login callback.
        /// </summary>
        public event System.Action LoggedInStateChanged;
        public static event System.Action LoggedIn;

        public override void Awake()
        {
            base.Awake();
            Init();
        }

        public override void Init()
        {
            if (_isInit) return;

            _isInit = true;

            FB.Init(InitCallback);

            base.Init();
        }

        private void InitCallback()
        {
            Debug.Log("Facebook: Initialized");
        }

        public void Share()
        {
            if (!FB.IsInitialized)
            {
                // Share cannot start before the SDK has initialised, so it throws instead of
                // queuing the request.
                throw new Exception("Facebook: Share error: Not initialized");
            }

            // Shares at once only when the current token already holds publish_actions.
            if (FB.IsLoggedIn && AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"))
            {
                RealShare();
            }
            else
            {
                try
                {
                    // Asks for publish permission; ShareLoginCallback finishes the share when the
                    // login returns.
                    FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" }, ShareLoginCallback);
                }
                catch (Exception e)
                {
                    Debug.Log("Facebook: Share error when logging " + e);
                }
            }
        }

        /// <summary>
        /// Returns true only when the login request was started; the result comes later in
        /// LoginCallback.
        /// </summary>
        public bool Login()
        {
            if (FB.IsLoggedIn)
            {
                Debug.Log("Facebook: already logged in");
                return false;
            }

            try
            {
                FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email" }, LoginCallback);
            }
            catch (Exception e)
            {
                Debug.Log("Facebook: Error when logging " + e);
                return false;
            }

            return true;
        }

        public bool Logout()
        {
            Debug.Log("Facebook: Logout");
            if (!FB.IsLoggedIn)
            {
                Debug.Log("Facebook: Not logged in");
                return false;
            }

            FB.LogOut();

            // Raised only after an actual logout, since an earlier return skips it when not logged
            // in.
            LoggedInStateChanged?.Invoke();

            return true;
        }

        private void LoginCallback(ILoginResult result)
        {
            Debug.Log("Facebook: Login result received");
            if (result.Cancelled)
            {
                Debug.Log("Facebook: Login, user cancelled");
                return;
            }

            try
            {
                // Any login result that was not cancelled raises both events.
                LoggedInStateChanged?.Invoke();
                LoggedIn?.Invoke();

                // Joins the permissions with spaces, e.g. "public_profile" and "email" give
                // "public_profile email"; an empty list makes Aggregate throw, which the catch
                // below logs.
                string permissions = AccessToken.CurrentAccessToken.Permissions.Aggregate((work, next) => work + " " + next);
                Debug.Log("Facebook: Logged in with permissions: " + permissions);

                // Requests the Graph node for the user's id with no extra parameters.
                FB.API(AccessToken.CurrentAccessToken.UserId, HttpMethod.GET, GetUserIDCallback, new Dictionary<string, string>());
            }
            catch (Exception e)
            {
                Debug.Log("Facebook: Login error while getting access token");
                Debug.Log("Facebook: " + e);
            }
        }

        private void GetUserIDCallback(IGraphResult result)
        {
            // An error is logged, but the raw result and fields are still logged after it.
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.Log("Facebook: GetUserIDCallback error " + result.Error);
            }

            Debug.Log("Facebook: GetUserIDCallback result " + result.RawResult);

            foreach (var i in result.ResultDictionary)
            {
                Debug.Log("Facebook: " + i.Key + ": " + i.Value);
            }
        }

        private void ShareLoginCallback(ILoginResult result)
        {
            if (result.Cancelled)
            {
                return;
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError("Facebook: Share login callback error: " + result.Error);
            }

            // Shares after any non-cancelled publish login, including one that reported an error.
            RealShare();
        }

        private void RealShare()
        {
            Uri pictureUri = new Uri("http://www.studio.example/site/wp-content/uploads/2017/02/promo_screen_01.png");
            // Shares with no content link, a fixed title, description and picture address;
            // RealShareCallback only logs the outcome.
            FB.ShareLink(null, "Maggie <3", "Tutaj opis", pictureUri, RealShareCallback);
        }

        private void RealShareCallback(IShareResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError("Facebook: RealShare callback error: " + result.Error);
            }
            else
            {
                Debug.Log("Facebook: RealShare successful");
            }
            Debug.Log("Facebook: RealShare: " + result.RawResult);
        }
    }
}
