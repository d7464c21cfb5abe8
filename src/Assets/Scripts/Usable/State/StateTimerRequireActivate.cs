/*
 * State in which a usable waits to be activated before its timer runs. Start shows the slot item's
 * raw icon, hides the counter, stops child sprite animations and timer loop sounds, and disables
 * the item's collider once a gameplay or intro timeline starts. OnMouseUp picks the start-timer
 * action only while no controllable already holds an action for this usable and no activation is
 * under way. OnActionFire requires a matching inventory item and stock, consumes both, then sends
 * "OnService" to the state machine; OnActionComplete sends "OnService" again.
 */
using System.Linq;
using UnityEngine;

public class StateTimerRequireActivate : UsableState {
    private Stocker _stocker;
    private SlotItem _slotItem;

    
    /// <summary>
    /// Set once an activation is accepted in OnActionFire, so later clicks get the empty action
    /// instead of starting another timer.
    /// </summary>
    private bool _deviceChainInProgress;

    public StateTimerRequireActivate() {}

    public override void Start() {
        base.Start();
        // Ids starting with "restock" skip all slot-item and sound setup, leaving _slotItem unset.
        if (id.StartsWith("restock")) {
            return;
        }
        try {
            // Any exception, such as no "Counter" child existing, is swallowed so setup continues.
            Utils.FindChildIncludingDeactivated(transform, "Counter").gameObject.SetActive(false);
        } catch (System.Exception){
            
        }
        _slotItem = GetComponent<Usable>().GetUsableSlotItem();

        _slotItem.spriteRenderer.material = MaterialManager.Instance[MaterialManager.Mat.DEFAULT];
        Singleton<IconManager>.Instance.LoadSprite(_slotItem.spriteRenderer, string.Concat(_slotItem.itemId, "_raw"));
        // An id containing "Hide" keeps the icon loaded but invisible.
        _slotItem.spriteRenderer.enabled = !this.id.Contains("Hide");
        // The collider is only disabled when the right timeline starts; DisableSlotItemCollider
        // removes this handler after that.
        TMLevel.OnTimelineStart += DisableSlotItemCollider;
        if (TMStatics.debug) {
            try { 
                var collider= _slotItem.spriteRenderer.GetComponent<BoxCollider2D>();
                collider.enabled = false;
            }
            catch {
            }
        }
        
        foreach (var trans in this.GetComponentsInChildren<SlotSpriteChanger>())
        {
            trans.StopAnimation();
        }
        var usable = GetComponent<Usable>();
        // An empty loop name on the usable falls back to the default timer sound names.
        Singleton<SoundManager>.Instance.StopLoopingSound(usable.timerSoundLoop.Length > 0 ? usable.timerSoundLoop : "TimerCountingLoop");
        Singleton<SoundManager>.Instance.StopLoopingSound(usable.timerSoundReadyLoop.Length > 0 ? usable.timerSoundReadyLoop : "TimerReadyLoop");
    }

    public override void OnMouseUp() {
        //Look for a controllable that doesn't have an action for this usable
        if (FindObjectsOfType<Controllable>().Where(c => c.HasActionForUsable(GetComponent<Usable>())).FirstOrDefault() == null && !_deviceChainInProgress) {
            // Action entries are looked up by key in ActionManager's indexer.
            reActionData = Singleton<ActionManager>.Instance["controllableStartTimer"];
        } else {
            reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
        }
        base.OnMouseUp();
    }

    public override void OnActionFire(Action action) {

		var requiredItem = string.Empty;
	    var inventory = action.GetComponent<Inventory>();
	    // Stock is checked before the required item is removed, so an empty stocker leaves the
	    // inventory untouched.
	    if (RequireSlotItem.CheckOR(this, inventory.items, out requiredItem)) {
		    _stocker = GetComponent<Stocker>();
		    if (_stocker != null && _stocker.stockerCount <= 0) {
			    return;
		    }
		    if (!string.IsNullOrEmpty(requiredItem)) {
                inventory.RemoveItem(requiredItem);
		    }
	    } else {
		    // A failed item check only sets the actor's emote; no event is sent and the flag stays
		    // false.
		    action.aData.emot = @"no_no";
		    return;
	    }
		_stocker = GetComponent<Stocker>();
		if (_stocker != null) {
			if (_stocker.stockerCount > 0) {
				// Consumes one stock unit per accepted activation.
				_stocker.DecrementVal();
			} else {
			    return;
			}
		}
        _deviceChainInProgress = true;
        var usable = GetComponent<Usable>();
        usable.SendFSMEvent("OnService");
	}

	public override void OnActionComplete(Action action) {
        var usable = GetComponent<Usable>();
		usable.SendFSMEvent("OnService");
	}

    private void DisableSlotItemCollider(object sender, System.Collections.Hashtable args) {
        try
        {
            if (!args.ContainsKey("timelineType"))
            {
                return;
            }
            // The event value is compared by string, so any type other than Gameplay or Intro
            // keeps the subscription for a later start.
            if (args["timelineType"].ToString() == TMLevel.TimelineType.Gameplay.ToString() || args["timelineType"].ToString() == TMLevel.TimelineType.Intro.ToString())
            {
                try
                {
                    var collider= _slotItem.spriteRenderer.GetComponent<BoxCollider2D>();
                    collider.enabled = false;
                }
                catch
                {
                    
                }
                TMLevel.OnTimelineStart -= DisableSlotItemCollider;
            }
        }
        catch (System.Exception ex)
        {
            // Only reached by errors outside the inner try, such as reading args.
            Debug.LogError(ex.Message + ex.StackTrace);
        }        
    }
}
