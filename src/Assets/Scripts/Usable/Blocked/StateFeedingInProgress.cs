/*
 * Runs a timed wait on a usable: Start reads "#duration" from the balance sheet, plays a sound,
 * fills the image bubble over that time and enables the collider, then schedules a timeout of the
 * current fired action. A click before the delay ends cancels the timeout and closes the bubble.
 * Destruction disables the collider. Pointer enter and exit go to the acting character.
 */
using UnityEngine;

public class StateFeedingInProgress : UsableState 
{
		private ImageBubble _imageBubble;
		private bool _isOn;
		private Usable _usable;

		public override void Start()
		{
				base.Start();

				float duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);

				Singleton<SoundManager>.Instance.TryPlaySound("actionRequireItem");
				
				_imageBubble = GetComponent<Usable>().imageBubble;
				if(_imageBubble)
						_imageBubble.CallFillBubble(this, duration);
				
				_isOn = true;
				_usable = GetComponent<Usable>();
				Utils.DelayedCall(_usable, duration, () =>
				{		
						// OnMouseUp clears _isOn, so a click before the delay ends cancels the
						// timeout.
						if(_isOn == false)
								return;

						// The delayed call is owned by _usable and can run after this state was
						// removed, so the timeout only fires while this state is still on the
						// object.
						if(GetComponent<StateFeedingInProgress>())
								_usable.GetCurrentFiredAction().Timeout();
				}, false);

				GetComponent<Collider2D>().enabled = true;
		}

		public override void OnMouseUp()
		{	
				_isOn = false;
				if(_imageBubble)
						_imageBubble.CloseBubble(true);

				base.OnMouseUp();
		}

		public void OnMouseEnter()
		{
				_usable.GetCurrentFiredAction().GetComponent<Character>().OnMouseEnter();
		}

		public void OnMouseExit()
		{
				_usable.GetCurrentFiredAction().GetComponent<Character>().OnMouseExit();
		}

		public void OnDestroy()
		{
				GetComponent<Collider2D>().enabled = false;

				if(_imageBubble)
						_imageBubble.CloseBubble(true);
		}

}
