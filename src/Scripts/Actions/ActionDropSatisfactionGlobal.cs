/*
 * Global alert that hides every image bubble under the BubbleCanvas, inactive ones included. It
 * calls DropSatisfaction on every action that uses satisfaction and shows a double exclamation on
 * its own usable's bubble. OnComplete restores the bubbles' opacity and calls DropSatisfaction
 * again.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class ActionDropSatisfactionGlobal : Action
{
    /// <summary>
    /// Bubbles hidden on Fire, kept so OnComplete can make them visible again.
    /// </summary>
    private List<ImageBubble> activeBubbles = new List<ImageBubble>();

    public override void Fire()
    {
        var usages = GameObject.FindObjectsOfType<Action>().Where(a => a.aData.usessatisfaction != string.Empty);
        activeBubbles.AddRange(Utils.FindObjectsInchildrenOfTypeIncludingDeactivated<ImageBubble>(FindObjectOfType<BubbleCanvas>().transform));
        foreach (var ab in activeBubbles)
        {
            try
            {
                // Bubbles without a CanvasGroup throw here and are skipped.
                ab.GetComponent<CanvasGroup>().alpha = 0f;
            }
            catch { }
        }
        foreach (var u in usages)
        {
            u.DropSatisfaction();
        }
        var l = new List<string>();
        l.Add("exclamation");
        l.Add("exclamation");
        this.GetActionUsable().imageBubble.CallBubble(this, l, true);
        // Makes this bubble fully opaque again in case the loop above hid it too.
        this.GetActionUsable().imageBubble.GetComponent<CanvasGroup>().alpha = 1f;
        base.Fire();
    }

    public override void OnComplete()
    {
        // The list is queried again, so actions that appeared since Fire are included in the
        // second DropSatisfaction pass.
        var usages = GameObject.FindObjectsOfType<Action>().Where(a => a.aData.usessatisfaction != string.Empty);

        foreach (var ab in activeBubbles)
        {
            try
            {
                ab.GetComponent<CanvasGroup>().alpha = 1f;
            }
            catch { }
        }
        foreach (var u in usages)
        {
            u.DropSatisfaction();
        }
        this.GetActionUsable().imageBubble.CloseBubble(true);
        base.OnComplete();
    }
}
