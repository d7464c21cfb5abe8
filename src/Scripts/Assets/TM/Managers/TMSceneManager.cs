/*
 * Reacts to the intro ending: marks it watched, unloads the intro scene, and sends the UI state
 * machine to OnNoProfile when no profiles exist, else to OnComplete.
 */
#region Usings

using UnityEngine;
using Camera = UnityEngine.Camera;
using Object = UnityEngine.Object;
using Random = System.Random;
#endregion

public class TMSceneManager : BaseSceneManager
{
    protected override void Start()
    {
        Intro.OnIntroEndEvent += IntroFinished;
    }

    protected override void OnDestroy()
    {
        Intro.OnIntroEndEvent -= IntroFinished;
    }

    void IntroFinished()
    {
        if (PlayerProfile.Data != null)
            PlayerProfile.Data.introWatched = true;

        if (PlayerProfile.Instance.ProfileArray.Length == 0)
        {
            PlayerProfileNew.fromIntro = true;
            BaseUIManager.Instance.ChangeFSMState("OnNoProfile");
            UnloadLevel("Intro");
            return;
        }
        UnloadLevel("Intro");
        BaseUIManager.Instance.ChangeFSMState("OnComplete");
    }
}
