/*
 * Counting phase of a timer usable: after configuring the base StateTimer, it shows the slot item,
 * starts child sprite animations and the usable's counting sounds or the defaults, and swaps in
 * stage sprites as time passes. Usables whose id starts with restock skip all of that.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateTimerCounting : StateTimer {
    private int _soundId;

    public StateTimerCounting() {}

	public override void Start () {
		Init(MaterialManager.Mat.DEFAULT, true, "_raw", 0f, 3f);
		base.Start();
		if (id.StartsWith("restock")) {
			return;
		}
		_slotItem.spriteRenderer.enabled = true;
		PrepareSpriteStates();
        foreach (var trans in this.GetComponentsInChildren<SlotSpriteChanger>())
        {
            trans.StartAnimation();
        }
        var usable = GetComponent<Usable>();
        Singleton<SoundManager>.Instance.TryPlayLoopingSound(usable.timerSoundLoop.Length > 0 ? usable.timerSoundLoop : "TimerCountingLoop",out _soundId);
        Singleton<SoundManager>.Instance.TryPlaySound(usable.timerSoundNormal.Length > 0 ? usable.timerSoundNormal : "TimerCounting");
    }

    private int _stagesCount;
	private float _nextChange;
	private int currentStage = 0;

	private Queue<float> _spriteChangeQueue = new Queue<float>();

	private void PrepareSpriteStates() {
		_stagesCount = _slotItem.stagesCount;
		if (_stagesCount > 0) {
			// Stages split the duration evenly, with one extra slice at the end: 3 stages over 8
			// seconds change at 2, 4 and 6 seconds.
			float spriteStageDuration = _duration / (_stagesCount + 1);
			for (int i = 0; i < _stagesCount; i++) {
				float changeTime = (i + 1) * spriteStageDuration;
				_spriteChangeQueue.Enqueue(changeTime);
			}
			_nextChange = _spriteChangeQueue.Dequeue();
		}
	}

	protected override void Stop() {
		//Until now, we don't stop the counting. 
	}

	protected override void Update() {
		base.Update();
		// Restock states never prepare stages, so they skip sprite changes.
		if (_stagesCount == 0) {
			return;
		}
		TryChangeSprite();
	}

	private void TryChangeSprite() {
		// At most one stage changes per frame, and the next time is dequeued only while stages
		// remain.
		if (_timelapse > _nextChange) {
			currentStage += 1;
			Singleton<IconManager>.Instance.LoadSprite(_slotItem.spriteRenderer, _slotItem.itemId + "_stage" + currentStage);
			_stagesCount--;
			if (_stagesCount > 0) {
				_nextChange = _spriteChangeQueue.Dequeue();
			}
		}
	}
}
