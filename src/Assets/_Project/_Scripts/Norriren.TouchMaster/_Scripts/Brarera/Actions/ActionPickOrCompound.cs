using UnityEngine;

/// <summary>
/// Replaces a plain pick with the matching pick action inserted into the chain.
/// </summary>
class ActionPickOrCompound : Action
{
	//basically to replace action pickItem by pickOrCompound
	public override void Init(ActionData aData){
		base.Init(aData);

		ActionData pick;
		Controllable c = GetComponent<Controllable>();

		//check if the pick item is compound and owned by another character
		if(GetComponent<Compound>() && !GetComponent<Compound>().compounds.Contains(targetUsable.GetComponent<SlotItem>().itemId)){
			pick = new ActionData(Singleton<BalanceSheet>.Instance.actionSheet["controllablePickCompound"], false);
		}else{
		 pick = new ActionData(Singleton<BalanceSheet>.Instance.actionSheet["controllablePickItem"], false);
		}
		
		if(c){
			// Position 1 runs the pick right after this action. Without a Controllable, nothing is
			// inserted.
			c.InsertToChain(1, targetUsable, pick);
		}
	}
}
