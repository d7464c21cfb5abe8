/*
 * Ready phase of a timer usable: the item waits to be picked while ready sounds play. The first
 * valid click chooses a pick action for the item, later clicks choose an empty one, and
 * base.OnMouseUp takes over. Picking, timeout and stop all end both the ready and counting loops.
 * With a nonzero auto-stock upgrade, the item goes straight to the target stocker instead.
 */
using UnityEngine;

public class StateTimerOfferItem : StateTimer {
    private bool _itemReadyToPick = true;
	private bool _blinkEnded;
    private Usable _myUsable;

    public StateTimerOfferItem() {}

	public override void OnMouseUp() {
    	// Clicks outside gameplay or while paused do nothing.
    	if (TMLevel.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay || TMLevel.Instance.isPaused) { 
        	return;
    	} 
        if (_itemReadyToPick) {
			_itemReadyToPick = false;
			if (_slotItem != null) {
				// Without a slot item, the previously held _itemId is reused.
				_itemId = _slotItem.itemId;
			}
			var autoStocker = GetComponent<Stocker>();
			// Timed stockers, compounds and plain items each map to their own action data.
			if (autoStocker && autoStocker.timedStocker) {			
				reActionData = Singleton<ActionManager>.Instance["controllablePickStocker"];
			} else {
				if (Singleton<BalanceSheet>.Instance.compounds.Contains(_itemId)) 
					reActionData = Singleton<ActionManager>.Instance["controllablePickCompound"];
				else
					reActionData = Singleton<ActionManager>.Instance["controllablePickItem"];
			}
			_isFired = false;
			reActionData.item = _itemId;
		} else {
			reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
		}
		var completeSpriteParticles = GetComponentInChildren<ParticleSystem>();
		if (completeSpriteParticles) {
			completeSpriteParticles.Stop();
		}
        StopSound();
        base.OnMouseUp();
	}

	public override void Start() {
	    _myUsable = GetComponent<Usable>();

        int id;
        Singleton<SoundManager>.Instance.TryPlayLoopingSound(_myUsable.timerSoundReadyLoop.Length > 0 ? _myUsable.timerSoundReadyLoop : "TimerReadyLoop",out id);
        Singleton<SoundManager>.Instance.TryPlaySound("TimerReady");

        Init(MaterialManager.Mat.DEFAULT, true, string.Empty, 1f);
		if (_counter == null) {
			// Without a counter the ready material shows, and Update switches back to the default
			// material later.
			_material = MaterialManager.Mat.READY;
		}
		base.Start();
		var upgradeBonusAutoStock = GetComponent<UpgradeBonusAutoStock>();
		if (upgradeBonusAutoStock && upgradeBonusAutoStock.GetBonus() != 0) {
			AutoStock();
		}
    }

	public override void OnActionFire(Action action) {
	}

	private void AutoStock() {
		// Assumes a Stocker with a target; otherwise these lines throw.
		var targetStocker = GetComponent<Stocker>().targetStocker;
        targetStocker.IncrementVal();
		var movingImageObj = (GameObject)Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject)));
		movingImageObj.GetComponent<ImageMover>().Launch(this.gameObject, targetStocker.gameObject, targetStocker.GetComponent<Usable>().GetUsableSlotItem().itemId, true);
		// Sends OnService right away, the same event PickItem sends.
		_usable.SendFSMEvent("OnService");
	}

    public override void Timeout()
    {
        base.Timeout();
		StopSound();
	}

	public override void PickItem() {
		_usable.SendFSMEvent("OnService");
		StopSound();
	}

	protected override void Update(){
		base.Update();
		if (_counter == null) {
			if (!_blinkEnded) {
				// The ready material lasts 30% of the duration, so 3 seconds of a 10-second timer.
				if (_timelapse >= _duration * 0.3f) {
					 _blinkEnded = true;
				    _slotItem.spriteRenderer.material = MaterialManager.Instance[MaterialManager.Mat.DEFAULT];
				}                
			}
		}
	}

	protected override void Stop() {
		base.Stop();
        StopSound();
	}

    private void StopSound()
    {
        // Also stops the counting loop, which StateTimerCounting starts.
        Singleton<SoundManager>.Instance.StopLoopingSound(_myUsable.timerSoundReadyLoop.Length > 0 ? _myUsable.timerSoundReadyLoop : "TimerReadyLoop");
        Singleton<SoundManager>.Instance.StopLoopingSound(_myUsable.timerSoundLoop.Length > 0 ? _myUsable.timerSoundLoop : "TimerCountingLoop");
    }
}
