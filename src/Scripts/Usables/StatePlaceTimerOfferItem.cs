/*
 * Offers the slot's item for pickup for a limited time. Start begins counting the sheet's
 * #duration and shows the sprite with the READY material, which switches to DEFAULT at 30% of the
 * duration. A click while the item is ready picks a stocker, compound or plain item action.
 * Completing that action hides the sprite and sends OnService, while running out of time sends
 * OnTimeout.
 */
using UnityEngine;

public class StatePlaceTimerOfferItem : UsableState
{
	private bool _isFired;
	private bool _isFinished;
	private bool _timeout;
	private float _timelapse;
	private float _duration;
	private string _itemId = string.Empty;
	private bool _itemReadyToPick;
	private SlotItem _slotItem;
	private Usable _usable;
	private bool _blinkEnded;

    public override void OnMouseUp()
	{
		// A click consumes the readiness and clears _isFired, so the timer stops and cannot time
		// out while the pick is under way.
		if (_itemReadyToPick)
		{
			_itemReadyToPick = false;
			if (_slotItem != null)
			{
				_itemId = _slotItem.itemId;
			}
			if (GetComponent<TargetObject>() != null)
			{
				reActionData = Singleton<ActionManager>.Instance["controllablePickStocker"];
			}
			else
			{
				if (Singleton<BalanceSheet>.Instance.compounds.Contains(_itemId))
				{
					reActionData = Singleton<ActionManager>.Instance["controllablePickCompound"];
				}
				else
				{
					reActionData = Singleton<ActionManager>.Instance["controllablePickItem"];
				}
				// The item id is attached only to compound and plain pick actions, not to the
				// stocker pick.
				reActionData.item = _itemId;
			}
			_isFired = false;
		}
		else
		{
			reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
		}
		base.OnMouseUp();
	}
	public override void Start()
	{
		base.Start();
		StartCounting();
	}
	public override void OnActionFire(Action action)
	{
	}
	public override void OnActionComplete(Action action)
	{
		base.OnActionService(action);
        PickItem();
	}

	private void StartCounting()
	{
		_usable = GetComponent<Usable>();
		_duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);
		_isFired = true;
		_itemReadyToPick = true;
		_slotItem = GetComponent<Usable>().GetUsableSlotItem();
		_slotItem.spriteRenderer.enabled = true;
		_slotItem.spriteRenderer.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.READY];
	}

	public virtual void TimeIsOver()
	{
		_isFired = false;
		_isFinished = true;
		_timeout = true;
		_itemReadyToPick = false;
		Usable usable = GetComponent<Usable>();
		usable.SendFSMEvent("OnTimeout");
		usable.OnStateFire(this);
	}

	public override void PickItem()
	{
		_slotItem.spriteRenderer.enabled = false;
		Usable usable = GetComponent<Usable>();
		usable.SendFSMEvent("OnService");
	}

	private void Update()
	{
		// With a Spill or Burn bonus, counting stops once half the duration has passed. After
		// that, Update never reaches TimeIsOver; for example, with a 10 s duration the timer
		// freezes at 5 s.
		if (_usable.GetUsableSlotItem().ContainsBonus("Spill") || _usable.GetUsableSlotItem().ContainsBonus("Burn"))
		{
			if (_timelapse >= _duration*0.5f)
			{
				_isFired = false;
			}
		}
		// This check runs even when the timer is stopped. With a 10 s duration, the material
		// changes at 3 s.
		if (!_blinkEnded && _timelapse >= _duration*0.3f)
		{
			_blinkEnded = true;
			_slotItem.spriteRenderer.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
		}
		if (!_isFired)
		{
			return;
		}
		// A zero duration calls TimeIsOver on the first frame.
		if (_duration > 0f && _timelapse < _duration)
		{
			_timelapse += Time.deltaTime;
		}
		else
		{
			TimeIsOver();
		}
	}
}
