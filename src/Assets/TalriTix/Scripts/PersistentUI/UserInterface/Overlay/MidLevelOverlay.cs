/*
 * Overlay whose fade-in completion starts gameplay: it hides the shop HUD, applies the chosen
 * timeline and upgrades, switches slot items to gameplay mode and closes the upgrade menu. It then
 * fades out, without removing the current level as Overlay.OnComplete does.
 */
using UnityEngine;
using UnityEngine.UI;

using Engine.TM.UI;

public class MidLevelOverlay : Overlay
{
    public override void OnComplete()
    {
        TMInitManager.showShopHUD = false;
        HUD.Instance.UpdateState();

        TMUIManager.Instance.DisableMenusInChildren(this.gameObject);
        TMUIManager.Instance.ChangeFSMState("OnComplete");
        Singleton<TMLevel>.Instance.SetTimeline(TMInitManager.choosenTimeline);

        Singleton<TMLevel>.Instance.menuMenuManager.SwitchSlotItemsToGameplayMode();

        if (Singleton<TMLevel>.Instance.upgradeMenu.gameObject.activeSelf)
            Singleton<TMLevel>.Instance.upgradeMenu.gameObject.SetActive(false);

        Singleton<TMLevel>.Instance.ApplyUpgrades();

        this.Hide();
    }
}
