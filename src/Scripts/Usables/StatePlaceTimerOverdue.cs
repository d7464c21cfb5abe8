/*
 * When an action fires, shows the slot item with the BURNED material and blocks mouse-move events
 * on the usable. This lasts for the sheet's #duration. When the time runs out, it hides the item,
 * lifts the block and sends OnTimeout.
 */
using UnityEngine;

public class StatePlaceTimerOverdue : UsableState
{
	private bool _isFired;
	private bool _isFinished;
	private bool _timeout;
	private float _timelapse;
	private float _duration;
	private string _itemId = string.Empty;
	private bool _itemReadyToPick;
	private SlotItem _slotItem;

	public override void OnActionFire(Action action)
	{
		StartCounting();
	}

	private void StartCounting()
	{
        _slotItem = GetComponent<Usable>().GetUsableSlotItem();
		_slotItem.spriteRenderer.enabled = true;
		_slotItem.spriteRenderer.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.BURNED];
		_duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);
		_isFired = true;
		GetComponent<Usable>().blockMouseMoveEvents = true;
	}

	public virtual void Timeout()
	{
		_isFired = false;
		_isFinished = true;
		_timeout = true;
		_itemReadyToPick = false;
		_slotItem.spriteRenderer.enabled = false;
		// Lifting the block here is what ends the blocking set in StartCounting.
		GetComponent<Usable>().blockMouseMoveEvents = false;
		Usable usable = GetComponent<Usable>();
		usable.SendFSMEvent("OnTimeout");
	}

	private void Update()
	{
		if (!_isFired)
		{
			return;
		}
		// A duration of zero or less ends the state on the first frame after firing.
		if (_duration > 0f && _timelapse < _duration)
		{
			_timelapse += Time.deltaTime;
		}
		else
		{
			Timeout();
		}
	}
}
