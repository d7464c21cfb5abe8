/*
 * Director action aimed at a usable. Fire notifies the target through OnActionService and adds a
 * localized text bubble chosen by the type of the target's UsableState. OnComplete prunes repeated
 * chain entries for the same target, clears the bubble and moves the character half a unit right.
 */
using System;
using System.Linq;
using UnityEngine;

public class ActionDirect : ActionEmpty {

    #region implemented abstract members of Action

    public override void Fire()
    {
        base.Fire();
        this.targetUsable.OnActionService(this);
        var UsableState = this.targetUsable.GetComponent<global::UsableState>();
        if (UsableState is StateBreak)
        {
            Bubble bubble = this.GetComponent<Bubble>();
            // A Bubble component is added on demand when the character has none, and every state
            // branch repeats this.
            if (!(bool)bubble)
                bubble = this.gameObject.AddComponent<Bubble>();
            bubble.AddTextBubble(Singleton<LangManager>.Instance["scene_directorCut"]);
        }
        if (UsableState is StateSetRequireActors)
        {
            Bubble bubble = this.GetComponent<Bubble>();
            if (!(bool)bubble)
                bubble = this.gameObject.AddComponent<Bubble>();
            bubble.AddTextBubble(Singleton<LangManager>.Instance["scene_directorCallActors"]);
        }
        if (UsableState is StatePlayingScene)
        {
            Bubble bubble = this.GetComponent<Bubble>();
            if (!(bool)bubble)
                bubble = this.gameObject.AddComponent<Bubble>();
            bubble.AddTextBubble(Singleton<LangManager>.Instance["scene_directorAction"]);
        }
        if (UsableState is StateTimed)
        {
            Bubble bubble = this.GetComponent<Bubble>();
            if (!(bool)bubble)
                bubble = this.gameObject.AddComponent<Bubble>();
            // For timed states the text is the side-objective description. The #id of the sheet's
            // first key is the prefix, and keys prefix_LevelName_n are tried from counter+1 down
            // to 1.
            Sheet sheet = Singleton<TMLevel>.Instance["SideObjective"];
            string text = sheet[sheet.Keys.First()]["#id"];
            int i = Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.counter + 1;
            for (var j = i; j > 0; j--)
            {
                var desctext = Singleton<LangManager>.Instance[text + "_" + Singleton<TMLevel>.Instance.LevelName + "_" + j.ToString()];
                // A result starting with '!' counts as not found. With counter 1, _2 is tried and
                // then _1, and if neither resolves the bubble shows the raw prefix.
                if (desctext[0] != '!')
                {
                    text = desctext;
                    break;
                }

            }
            bubble.AddTextBubble(text);
        }
    }

    public override void OnComplete()
    {
        var controllable = base.GetComponent<Controllable>();
        var toDelete = new System.Collections.Generic.List<Controllable.ActionChainElement>();
        // Every chain element aimed at this usable is collected. The first is then dropped from
        // the deletion list, so only later duplicates leave the chain.
        toDelete.AddRange(controllable._actionChain.Where(aCE => aCE.targetUsable == targetUsable));
        if (toDelete.Count > 0)
        {
            toDelete.RemoveAt(0);
        }
        foreach (Controllable.ActionChainElement aCE in toDelete)
        {
            controllable._actionChain.Remove(aCE);
        }
        Bubble bubble = this.GetComponent<Bubble>();
        if (!(bool)bubble)
            bubble = this.gameObject.AddComponent<Bubble>();
        bubble.TryDestroyCurrentBubble(true);
        base.transform.position += Vector3.right * 0.5f;
        base.OnComplete();
    }
    #endregion
    

}
