/*
 * Tavern level select: Start sets the tavern GUI scene and loads PersistentUI, and a level button
 * sets TMInitManager's scene and level before switching mode and UI state.
 */
using UnityEngine;
using UnityEngine.UI;

public class TavernLevelMenu : TMBaseMenu
{
    private void Start()
    {
        TMInitManager.GUI_SCENE_NAME = "GUI_Tavern";
        Singleton<BaseSceneManager>.Instance.LoadLevel("PersistentUI", true);
    }

    public override void OnStart()
    {
        base.OnStart();

        Show();
    }

    public void OnLevelButton(int index)
    {
        TMInitManager.codeRev = 2;
        TMInitManager.currentScene = "07_tavern";
        TMInitManager.currentLevel = "7_" + index;
        // Index 1 enters play mode; any other index goes to shop mode, so index 3 gives level
        // "7_3" in shop mode.
        if (index == 1)
        {
            TMInitManager.ActivatePlayMode();
            TMUIManager.Instance.ChangeFSMState("OnLevelBtn");
        }
        else
        {
            TMInitManager.ActivateShopMode();
            TMUIManager.Instance.ChangeFSMState("OnComplete");
        }
    }

    public override void OnExitButton()
    {
        Hide();
    }
}
