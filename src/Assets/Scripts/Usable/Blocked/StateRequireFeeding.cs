/*
 * Ignores service and fire from playable characters and ActionDogFeeding. Service from any other
 * action is passed to the base OnActionTimeout, so the FSM gets OnTimeout. Fire from any other
 * action sends OnService, and a click queues "controllableEmpty".
 */
using UnityEngine;
using System;

public class StateRequireFeeding : UsableState
{		
		public override void OnActionService (Action action)
		{
				if(action.GetComponent<Character>().characterType == Character.CharacterType.playable || action is ActionDogFeeding)
						return;

				base.OnActionTimeout(action);
		}

		public override void OnMouseUp ()
		{
				reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
				base.OnMouseUp ();
		}

		public override void OnActionFire (Action action)
		{
				if(action.GetComponent<Character>().characterType == Character.CharacterType.playable || action is ActionDogFeeding)
						return;

				GetComponent<Usable>().SendFSMEvent("OnService");
		}
	
}
