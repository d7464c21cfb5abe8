using System;
using UnityEngine;
class ActionDeliverItemAndHold : ActionDeliverItem
{
	override public void Init(ActionData aData){
		base.Init(aData);
		ClearChain();
	}

	override public void Fire(){
		base.Fire();

		Controllable c = GetComponent<Controllable>();
		if(c){
			ActionData hold = new ActionData(Singleton<BalanceSheet>.Instance.actionSheet["actionHold"], false);
            c.InsertToChain(1, targetUsable, hold);
		}
		ClearChain();
	}

	public override void OnComplete(){
		base.OnComplete();

		//bad code since the action had already been comleted, but character needs extra waittime to do the action again
		//thus use delayedcall to continously serve the target usable 'holding time'
		if(deliveredItemsCount == 0 )return;

		try{
			Character ch = GetActionUsable().GetComponentInChildren<NodeUsable>().Character; //could contain another character

			Utils.DelayedCall(ch, 
				Utils.ToFloat(Singleton<BalanceSheet>.Instance.actionSheet["actionHold"]["#duration"]), 
				() => {
					Action a = ch.GetComponent<Action>();
					a.Service();
				});
		}catch{

		}
	}

	private void ClearChain(){
		Controllable c = GetComponent<Controllable>();
		if(c){
			for(int i = c._actionChain.Count - 1; i > 0; i--){
				if(c._actionChain[i].actionData.id == aData.id){
					c._actionChain.RemoveAt(i);
				}
			}
		}
	}
}
