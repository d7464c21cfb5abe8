/*
 * Routes PlayMaker FSM requests to menus that live in separately loaded scenes and runs the UI's
 * startup and quit flow. At start it picks the first FSM event from whether the profile has
 * watched the intro, repeating that choice when the splash ends. EnableMenu maps a menu name to
 * its scene through the dictionary list, waits for that scene, then finds the menu through the
 * scene's MenuSceneLinker and starts it. A quit request is cancelled once and turned into the exit
 * action of the active FSM state.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.TM.UI;
using UnityEngine;
using UnityEngine.EventSystems;
#endregion

/// <summary>
/// Used to control all the UI Animations and Interactions
/// </summary>
public class TMUIManager : BaseUIManager
{
    //STATES
    public string currentLMState;

    /// <summary>
    /// Maps each menu name to the scene that holds it; EnableMenu uses the first entry whose
    /// menuName matches.
    /// </summary>
    public List<MenuSceneIndexer> dictionary = new List<MenuSceneIndexer>();

    [Serializable]
    public class MenuSceneIndexer
    {
        public string menuName;
        public string sceneName;
    }

    /// <summary>
    /// Returns the first TMUIManager found in the scene, creating a new GameObject with one if none
    /// exists.
    /// </summary>
    public static TMUIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TMUIManager>();
            }
            if (_instance == null)
            {
                _instance = new GameObject("TMUIManager").AddComponent<TMUIManager>();
            }
            return _instance as TMUIManager;
        }
    }

    public override void Awake()
    {
        base.Awake();
      
        currentLMState = "MM";
    }

    public bool isTryAgainNoShop;

    public override void Start()
    {
        DisableMenusInChildren();
        fsm = GetComponent<PlayMakerFSM>();
        if (fsm != null)
        {
            // A missing or non-TMPlayerData profile counts the same as an unwatched intro, so both
            // send OnComplete.
            if (PlayerProfile.Data is TMPlayerData == false || (PlayerProfile.Data as TMPlayerData).introWatched == false)
            {
                ChangeFSMState("OnComplete");
            }
            else
            {
                ChangeFSMState("OnSkip");
            }
        }
        // Restores the default system cursor after every level load.
        BaseSceneManager.OnLevelLoaded += ResetCursor;

        Splash.OnSplashEnd += () =>
        {
            if (PlayerProfile.Data is TMPlayerData == false || (PlayerProfile.Data as TMPlayerData).introWatched == false)
            {
                ChangeFSMState("OnComplete");
            }
            else
            {
                ChangeFSMState("OnSkip");
                (BaseMenu.Instance as LevelMenu).menuAnimator.Play("Splash");
            }
        };

        if (TMStatics.debug)
        {
            ChangeFSMState("OnPlayBtn");
        }
            
    }

    public void ResetCursor(string arg)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    /// <summary>
    /// Communication line between the fsm and the gui.
    /// </summary>
    protected override void EnableMenu(string name)
    {
        // Only the text before the first underscore names the menu, so "LevelMenu_2" and
        // "LevelMenu" open the same menu.
        var realName = name.Split('_')[0];
        
        var indexer = dictionary.Where(i => i.menuName == realName).FirstOrDefault();

        if (indexer == null)
            throw new ArgumentException("Couldnt find scene where desired menu: '" + realName + "' would be located");

        BaseSceneManager.Instance.DoWhenSceneLoaded(indexer.sceneName, () =>
        {
            EnableMenuOnLoad(indexer, realName);
        });
    }

    void EnableMenuOnLoad(MenuSceneIndexer indexer, string realName)
    {
        // The linker is matched by its GameObject name, which must equal the scene name from the
        // dictionary entry.
        var linker = FindObjectsOfType<MenuSceneLinker>().Where(m => m.name == indexer.sceneName).FirstOrDefault();
        if (linker == null)
            throw new ArgumentException("MenuSceneLinker not found for name '" + indexer.sceneName+"'");

        var targetMenu = linker.menus.Where(n => n != null && n.name == realName).FirstOrDefault();

        if (targetMenu == null)
            throw new ArgumentException("Menu '" + realName + "' not found in linker '" + linker.name + "'");

        // Direct children are reactivated only when the menu was inactive in the hierarchy; deeper
        // children keep their state.
        if (!targetMenu.gameObject.activeInHierarchy)
        {
            targetMenu.gameObject.SetActive(true);
            foreach (Transform child in targetMenu.transform)
                child.gameObject.SetActive(true);
        }

        _currentMenu = targetMenu;
        targetMenu.OnStart();
    }

    protected override void OnApplicationQuit()
    {
        if (exitState)
            return;


        // The first quit request is cancelled and exitState is set, so a second request, such as
        // Application.Quit called from the default branch, returns early and the application
        // quits.
        Application.CancelQuit();

        switch (fsm.ActiveStateName)
        {
            case "LevelMenu":
                exitState = true;
                GetMenu<LevelMenu>().OnExitButton();
                break;

            case "LevelInfo":

                exitState = true;
                GetMenu<LevelInfo>().OnExitButton();
                break;

            case "StateInGame":
                exitState = true;
                ChangeFSMState("OnPauseBtn");
                break;
            case "StateInLevelEdit":
                exitState = true;
                GetMenu<StateInLevelEdit>().OnExitButton();
                break;
            default:
                exitState = true;
                BaseSceneManager.Instance.DoWhenAllLoaded(Application.Quit);
                break;
        }
    }
    /// <summary>
    /// Once true, later quit requests are no longer intercepted; nothing in this class sets it back
    /// to false.
    /// </summary>
    public bool exitState = false;
}
