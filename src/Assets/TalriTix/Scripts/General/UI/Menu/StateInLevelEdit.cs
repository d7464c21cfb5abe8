/*
 * Level-edit UI state: on start it shows itself, initializes the level with the shop HUD flagged
 * on and hides the Overlay once all scenes load.
 */
using UnityEngine;

public class StateInLevelEdit : TMBaseMenu
{
	public override void OnStart()
    {
        this.Show();
        Singleton<TMInitManager>.Instance.InitLevel();
        TMInitManager.showShopHUD = true;

        Singleton<BaseSceneManager>.Instance.DoWhenAllLoaded(delegate()
        {
            Overlay overlay = GameObject.FindObjectOfType<Overlay>();
            if (overlay)
                overlay.Hide();
        });
    }

    public override void OnComplete()
    {
        // Moves the level to its next timeline and leaves menu shop mode before the FSM advances.
        Singleton<TMLevel>.Instance.SetNextTimeline();
        TMInitManager.isShopInMenuMode = false;
        TMUIManager.Instance.ChangeFSMState("OnComplete");
    }

    public override void OnYesButton()
    {
        base.OnYesButton();

        TMUIManager.Instance.ChangeFSMState("OnExitGame");
        UnityEngine.Application.Quit();
    }

	public override void OnExitButton()
    {

	}
}
