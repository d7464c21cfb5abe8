/*
 * Moves the item in a source usable's slot onto the usable its TargetObject points to. Fire only
 * sets the emote to "no_no" when the source's Stocker is empty or the target lacks
 * StatePlaceTimerRequireActivate. OnComplete repeats both checks. If they pass, it spends one
 * stock, copies the slot sprite to the target, launches a flying-image animation and notifies the
 * target.
 */
using UnityEngine;

public class ActionPlaceItem : Action
{
	public override void Fire()
	{
		Usable target = targetUsable.GetComponent<TargetObject>().target.GetComponent<Usable>();
		Stocker _stocker = targetUsable.GetComponent<Stocker>();

		// A Stocker is optional; without one the emote is left alone and OnComplete places the
		// item without decrementing anything.
		if(_stocker != null && _stocker.stockerCount == 0)
		{
			aData.emot  = "no_no";
		}

		if(! target.GetComponent<StatePlaceTimerRequireActivate>())
		{
			aData.emot  = "no_no";
		}

		base.Fire();
	}
	public override void OnComplete()
	{
		if(targetUsable == null)
		{
		}
		if(targetUsable.GetComponent<TargetObject>() == null)
		{
		}

		Stocker _stocker = targetUsable.GetComponent<Stocker>();
		// The checks are repeated at completion. On failure the base completion still runs, so the
		// action ends without placing anything.
		if(_stocker != null && _stocker.stockerCount == 0)
		{
			base.OnComplete();

			return;
		}

		Usable target = targetUsable.GetComponent<TargetObject>().target.GetComponent<Usable>();
		if(! target.GetComponent<StatePlaceTimerRequireActivate>())
		{
			base.OnComplete();

			return;
		}

		if(_stocker != null)
		{
			_stocker.DecrementVal(1);
		}

		// The sprite and item id are read from the slot before UsableState.PickItem is called on
		// the source.
		target.basicSprite = targetUsable.GetUsableSlotItem().spriteRenderer.sprite;
		string _itemId = targetUsable.GetUsableSlotItem().itemId;

		if(targetUsable.GetComponent<UsableState>())
		{
			targetUsable.GetComponent<UsableState>().PickItem();
		}

		GameObject _object = Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject;
		_object.GetComponent<ImageMover>().Launch(targetUsable.gameObject, target.gameObject, _itemId, true);
		target.OnActionFire(this);
		base.OnComplete();
	}
}
