/*
 * Puts a usable into its destroyed look. It hides the NPC node, forces its bubble, hides every
 * enabled sprite and activates the children named "Destroyed". Each change is recorded in a new
 * DestroyedObjects component. The forced bubble is dropped again when an action fires on the
 * usable.
 */
using UnityEngine;

public class StateDestroyed : StateProgressBarRequireActivate
{
    public override void Start()
    {
        var usable = GetComponent<Usable>();
        usable.nodeNPC.gameObject.SetActive(false);
        usable.forceBubble = true;

        // The base Start runs after the NPC node is hidden and the bubble is forced, so it sees
        // both settings.
        base.Start();

        var destroyedObjects = gameObject.AddComponent<DestroyedObjects>();
        destroyedObjects.disabledGOs.Add(usable.nodeNPC.gameObject);

        // Disable Intact
        var tempSRs = GetComponentsInChildren<SpriteRenderer>();
        foreach (var tempSR in tempSRs)
        {
            // Only renderers that were visible are recorded, so undoing the change won't turn on
            // sprites that were already off.
            if (tempSR.enabled)
            {
                destroyedObjects.disabledSRs.Add(tempSR);
            }
            tempSR.enabled = false;
        }

        // Deactivated children are searched too, because the destroyed art can start inactive.
        var destroyedObjs = Utils.FindChildrenIncludingDeactivated(transform, "Destroyed");

        // Enable Destroyed
        foreach (var child in destroyedObjs)
        {
            child.gameObject.SetActive(true);
            destroyedObjects.enabledGOs.Add(child.gameObject);

            // This loop runs after the intact sprites are hidden, so sprites under "Destroyed" end
            // up visible even if the first loop turned them off.
            tempSRs = child.GetComponentsInChildren<SpriteRenderer>();
            foreach (var tempSR in tempSRs)
            {
                if (!tempSR.enabled)
                {
                    destroyedObjects.enabledSRs.Add(tempSR);
                }
                tempSR.enabled = true;
            }
        }

        PlayAnimation();
    }

    public override void OnActionFire(Action action)
    {
        var usable = GetComponent<Usable>();
        usable.forceBubble = false;
        base.OnActionFire(action);
    }

    private void PlayAnimation()
    {
    }
}
