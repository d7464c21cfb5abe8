/*
 * Base component for a usable's states. Start raises the start event. Each action callback sends a
 * matching FSM event to the sibling Usable. A click raises OnUsableClick and then, unless blocked,
 * paused, outside gameplay or on a StateNonPlayer object, adds an action to the usable's chain.
 * All static events receive this state and its shared _hash, which each event helper clears and
 * refills with the game object's name first.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// State required by the usable in order to function.
/// </summary>
public delegate void UsableStateGenericEvHandler(UsableState sender);
public class UsableState : MonoBehaviour
{
		#region STATIC VARIABLES
		/// <summary>
		/// Static, so subscribers hear these events from every state instance in the scene.
		/// </summary>
		public static event ActionEvHandler OnStateCompleteEv;
		public static event ActionEvHandler OnStateFireEv;
		public static event ActionEvHandler OnStateServiceEv;
		public static event ActionEvHandler OnStateStartEv;
		public static event ActionEvHandler OnStateTimeoutEv;
		public static event UsableStateGenericEvHandler OnUsableClick;
		#endregion

		/// <summary>
		/// When set, OnMouseUp returns right after raising OnUsableClick.
		/// </summary>
		public bool isBlocked; //Block Actions from assigning to this usablestate
		public float duration;
		/// <summary>
		/// Row key into usableStateSheet: OnMouseUp reads "#onClickAction" from it and subclasses
		/// read other columns such as "#duration".
		/// </summary>
		public string id = string.Empty; //! id of the usable to look in the sheet. 

		/// <summary>
		/// Resolved once in OnMouseUp and then reused. A subclass that sets it before calling
		/// base.OnMouseUp skips the sheet lookup.
		/// </summary>
		protected ActionData reActionData;
		/// <summary>
		/// One table reused for every event, so a subscriber that keeps values must copy them
		/// before the next event clears it.
		/// </summary>
		protected Hashtable _hash = new Hashtable ();
		private DateTime _clickStart;
		public string onClickAction = string.Empty; //! the action name to trigger when clicking on the usable.
		private float _gracePeriod = 0.2f;
		/// <summary>
		/// OnStartEvent runs first so _hash already holds the usable name when OnStateStartEv is
		/// raised.
		/// </summary>
		public virtual void Start ()
		{
				OnStartEvent ();
				if (OnStateStartEv != null)
						OnStateStartEv (this, _hash);
		}
	/// <summary>
	/// Plays Item pickup sounds
	/// </summary>
		public virtual void PickItem ()
		{
				// Does nothing without a Usable. The item-specific sound plays only when a
				// SlotItem is present, then the generic "pickItem" sound plays through the usable.
				Usable usable = GetComponent<Usable>();
				if(usable != null){
						SlotItem slotItem = GetComponent<SlotItem>();
						if(slotItem != null)
								Singleton<SoundManager>.Instance.TryPlaySound("pickItem_" + slotItem.itemId);
						usable.PlaySound("pickItem");  
				}	
		}

	/// <summary>
	/// Tries to fire the usable.
	/// </summary>
		public virtual void TryFire ()
		{
		}

		public virtual void Fire ()
		{
		}
	
		public virtual void OnActionComplete (Action action)
		{
				Usable usable = GetComponent<Usable> ();
				if (usable != null)
						usable.SendFSMEvent ("OnComplete");
		}

		public virtual void OnActionTimeout (Action action)
		{
				Usable usable = GetComponent<Usable> ();
				if (usable != null)
						usable.SendFSMEvent ("OnTimeout");
		}
	

		public virtual void OnActionBrawl(Action action)
		{
				Usable usable = GetComponent<Usable> ();
				if (usable != null)
						usable.SendFSMEvent ("OnBrawl");
		}

		/// <summary>
		/// OnStateServiceEv is raised before the OnService FSM event is sent to the usable.
		/// </summary>
		public virtual void OnActionService (Action action)
		{
				OnServiceEvent ();
				if (OnStateServiceEv != null)
						OnStateServiceEv (this, _hash);

				Usable usable = GetComponent<Usable> ();
				if (usable != null)
						usable.SendFSMEvent ("OnService");
		}

		/// <summary>
		/// Raises only the event and sends no FSM event, so subclasses override this to drive the
		/// FSM on fire.
		/// </summary>
		public virtual void OnActionFire (Action action)
		{
				OnFireEvent ();
				if (OnStateFireEv != null)
						OnStateFireEv (this, _hash);
		}

		public virtual void OnMouseDown ()
		{
				_clickStart = DateTime.Now;
		}
	
		public virtual void OnMouseUp ()
		{
				// Raised before any check, so listeners hear clicks even when blocked, paused or
				// outside gameplay.
				if(OnUsableClick != null)
						OnUsableClick(this);

				if (isBlocked) //blocked by Movie Scene
						return;

				if (Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay || Singleton<TMLevel>.Instance.isPaused)
						return;

				if (GetComponent<StateNonPlayer>())
						return;

				// The sheet is read only on the first click, and only when no subclass has already
				// set reActionData.
				if(reActionData == null)
				{
						string actionName = string.Empty;
						actionName = Singleton<BalanceSheet>.Instance.usableStateSheet [id] ["#onClickAction"];
						reActionData = Singleton<ActionManager>.Instance [actionName];
				}

				Usable usable = GetComponent<Usable> ();
				usable.AddToChain (reActionData);
		}

		/// <summary>
		/// Public and, unlike the complete and timeout helpers, it only fills _hash.
		/// OnActionService raises the event itself.
		/// </summary>
		public virtual void OnServiceEvent ()
		{
				_hash.Clear ();
				_hash.Add ("usable", gameObject.name);
		}

		/// <summary>
		/// The complete and timeout helpers refill _hash and also raise their own static event.
		/// </summary>
		protected virtual void OnCompleteEvent ()
		{
				_hash.Clear ();
				_hash.Add ("usable", gameObject.name);
				if (OnStateCompleteEv != null)
						OnStateCompleteEv (this, _hash);
		}
	
		protected virtual void OnFireEvent ()
		{
				_hash.Clear ();
				_hash.Add ("usable", gameObject.name);
		}
	
		protected virtual void OnStartEvent ()
		{
				_hash.Clear ();
				_hash.Add ("usable", gameObject.name);
		}

		protected virtual void OnTimeoutEvent ()
		{
				_hash.Clear ();
				_hash.Add ("usable", gameObject.name);
				if (OnStateTimeoutEv != null)
						OnStateTimeoutEv (this, _hash);
		}

}
