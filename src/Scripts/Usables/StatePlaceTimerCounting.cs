/*
 * When an action fires, swaps the slot item's sprite to its "A" variant with the default material.
 * It then counts for the sheet's #duration, loading the A and B variants as time passes. On
 * timeout it restores the original sprite, sends OnTimeout and notifies the usable. Completing the
 * action sends OnService instead.
 */
using UnityEngine;

public class StatePlaceTimerCounting : UsableState
{
	private bool _isFired;
	private bool _isFinished;
	private bool _timeout;
	private float _timelapse;
	private float _duration;
	private int _soundId;
	private Sprite _sprite;
	private SlotItem _slotItem;
	private int _state;

	public override void OnActionFire(Action action)
	{
		_slotItem = GetComponent<Usable>().GetUsableSlotItem();
		_sprite = _slotItem.spriteRenderer.sprite;
		// The current name is used as is when it already ends in "A"; otherwise "A" is appended.
		// For example, "Pot" becomes "PotA".
		Singleton<IconManager>.Instance.LoadSprite(_slotItem.spriteRenderer, _sprite.name.EndsWith("A") ? _sprite.name : _sprite.name + "A");
		_slotItem.spriteRenderer.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
		Utils.WaitFrame(this, delegate
		{
			_slotItem.spriteRenderer.enabled = true;
		});
		StartCounting();
	}

	public override void OnActionComplete(Action action)
	{
		GetComponent<Usable>().SendFSMEvent("OnService");
	}

	private void Update()
	{
		if (!_isFired)
		{
			return;
		}
		// A duration of zero or less goes straight to Timeout on the first frame after firing.
		if (_duration > 0f && _timelapse < _duration)
		{
			_timelapse += Time.deltaTime;
			// These thresholds are absolute seconds, not fractions of the duration. _state ensures
			// each sprite swap happens only once.
			if (_timelapse > 0.33f && _state == 0)
			{
				Singleton<IconManager>.Instance.LoadSprite(_slotItem.spriteRenderer, _sprite.name + "A");
				_state++;
			}
			if (_timelapse > 0.66f && _state == 1)
			{
				Singleton<IconManager>.Instance.LoadSprite(_slotItem.spriteRenderer, _sprite.name + "B");
				_state++;
			}
		}
		else
		{
			Timeout();
		}
	}

	private void StartCounting()
	{
		_duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);
		_isFired = true;
	}

	public virtual void Timeout()
	{
		_isFired = false;
		_isFinished = true;
		_timeout = true;
		// Restores the sprite captured in OnActionFire, before any of the variants were loaded.
		_slotItem.spriteRenderer.sprite = _sprite;
		Usable usable = GetComponent<Usable>();
		usable.SendFSMEvent("OnTimeout");
		usable.OnStateFire(this);
	}
}
