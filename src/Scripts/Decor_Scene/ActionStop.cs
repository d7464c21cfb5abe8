/*
 * Shows a localized text bubble while the action runs. On completion, it removes the bubble and
 * tries to service the target's current fired action. It then removes every chain entry for the
 * same target from the Controllable except the first.
 */
using UnityEngine;

public class ActionStop : Action
{
	public override void Fire()
	{
		Bubble b = GetComponent<Bubble>();
		
		if (b == null)
		{
			b = gameObject.AddComponent<Bubble>();
		}
		this.bubble = b.AddTextBubble(Singleton<LangManager>.Instance["TextBubble1_8"]);

		base.Fire();
	}

    public override void OnComplete()
    {
        Bubble b = GetComponent<Bubble>();
        if(b)
        {
            b.TryDestroyCurrentBubble(false);
        }

        // Any exception is swallowed, including one from having no current fired action, so
        // completion always continues.
        try
        {
            targetUsable.GetCurrentFiredAction().TryService();
        }
        catch { }

        Controllable _char = GetComponent<Controllable>();
        if(_char)
        {
            System.Collections.Generic.List<Controllable.ActionChainElement> remList =
                new System.Collections.Generic.List<Controllable.ActionChainElement>();
            foreach(Controllable.ActionChainElement aCE in _char._actionChain)
            {
                if(aCE.targetUsable == targetUsable)
                {
                    remList.Add(aCE);
                }
            }
            // Dropping the first match from the removal list keeps that entry in the chain.
            if(remList.Count > 0)
            {
                remList.RemoveAt(0);
            }
            foreach (Controllable.ActionChainElement r in remList)
            {
                _char._actionChain.Remove(r);
            }
        }

        base.OnComplete();
    }
}
