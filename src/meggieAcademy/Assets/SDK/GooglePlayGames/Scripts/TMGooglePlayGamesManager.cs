/*
 * Activates the Google Play Games platform behind Unity's Social API and reports in-game
 * achievement unlocks to it, translating ids through the inspector-filled AchievementsList. Init
 * runs once: it subscribes to AchievementManager unlocks and activates the platform, but does not
 * sign in. ConnectToGPGames starts authentication when the user is not already signed in, and on
 * success achievements and their descriptions are loaded and logged. Each unlock looks up the
 * matching Google id and reports 100 percent progress.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;

namespace Assets.Scripts.sdk.GooglePlayGames
{
public class TMGooglePlayGamesManager : BaseManager<TMGooglePlayGamesManager>
{
    
    	#region Properties	
    
    	private  bool _isInit = false;
    		
        /// <summary>
        /// Maps AchievementManager ids (AchiID) to Play Games ids (GoogleID); GetGoogleId searches
        /// it on every unlock.
        /// </summary>
        public   AchiList[] AchievementsList = null;
        [System.Serializable]
        public struct AchiList
        {
            public string AchiID;
            public string GoogleID;
        }

   	#endregion
   	#region Events	

    #endregion		

   	void Start () {
        Init();
    }
    
    public override void Init()
    {
        if (_isInit)
        {
            return;
        }
        _isInit = true;

        AchievementManager.OnAchiUnlockedEv += OnAchiUnlocked;

        // Activate makes Play Games the provider behind Social, so it has to run before any Social
        // call such as Authenticate.
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();

        base.Init();
    }

    private void AuthCallback(bool authResult, string message)

    {
        if (authResult)
        {
            Debug.Log("SDK:GooglePlayGames Logged in");
            Debug.Log("SDK:GooglePlayGames message: " + message);
            Social.LoadAchievements(LoadAchiCallback);
            Social.LoadAchievementDescriptions(LoadAchiDescCallback);
        }
        else
        {
            Debug.Log("SDK:GooglePlayGames Not logged in");
            Debug.Log("SDK:GooglePlayGames message: " + message);

        }
    }

    private void LoadAchiDescCallback(IAchievementDescription[] obj)
    {
        Debug.Log("SDK:GooglePlayGames Got " + obj.Length + " achievements descriptions");

        foreach (var achiData in obj)
        {
            Debug.Log("SDK:GooglePlayGames AchiDesc id: " + achiData.id);
            Debug.Log("SDK:GooglePlayGames AchiDesc val: " + achiData.achievedDescription);

        }
    }

    private void LoadAchiCallback(IAchievement[] obj)
    {
        Debug.Log("SDK:GooglePlayGames Got " + obj.Length + " achievements");

        foreach (var item in obj)
        {
            Debug.Log("SDK:GooglePlayGames Achi " + item.id);
        }

        AchievementManager.OnAchiUnlockedEv += OnAchiUnlocked;
    }

    private void OnAchiUnlocked(string achiId, AchievementData achiData)
    {
        Debug.Log("SDK:GooglePlayGames achievement '" + achiId + "' unlocked.");

        var googleId = GetGoogleId(achiId);

        Social.ReportProgress(googleId, 100, OnAchiUnlockedCallBack);
    }

    private void OnAchiUnlockedCallBack(bool obj)
    {
        Debug.Log("SDK:GooglePlayGames achievement succes status: " + obj);
    }

    /// <summary>
    /// Scans the whole list: when several entries share the id, the last one wins, and with no
    /// match the result stays string.Empty, which is what gets passed to ReportProgress.
    /// </summary>
    private string GetGoogleId(string id)
    {
        string ret= string.Empty;
        foreach (var item in AchievementsList)
        {
            if (id == item.AchiID)
                ret = item.GoogleID;
            else
                continue;
        }
        Debug.Log("Achi id: " + id + " GoogleId " + ret);
        return ret;
    }

    #region methods


    /// <summary>
    /// Authenticate is requested only when Social.localUser is not yet authenticated, so repeated
    /// calls do not start a second login.
    /// </summary>
    public void ConnectToGPGames()
    {
        Debug.Log("Connecting to Google Play Games");
        if (!isLoggedInGooglePlayServices())
        {
            Social.localUser.Authenticate(AuthCallback);
        }
    }


    public bool isLoggedInGooglePlayServices()
    {
        bool logged = false;
        if (Social.localUser.authenticated)
        {
            logged = true;
        }

        return logged;
    }


    private void OnDestroy()
    {
        AchievementManager.OnAchiUnlockedEv -= OnAchiUnlocked;
    }

    #endregion
}
}
