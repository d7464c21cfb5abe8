/*
 * Completes a crew member's use of a movie-set helper object. It prunes repeated chain entries for
 * the helper and delivers the helper's name as an item to the director in the linked director's
 * chair. Once nothing is left to deliver, it lets the director try to be served.
 */
using UnityEngine;
using System.Linq;

public class ActionUseSceneObject : ActionEmpty
{
    public override void OnComplete()
    {
        MovieSetHelperUsable msh = this.GetActionUsable() as MovieSetHelperUsable;
        var controllable = base.GetComponent<Controllable>();
        var toDelete = new System.Collections.Generic.List<Controllable.ActionChainElement>();
        // The first chain element for this helper is kept, and the rest are removed.
        toDelete.AddRange(controllable._actionChain.Where(aCE => aCE.targetUsable == msh));
        if (toDelete.Count > 0)
        {
            toDelete.RemoveAt(0);
        }
        foreach (Controllable.ActionChainElement aCE in toDelete)
        {
            controllable._actionChain.Remove(aCE);
        }

        var character = msh.directorsChairUsable.nodeNPC.Character;
        ActionDirector director = null;
        if (character != null)
        {
            director = character.GetComponent<ActionDirector>();
        }
        // Delivery happens only while the helper's object name is still in the director's
        // remaining list.
        if (director != null && director.recentRequireItemList.Contains(msh.name))
        {
            director.DeliverRequireItem(msh.name);
            director.UpdateBubble();
            Singleton<SoundManager>.Instance.TryPlaySound("ActionDeliverItem", 0f);
            // TryService runs once the last requested item has been delivered.
            if (director.recentRequireItemList.Count <= 0)
            {
                director.TryService();
            }
        }
        
		if (msh != null)
		{
			msh.OnActionComplete(this);
		}
        base.OnComplete();
    }
}
