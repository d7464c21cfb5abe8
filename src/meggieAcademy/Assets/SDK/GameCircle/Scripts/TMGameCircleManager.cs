/*
 * Connects to the GameCircle service through AGSClient and Unity's Social API, and mirrors in-game
 * achievement unlocks to it. Init runs once, guarded by _isInit: it hooks the service ready and
 * not-ready events, initialises the client with the three feature flags, then asks Social to
 * authenticate the local user. Only after a successful login and achievement load does it
 * subscribe to AchievementManager unlocks, and each unlock is then reported at 100 percent through
 * both Social and AGSAchievementsClient. OnDestroy removes these subscriptions.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Assets.Scripts.sdk.GameCircle
{
public class TMGameCircleManager : BaseManager<TMGameCircleManager>
{

	#region Properties

	//Tick this box to show leader board button on the welcome scene
	//Tick this box to show achievement button on the welcome scene
	//Tick this box if data is to be stored in whisper net on the welcome scene
	private  bool _isInit = false;

	/// <summary>
	/// Read once by Init and passed to AGSClient.Init in the order leaderboards, achievements,
	/// Whispersync.
	/// </summary>
	public bool usesLeaderboards = false;
	public bool usesAchievements = true;
	public bool usesWhispersync = false;

	#endregion
	#region Events

	#endregion

	void Start ()
	{
		Init();
		}

    public override void Init()
    {
		// Init can be reached from Start and from other callers; the flag makes later calls return
		// without subscribing or authenticating again.
		if (_isInit)
		{
			return;
		}
		_isInit = true;
		
		AGSClient.ServiceReadyEvent += serviceReadyHandler;
		AGSClient.ServiceNotReadyEvent += serviceNotReadyHandler;

        AGSClient.Init(usesLeaderboards, usesAchievements, usesWhispersync);

		var isServiceReady = AGSClient.IsServiceReady();
		Debug.Log("Is service ready: " + isServiceReady);

        base.Init();

        Social.localUser.Authenticate(AuthCallback);
    }

    private void AuthCallback(bool authResult, string message)

    {
        if (authResult)
        {
            Debug.Log("SDK:GC Logged in");
            Debug.Log("SDK:GC message: " + message);
            Social.LoadAchievements(LoadAchiCallback);
            Social.LoadAchievementDescriptions(LoadAchiDescCallback);
        }
        else
        {
            Debug.Log("SDK:GC Not logged in");
            Debug.Log("SDK:GC message: " + message);

        }
    }

    private void LoadAchiDescCallback(IAchievementDescription[] obj)
    {
        Debug.Log("SDK:GC Got " + obj.Length + " achievements descriptions");

        foreach (var achiData in obj)
        {
            Debug.Log("SDK:GC AchiDesc id: " + achiData.id);
            Debug.Log("SDK:GC AchiDesc val: " + achiData.achievedDescription);

        }
    }

    private void LoadAchiCallback(IAchievement[] obj)
    {
        Debug.Log("SDK:GC Got " + obj.Length + " achievements");

        foreach (var item in obj)
        {
            Debug.Log("SDK:GC Achi " + item.id);
        }

        // Subscribing here ties unlock reporting to a successful login and achievement load; after
        // a failed login, unlocks are not reported.
        AchievementManager.OnAchiUnlockedEv += OnAchiUnlocked;
    }

    private void OnAchiUnlocked(string achiId, AchievementData achiData)
    {
        Debug.Log("SDK:GC achievement '" + achiId + "' unlocked.");

        // The same id is reported through both the Social API and AGSAchievementsClient, with 100
        // meaning fully unlocked.
        Social.ReportProgress(achiId, 100, OnAchiUnlockedCallBack);
        AGSAchievementsClient.UpdateAchievementProgress(achiId, 100.0f, 0);
    }

    private void OnAchiUnlockedCallBack(bool obj)
    {
        Debug.Log("SDK:GC achievement succes status: " + obj);

    }

    void serviceNotReadyHandler(string error)
	{
		Debug.Log("Service is not ready " + error);
	}

	void serviceReadyHandler()
	{
		Debug.Log("Service is ready");
	}

	void OnDestroy()
	{
		AchievementManager.OnAchiUnlockedEv -= OnAchiUnlocked;

		AGSClient.ServiceReadyEvent -= serviceReadyHandler;
		AGSClient.ServiceNotReadyEvent -= serviceNotReadyHandler;
	}
}
}
