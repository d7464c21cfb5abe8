/*
 * Gameplay UI state: on start it shows itself, prepares the level when required and hides the
 * Overlay once every scene has loaded; Escape during play opens the pause menu.
 */
using UnityEngine;

public class StateInGame : TMBaseMenu
{
    public override void OnStart()
    {
        this.Show();
        // Initialization runs when the HUD is not loaded and shop mode is off; in debug mode it
        // runs as well, a second time if both apply.
        if (!Singleton<BaseSceneManager>.Instance.IsHUDLoaded() && !TMInitManager.isShopModeActivated)
        {
            Singleton<TMInitManager>.Instance.InitLevel();
        }
        if(TMStatics.debug)
            Singleton<TMInitManager>.Instance.InitLevel();

        Singleton<BaseSceneManager>.Instance.DoWhenAllLoaded(delegate()
        {
            Overlay overlay = GameObject.FindObjectOfType<Overlay>();
            if (overlay)
                overlay.Hide();
        });
    }

    public override void OnComplete()
    {
        TMUIManager.Instance.ChangeFSMState("OnComplete");
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !BaseMenu._changingState)
        {
            // Check if it's really in game and not some modal menu popup
            if (TMUIManager.Instance.fsm.ActiveStateName != "StateInGame") return;
            // Marks the pause as coming from gameplay, so PauseMenu freezes time and shows its
            // in-game buttons.
            PauseMenu.fromLevelMenu = false;
            TMUIManager.Instance.ChangeFSMState("OnPauseBtn");
        }
    }

    public override void OnExitButton()
    {

    }
}
