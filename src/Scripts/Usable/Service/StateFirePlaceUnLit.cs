/*
 * Unlit fireplace state: Start shows the usable's bubble with the sheet's "#item", switches
 * visuals by id, and spawns the "Wood" hint arrow once per profile. LightTheFire sends OnService.
 */
using UnityEngine;

public class StateFirePlaceUnLit : UsableState
{
		ImageBubble bubble;

		public override void Start()
		{		
				bubble = GetComponent<Usable>().imageBubble;

				base.Start();
				if(bubble)
				{
						bubble.CallBubble(this, Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#item"], true);
						// Recording the hint in the profile keeps the arrow from spawning again.
						if(PlayerProfile.Data.Hints.Contains("Wood") == false)
						{
								PlayerProfile.Data.Hints.Add("Wood");
								Singleton<TMHintManager>.Instance.SpawnHintArrow("Wood");
						}
				}
				GetComponent<GameObjectChanger>().Change(id);
		}

		void OnDestroy()
		{
				if(bubble)
						bubble.CloseBubble(false);

		}

		public void LightTheFire()
		{
				GetComponent<Usable>().SendFSMEvent("OnService");
		}
}
