/*
 * Forwards game events (level, cutscene, tutorial, achievement, shop, in-app purchase and login)
 * to AppsFlyer as named rich events with string parameters, listening to static events on other
 * game classes. Start configures and initialises the SDK, logs an app-open event stamped with
 * Utils.UnixTimestamp, and only then subscribes every handler. OnDestroy removes the same set of
 * handlers, so Subscribe and UnSubscribe must be kept in step whenever a handler is added. Level
 * and cutscene handlers read the current TMLevel instance and the player profile's difficulty at
 * the moment the event fires, so both must exist when those events are raised.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// ApsFlyer event manager
/// </summary>
public class MeggieAppsflyer : MonoBehaviour
{

    #region base events
    private const string ID_APP_START = "app_opened";
    /// <summary>
    /// Used both as the event name and as the parameter key in
    /// PlayerProfileMenu_OnPlayerNameSelectEv.
    /// </summary>
    private const string ID_SWITCH_PROFILE = "player_name";

    #endregion

    #region Objects
    private const string ID_CREDITS = "credits_ended";
    #endregion
    #region Cutscene
    private const string ID_STORY_SKIP = "story_skipped";
    private const string ID_STORY_COMP = "story_completed";
    #endregion
    #region Tutorial
    private const string ID_TUT_SKIP = "tutorial_skipped";
    private const string ID_TUT_START = "tutorial_started";
    private const string ID_TUT_COMP = "tutorial_completed";
    #endregion
    #region Level
    private const string ID_LVL_START = "level_started";
    private const string ID_LVL_COMP = "level_played";
    #endregion
    #region Achievement
    private const string ID_ACHI_CHECK = "achievement_read";
    private const string ID_ACHI_UNLOCK = "achievement_unlocked";
    #endregion
    #region Items
    private const string ID_UPG_BUY = "shop_item_bought";
    private const string ID_TROPHY_BUY = "metagame_purchase";
    #endregion
    #region Paywall

    private const string ID_PW_REACHED = "paywall_show";
    /// <summary>
    /// The checkout and purchase events below are sent with af_ parameter keys by the IAP handlers.
    /// </summary>
    private const string ID_PW_CHECKOUT = "af_initiated_checkout";
    private const string ID_PW_MADE = "af_purchase";
    #endregion
    #region Facebook
    private const string ID_FB_LOG = "facebook_login";
    #endregion

    /// <summary>
    /// The key and app ID are set before init, and Subscribe runs last, so no handler can send an
    /// event before the SDK is initialised; debug logging is switched on with setIsDebug(true).
    /// </summary>
    void Start()
    {
        Debug.Log("SDK:AF Start");

        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setIsDebug(true);

        AppsFlyer.setAppID("YOUR_APP_ID");
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");

        AppsFlyer.trackRichEvent(ID_APP_START,
            new Dictionary<string, string>() {
                { "timestamp",Utils.UnixTimestamp.ToString()}});


        Subscribe();
    }

    /// <summary>
    /// Static events hold references to this component's handlers, so without this they would keep
    /// being called on a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        UnSubscribe();
    }

    void UnSubscribe()
    {
        PlayerProfileMenu.OnPlayerNameSelectEv -= PlayerProfileMenu_OnPlayerNameSelectEv;
        CreditsMenu.Finished -= CreditsMenu_Finished;
        TMLevel.OnIntroSkip -= TMLevel_OnIntroSkip;
        TMLevel.OnOutroSkip -= TMLevel_OnOutroSkip;
        TMLevel.OnTimelimeEnd -= TMLevel_OnTimelimeEnd;
        Tutorial.OnTutorialFinish -= Tutorial_OnTutorialFinish;
        Tutorial.OnTutorialStart -= Tutorial_OnTutorialStart;
        ActionTutorialStart.OnTutorialSkip -= ActionTutorialStart_OnTutorialSkip;
        AchievementManager.OnAchiUnlockedEv -= AchievementManager_OnAchiUnlockedEv;
        AchievementInfoFrame.OnAchievementCheck -= AchievementInfoFrame_OnAchievementCheck;
        Upgradable.OnUpgradeName -= Upgradable_OnUpgradeName;
        TrophyBuyFrame.OnBuy -= TrophyBuyFrame_OnBuy;
        AppsFlyerButton.OnPress -= AppsFlyerButton_OnPress;
        IAPManager.OnBuy -= IAPManager_OnBuy;
        IAPMenu.OnBuyStart -= IAPMenu_OnBuyStart;
        IAPMenu.OnReach -= IAPMenu_OnReach;
        TMLevel.OnGameplayStart -= LevelStart;
        TMLevel.OnGameplayEnd -= LevelEnd;
        Engine.Facebook.FacebookManager.LoggedIn -= FacebookManager_LoggedIn;
    }

    /// <summary>
    /// Each event hooked here must also be unhooked in UnSubscribe; the two lists follow the same
    /// order.
    /// </summary>
    void Subscribe()
    {
        PlayerProfileMenu.OnPlayerNameSelectEv += PlayerProfileMenu_OnPlayerNameSelectEv;
        CreditsMenu.Finished += CreditsMenu_Finished;
        TMLevel.OnIntroSkip += TMLevel_OnIntroSkip;
        TMLevel.OnOutroSkip += TMLevel_OnOutroSkip;
        TMLevel.OnTimelimeEnd += TMLevel_OnTimelimeEnd;
        Tutorial.OnTutorialFinish += Tutorial_OnTutorialFinish;
        Tutorial.OnTutorialStart += Tutorial_OnTutorialStart;
        ActionTutorialStart.OnTutorialSkip += ActionTutorialStart_OnTutorialSkip;
        AchievementManager.OnAchiUnlockedEv += AchievementManager_OnAchiUnlockedEv;
        AchievementInfoFrame.OnAchievementCheck += AchievementInfoFrame_OnAchievementCheck;
        Upgradable.OnUpgradeName += Upgradable_OnUpgradeName;
        TrophyBuyFrame.OnBuy += TrophyBuyFrame_OnBuy;
        AppsFlyerButton.OnPress += AppsFlyerButton_OnPress;
        IAPManager.OnBuy += IAPManager_OnBuy;
        IAPMenu.OnBuyStart += IAPMenu_OnBuyStart;
        IAPMenu.OnReach += IAPMenu_OnReach;
        TMLevel.OnGameplayStart += LevelStart;
        TMLevel.OnGameplayEnd += LevelEnd;
        Engine.Facebook.FacebookManager.LoggedIn += FacebookManager_LoggedIn;
    }

    private void FacebookManager_LoggedIn()
    {
        AppsFlyer.trackRichEvent(ID_FB_LOG, new Dictionary<string, string>());
    }

    private void IAPMenu_OnReach()
    {
        AppsFlyer.trackRichEvent(ID_PW_REACHED, new Dictionary<string, string>(){
        });
    }

    /// <summary>
    /// Checkout event: quantity is always "1" and the price is the store's localized decimal price
    /// turned into text with ToString, so its decimal separator follows the current culture.
    /// </summary>
    private void IAPMenu_OnBuyStart(string id, ProductMetadata meta)
    {
        AppsFlyer.trackRichEvent(ID_PW_CHECKOUT, new Dictionary<string, string>() {
            { "af_content_id",id},
            { "af_quantity","1"},
            { "af_currency",meta.isoCurrencyCode},
            { "af_price",meta.localizedPrice.ToString()},
            { "af_content_type","iap"}
        });


    }

    /// <summary>
    /// Completed purchase: the same fields as checkout, but the price goes under af_revenue, a
    /// timestamp is added and af_validated is always the string "true".
    /// </summary>
    private void IAPManager_OnBuy(string id, ProductMetadata meta)
    {
        AppsFlyer.trackRichEvent(ID_PW_MADE, new Dictionary<string, string>(){
            { "timestamp",Utils.UnixTimestamp.ToString()},
            { "af_content_id",id},
            { "af_quantity","1"},
            { "af_currency",meta.isoCurrencyCode},
            { "af_revenue" ,meta.localizedPrice.ToString()},
            { "af_validated","true"},
            { "af_content_type","iap"}
        });
    }

    /// <summary>
    /// The button supplies the event name itself, so whatever string it raises becomes an event
    /// with no parameters.
    /// </summary>
    private void AppsFlyerButton_OnPress(string obj)
    {
        AppsFlyer.trackRichEvent(obj, new Dictionary<string, string>());
    }

    private void TrophyBuyFrame_OnBuy(string obj)
    {
        AppsFlyer.trackRichEvent(ID_TROPHY_BUY, new Dictionary<string, string>(){
            {"item_name",obj}
        });

    }

    /// <summary>
    /// Reads sceneNo from TMLevel.Instance, so this depends on a level instance being set when an
    /// upgrade is bought.
    /// </summary>
    private void Upgradable_OnUpgradeName(string obj)
    {

        AppsFlyer.trackRichEvent(ID_UPG_BUY, new Dictionary<string, string>(){
            {"item_id",obj},
            {"episode",TMLevel.Instance.sceneNo.ToString()}
        });
    }

    private void AchievementInfoFrame_OnAchievementCheck(string obj)
    {
        AppsFlyer.trackRichEvent(ID_ACHI_CHECK, new Dictionary<string, string>(){
            { "achievement_name",obj }
        });
    }

    /// <summary>
    /// Only the achievement id is sent; achiData is not used.
    /// </summary>
    private void AchievementManager_OnAchiUnlockedEv
        (string achiId, AchievementData achiData)
    {
        AppsFlyer.trackRichEvent(ID_ACHI_UNLOCK, new Dictionary<string, string>(){
            { "achievement_name",achiId }
        });

    }

    private void ActionTutorialStart_OnTutorialSkip()
    {
        AppsFlyer.trackRichEvent(ID_TUT_SKIP, new Dictionary<string, string>());
    }

    private void Tutorial_OnTutorialStart()
    {
        AppsFlyer.trackRichEvent(ID_TUT_START, new Dictionary<string, string>());
    }

    private void Tutorial_OnTutorialFinish()
    {
        AppsFlyer.trackRichEvent(ID_TUT_COMP, new Dictionary<string, string>());
    }

    /// <summary>
    /// An intro timeline ending logs a completed story placed before the level, an outro ending one
    /// placed after it; a gameplay timeline ending sends nothing from here.
    /// </summary>
    private void TMLevel_OnTimelimeEnd(TMLevel.TimelineType obj)
    {
        switch (obj)
        {
            case TMLevel.TimelineType.Intro:

                CutsceneEv(false, true);

                break;
            case TMLevel.TimelineType.Gameplay:


                break;
            case TMLevel.TimelineType.Outro:
                CutsceneEv(false, false);

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// For a challenge level stars_achieved collapses to 1 or 0, and won needs at least one star
    /// and the side objective; for a regular level stars are sent as they are and any star counts
    /// as a win. Example: a challenge with 2 stars and the side objective not done sends
    /// stars_achieved 1 and won false. event_achieved uses bool.ToString unchanged (True or False),
    /// while mouse_found and won are lowercased.
    /// </summary>
    private void LevelEnd()
    {

        var instance = TMLevel.Instance;
        AppsFlyer.trackRichEvent(ID_LVL_COMP, new Dictionary<string, string>(){
            {"score",instance.Score.ToString()},
            {"level_type",instance.isChallenge
                    ? "challenge"
                        : "regular"},
            {"mouse_found",instance.isMouseCollected.ToString().ToLower()},
            {"level",Utils.GenerateLevelNumber(instance.LevelName).ToString()},
            {"difficulty",GetDifficulty()},
            {"episode",instance.sceneNo.ToString()},
            {"event_achieved",instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted.ToString()},
            {"stars_achieved",instance.isChallenge
                    ? instance.StarsAcquired > 0?1.ToString():0.ToString()
                        : instance.StarsAcquired.ToString()},
            {"won",(instance.isChallenge
                    ? instance.StarsAcquired > 0
                    && instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted
                        : instance.StarsAcquired > 0)              
                .ToString()
                .ToLower()
                }
        });
    }

    /// <summary>
    /// Uses the default intro = false, so the skipped story is reported with position "after".
    /// </summary>
    private void TMLevel_OnOutroSkip()
    {
        CutsceneEv(true);
    }

    private void TMLevel_OnIntroSkip()
    {
        CutsceneEv(true, true);
    }

    /// <summary>
    /// Challenge levels send no cutscene events at all. skipped picks story_skipped or
    /// story_completed, and intro sets position to "before" or "after".
    /// </summary>
    private void CutsceneEv(bool skipped = false, bool intro = false)
    {
        if (TMLevel.Instance.isChallenge)
        {
            return;
        }
        AppsFlyer.trackRichEvent(skipped ? ID_STORY_SKIP : ID_STORY_COMP, new Dictionary<string, string>() {
            { "level",Utils.GenerateLevelNumber(TMLevel.Instance.LevelName).ToString()},
            { "position" ,intro? "before": "after" }
        });
    }

    /// <summary>
    /// Reaches the level through Singleton&lt;TMLevel&gt;.Instance, while the other handlers use
    /// TMLevel.Instance; GetDifficulty can throw here before anything is sent.
    /// </summary>
    private void LevelStart()
    {

        AppsFlyer.trackRichEvent(ID_LVL_START, new Dictionary<string, string>(){
            {"difficulty", GetDifficulty() },
            {"level", Utils.GenerateLevelNumber(
                Singleton<TMLevel>.Instance.LevelName).ToString()},
            {"level_type",Singleton<TMLevel>.Instance.isChallenge
                ? "challenge"
                    : "regular"            },
            {"episode",Singleton<TMLevel>.Instance.sceneNo.ToString()}
        });
    }

    /// <summary>
    /// Maps profile difficulty 0, 1 and 2 to Easy, Normal and Hard; any other value throws, so the
    /// calling level event is not sent either.
    /// </summary>
    static string GetDifficulty()
    {
        switch (PlayerProfile.Data.difficulty)
        {
            case 0:
                return "Easy";
            case 1:
                return "Normal";
            case 2:
                return "Hard";
            default:
                throw new Exception("wrong difficulty");

        }
    }

    private void CreditsMenu_Finished()
    {
        AppsFlyer.trackRichEvent(ID_CREDITS, new Dictionary<string, string>());
    }

    /// <summary>
    /// Null or empty names are dropped; otherwise the name is sent under a key equal to the event
    /// name.
    /// </summary>
    private void PlayerProfileMenu_OnPlayerNameSelectEv(string name = "")
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        AppsFlyer.trackRichEvent(ID_SWITCH_PROFILE, new Dictionary<string, string>(){
            {ID_SWITCH_PROFILE,name }
        });
    }
}
