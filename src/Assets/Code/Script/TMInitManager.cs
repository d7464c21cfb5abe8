/*
 * Sets up global services at startup, then loads or tears down gameplay levels by name. Static
 * fields hold the current level and scene for other code to read. Awake sets the profile data
 * factory, starts the sound, language and achievement services, loads the balance sheet through
 * Init, and plays menu music one second later. InitLevel loads the scene listed for currentLevel
 * plus the HUD and unloads the menu UI. RemoveCurrentLevel undoes this and clears currentScene.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class TMInitManager : BaseSheetManager<TMInitManager>
{
    public static string currentLevel = string.Empty;
    public static string currentScene = string.Empty;
    public static int codeRev = 0;
    public Sheet sceneSheet;
    public static TMLevel.TimelineType choosenTimeline = TMLevel.TimelineType.Intro;
    public static string GUI_SCENE_NAME = "GUI";
    public static bool isShopModeActivated = false;
    public static bool isShopInMenuMode = true;
    public static bool showShopHUD = false;
    public static bool isCutsceneActive = false;
    
    static private Action _Restart;

    public static void ActivateShopMode()
    {
        isShopModeActivated = true;
    }

    public static void ActivatePlayMode()
    {
        isShopModeActivated = false;
    }

    public override void Awake()
    {
        // Init PlayerProfile
        PlayerProfile.PlayerProfileDataFactory = new TMPlayerData.TMPlayerDataFactory();

        // Init Sound Manager
        SoundManager.Instance.Init();
        SoundManager.Instance.transform.SetParent( transform );
        // Volumes are read from the player profile, so the profile data factory must be set before
        // this line.
        SoundManager.Instance.soundVolume = PlayerProfile.Instance.VolumeSound;
        SoundManager.Instance.musicVolume = PlayerProfile.Instance.VolumeMusic;

        // Init Languages (Dictionary)
        LangManager.Instance.Init();

        // Init Achievements
        AchievementManager.Instance.Init();
        AchievementManager.Instance.Initialize();

        Init();
        // Menu music starts one second after Awake through a delayed call tied to this component.
        Utils.DelayedCall(this, 1.0f, () =>
        {
            SoundManager.Instance.PlayMusic( "Menu" );
        }, false);
    }

    public override void Init()
    {
        base.Init();

        BalanceSheet.Instance.Init();
        // sceneSheet is only assigned here, so InitLevel needs Init to have run first.
        sceneSheet = BalanceSheet.Instance.sceneSheet;
    }

    public virtual void InitLevel()
    {
        // Detect any manual GUI spawning
        if ( GameObject.Find( currentScene ) != null )
        {
            return;
        }

        // Load new level
        if ( sceneSheet == null ) Debug.LogError( "SCENE SHEET!" );

        
            // currentLevel is the row key, and the "#scene" and "#coderev" columns give the scene
            // name and revision.
            currentScene = sceneSheet[currentLevel]["#scene"];
        
        codeRev = Utils.ToInt( sceneSheet[currentLevel]["#coderev"] );
        BaseSceneManager.Instance.LoadLevel(currentScene, true);
        BaseSceneManager.Instance.LoadHUD();

        // Unload GUI
        BaseSceneManager.Instance.UnloadLevel( GUI_SCENE_NAME );
        BaseSceneManager.Instance.UnloadLevel("CEUI");
    }

    public virtual void RemoveCurrentLevel ()
    {
        // With no TMLevel object there is nothing to unload, and currentScene is left unchanged.
        if( !GameObject.Find( "TMLevel" ) )
        {
            return;
        }

        if( currentScene != string.Empty )
        {
            DevUtils devUtils = FindObjectOfType<DevUtils>();
            if ( devUtils != null ) devUtils.LevelLoaded = false;
            foreach ( Character character in FindObjectsOfType<Character>() )
            {
                DestroyImmediate( character.gameObject );
            }

            // Each location key of the level is unloaded as its own scene before the main scene.
            foreach ( string location in TMLevel.Instance.locations.Keys )
            {
                BaseSceneManager.Instance.UnloadLevel( location );
            }

            BaseSceneManager.Instance.UnloadLevel(currentScene);
            BaseSceneManager.Instance.UnloadHUD ();
            BaseSceneManager.Instance.UnloadLevel ( "GameUI" );
            AnimationManager.Instance.UnloadAnimations();
            DestroyImmediate( GameObject.Find( "BugManager" ) );
            DestroyImmediate( GameObject.Find( "TMLevel" ) );
            DestroyImmediate( GameObject.Find( "ActionManager" ) );
            DestroyImmediate( GameObject.Find( "IconManager" ) );

            // After this reset, a later call skips the unload block even if a TMLevel object
            // exists.
            currentScene = string.Empty;
        }
    }
}
