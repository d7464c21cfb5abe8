/*
 * Counts a "#duration" from the balance sheet once the Gameplay timeline is running, then sends
 * OnTimeout to the usable. In Gameplay the count starts at once; otherwise it starts when
 * OnTimelineStart reports "Gameplay". Reset sends OnService.
 */
using UnityEngine;
using System.Collections;

public class StateFirePlaceReady : UsableState
{
		private float _duration;
		private float _timelapse;
		private bool _isFired;

		public override void Start()
		{
				_duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);
				
				if(Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
				{
						_isFired = true;
				}
				else
				{
						TMLevel.OnTimelineStart += new TMLevelEvHandler(TMLevel_OnTimelineStart);
				}

				base.Start();
				// Switches the object's visuals to the variant for this state's id.
				GetComponent<GameObjectChanger>().Change(id);
		}

		void TMLevel_OnTimelineStart (object sender, Hashtable args)
		{
				if(args["timelineType"].ToString() == "Gameplay")
				{
						_isFired = true;
				}
		}

		void OnDestroy()
		{
				// Unsubscribes even when Start never subscribed; removing a handler that is not
				// attached does nothing.
				TMLevel.OnTimelineStart -= new TMLevelEvHandler(TMLevel_OnTimelineStart);
		}

		void Update()
		{
				if(_isFired == false)
						return;

				// Once the elapsed time passes the duration, OnTimeout is sent again on each later
				// frame while this component remains.
				if(_timelapse > _duration)
				{
						Usable usable = GetComponent<Usable>();	
						usable.SendFSMEvent("OnTimeout");
				}
				else
				{
						_timelapse += Time.deltaTime;
				}
		}

		public void Reset()
		{
				Usable usable = GetComponent<Usable>();	
				usable.SendFSMEvent("OnService");
		}

}
