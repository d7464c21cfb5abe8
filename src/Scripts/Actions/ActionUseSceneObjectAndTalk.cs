/*
 * After the base scene-object use, shows the helper usable's textToSay in a bubble and removes it
 * after the action's "#duration" time.
 */
using UnityEngine;

public class ActionUseSceneObjectAndTalk : ActionUseSceneObject
{
    public override void Fire()
    {
        base.Fire();
        MovieSetHelperUsable msh = this.GetActionUsable() as MovieSetHelperUsable;
        if (msh.textToSay.Length > 0)
        {
            Bubble bubble = this.GetComponent<Bubble>();
            if (!(bool)bubble)
                bubble = this.gameObject.AddComponent<Bubble>();
            string desc = msh.textToSay;
            // Text that starts with '#' is a language key and is replaced by its localized string.
            // An empty textToSay never reaches this point because of the length check above.
            if (desc[0] == '#')
            {
                desc = Singleton<LangManager>.Instance[desc];
            }
            var shown = bubble.AddTextBubble(desc);
            float t = Utils.ToFloat(Singleton<BalanceSheet>.Instance.actionSheet[this.aData.id]["#duration"]);
            // The bubble is closed only if it is still the current one, so a newer bubble shown in
            // the meantime is left alone.
            Utils.DelayedCall(Singleton<TMLevel>.Instance, t, delegate { if (bubble.GetCurrentBubble() == shown) bubble.TryDestroyCurrentBubble(false); });
        }
    }
}
