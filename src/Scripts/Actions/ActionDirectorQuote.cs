/*
 * Director speaks a localized quote, keyed by the action's item, in a text bubble on Fire. On
 * completion it removes the bubble and sets satisfaction to 100 when the character has a
 * Satisfaction component.
 */
using UnityEngine;

public class ActionDirectorQuote : ActionEmpty
{
    #region implemented abstract members of Action

    public override void Fire()
    {
        base.Fire();
        Bubble bubble = this.GetComponent<Bubble>();
        if (!(bool)bubble)
            bubble = this.gameObject.AddComponent<Bubble>();
        bubble.AddTextBubble(Singleton<LangManager>.Instance[aData.item]);
    }

    public override void OnComplete()
    {
        Bubble bubble = this.GetComponent<Bubble>();
        if (!(bool)bubble)
            bubble = this.gameObject.AddComponent<Bubble>();
        bubble.TryDestroyCurrentBubble(true);
        Satisfaction sat = this.GetComponent<Satisfaction>();
        if((bool)sat)
            sat.SatisfactionLevel = 100;
        base.OnComplete();
    }

    #endregion
    
}
