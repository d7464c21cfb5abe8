/*
 * A timed waiting state for a usable object. On start it reads the wait duration from the balance
 * sheet, starts the image bubble filling and, without an NPC node, plays the ringing animation.
 * Update adds up elapsed time until a taken click stops it, then times out through the NPC's
 * action or the "OnTimeout" event.
 */
using UnityEngine;

internal class StateUsableWaiting : UsableState {

    private ImageBubble _bubble;
    private Usable _usable;
    private float _timer = 0;
    private bool _stopTimer;

	public StateUsableWaiting() { }

	public override void Start() {

		// A blocked usable times out at once, and this state removes itself before base.Start
		// runs.
		if (GetComponent<Usable>() != null && GetComponent<Usable>().isBlocked) {
			GetComponent<Usable>().SendFSMEvent("OnTimeout");
			Destroy(this);
			return;
		}

        base.Start();
        _usable = GetComponent<Usable>();

	    if (_usable == null)
        {
            // Without a Usable on this object, the target is found by name through the click
            // action's "#item" entry.
            _usable = GameObject.Find(Singleton<BalanceSheet>.Instance.actionSheet[Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#onClickAction"]]["#item"]).GetComponent<Usable>();
        }
        if (_usable.nodeNPC == null)
        {
            _usable.GetComponent<Animator>().Play("phone_ring");
        }
        duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);

        _bubble = _usable.imageBubble;
        _bubble.CallFillBubble(this, duration);
    }

    public override void OnMouseUp()
    {
        base.OnMouseUp();
        if (reActionData == null) // the click was not taken: paused, blocked or out of gameplay
            return;
        _bubble.StopFill();
        
        // Halts Update's countdown so a taken click cannot also time out.
        _stopTimer = true;
    }

    public void Update()
    {
        if (_stopTimer)
        {
            return;
        }
        _timer += Time.deltaTime;
        if (_timer > duration)
        {
            if (_usable.nodeNPC)
            {
                _usable.nodeNPC.Character.GetActiveComponent<Action>().Timeout();
            }
            else
            {
                _usable.GetComponent<Animator>().Play("phone_shown");
                OnTimeoutEvent();               
                GetComponent<Usable>().SendFSMEvent("OnTimeout");
            }
        }
    }

	public override void OnActionComplete(Action action) {
        if(_usable.nodeNPC != null)
        {
            var npcAction = _usable.nodeNPC.Character.GetActiveComponent<Action>();
            // The NPC's service runs 0.1 seconds later, scheduled on the usable.
            Utils.DelayedCall(_usable, 0.1f, () => npcAction.Service());
        }
		base.OnActionComplete(action);
	}

    void OnDestroy()
    {
        if (_bubble != null)
        {
            _bubble.CloseBubble(false);
        }
        if(_usable != null && _usable.nodeNPC == null)
        {
            _usable.GetComponent<Animator>().Play("phone_shown");
        }
    }

}
