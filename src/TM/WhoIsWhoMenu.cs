/*
 * Closes the scrolling menu by unloading the WhoIsWho scene once the overlay is shown, and sends
 * the back button down the same path.
 */
using UnityEngine;

public class WhoIsWhoMenu : ScrollingMenuInfinite
{
    public override void OnComplete()
    {
        // Nothing happens while the overlay is already up or a menu state change is under way.
        if (TMUIManager.Instance.GetMenu<Overlay>().gameObject.activeInHierarchy)
        {
            return;
        }

        if (BaseMenu._changingState)
        {
            return;
        }

        BaseMenu._changingState = true;

        TMUIManager.Instance.OnOverlayShow(() =>
        {
            Singleton<BaseSceneManager>.Instance.UnloadLevel("WhoIsWho");
        });

        base.OnComplete();
    }

    public override void BackButtonHandler()
    {
        OnComplete();
    }


}
