/*
 * Shows a localized text bubble tied to the level's side objective. For the playable character,
 * Init blocks the action's usable and removes later chain entries with the same action id, and
 * Fire queues a listen action. For other characters, the text key gets the next side-objective
 * counter appended. Timeout reports completion to the usable only for the playable character.
 */
using UnityEngine;
using System;

internal class ActionTextBubble : Action
{
    #region implemented abstract members of Action

    public override void Fire()
    {
        Bubble bubble = this.GetComponent<Bubble>();
        if (!(bool)bubble)
        {
            bubble = this.gameObject.AddComponent<Bubble>();
        }
        Sheet sheet = Singleton<TMLevel>.Instance["SideObjective"];
        string text = "TextBubble" + Singleton<TMLevel>.Instance.LevelName;
        int num = 0;
        if (this.GetComponent<Character>().name == Singleton<TMLevel>.Instance.playableCharacter)
        {
            // Inserting at index 1 places the listen action right behind the entry at index 0.
            this.GetComponent<Controllable>().InsertToChain(1, this.GetActionUsable(), new ActionData(Singleton<BalanceSheet>.Instance.actionSheet["actionObjectiveQuestionListen"], false));
        }
        else
        {
            // Key example: for a level named "L1" with counter 2, the key becomes "TextBubbleL13".
            // For the playable character, num stays 0 and no suffix is added.
            num = Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.counter + 1;
        }
        text = Singleton<LangManager>.Instance[text + ((num <= 0) ? string.Empty : num.ToString())];
        bubble.AddTextBubble(text);
        // The bubble is set to close after the action's duration.
        bubble.TryDestroyBubbleDelayed(Utils.ToFloat(this.aData.duration));
        base.Fire();
    }

    public override void Timeout()
    {
        base.Timeout();
        if (this.GetComponent<Character>().name == Singleton<TMLevel>.Instance.playableCharacter)
        {
            this.targetUsable.OnActionComplete(this);
        }
    }

    public override void Init(ActionData aData)
    {
        // Only objects without a Controllable have their emot replaced with the side-objective
        // item, and only when that item is not empty.
        if (!(bool)this.GetComponent<Controllable>() && Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.item != string.Empty)
        {
            aData.emot = Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.item;
        }
        base.Init(aData);
        if (this.GetComponent<Character>().name == Singleton<TMLevel>.Instance.playableCharacter)
        {
            this.GetActionUsable().isBlocked = true;
            var actionChain = this.GetComponent<Controllable>()._actionChain;
            var toDelete = new System.Collections.Generic.List<int>();
            // The loop starts at 1 so the entry at index 0 is kept. Indexes are removed from last
            // to first so that each removal does not shift the indexes still waiting to be
            // removed.
            for (int i = 1; i < actionChain.Count; ++i)
            {
                if (actionChain[i].actionData.id == aData.id)
                {
                    toDelete.Add(i);
                }
            }
            for (int i = toDelete.Count - 1; i >= 0; --i)
            {
                actionChain.RemoveAt(toDelete[i]);
            }
            this.GetComponent<Controllable>()._actionChain = actionChain;
        }
    }

    #endregion
}
