/*
 * Shows or hides the current HUD over the action's duration, then destroys this action component
 * once that time has passed.
 */
using UnityEngine;

class ActionFadeHud : Action
{
    public override void Fire()
    {
        base.Fire();

        Engine.TM.UI.HUD hud = GameObject.Find("HUD").GetComponent<Engine.TM.UI.HUD>();
        // Stops early if no HUD component is found or the text is neither "show" nor "hide"; base
        // Fire has already run by then.
        if (!hud || aData.text != "show" && aData.text != "hide")
        {
            return;
        }

        hud.GetCurrentHudType().ToggleHUD((aData.text == "show"), Utils.ToFloat(aData.duration));
        
        Utils.DelayedCall(this, Utils.ToFloat(aData.duration), delegate() {
            GameObject.Destroy(this);
        });
    }
}
