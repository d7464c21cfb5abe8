/*
 * Runs the compound-building step when a character uses a target. Before the animation,
 * CheckForNoAnim decides whether the pick can advance anything and marks a refusal with the
 * "no_no" emote. On completion the target's item id either extends the character's Compound,
 * finishes it, restarts it from a new starter, or creates one. Compound keys are item ids joined
 * with '_' and looked up in the balance sheet's compoundSheet. CheckForNoAnim repeats the tests
 * that CheckNewCompound applies, so the refusal shown in Fire matches what OnComplete does.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using Engine.TM.UI;
public class ActionCompound : Action
{
	private string _itemId;

	private Inventory _inventory;

	private Stocker _stocker;

	private List<string> _compounds;

	private int _inventoryNumber;

	private bool _break;

	private Compound _compound;

	override public void SendEventWithItem(){
		// _inventoryNumber is set in OnComplete to the last inventory index, so the event carries
		// the newest item.
		_hash.Add("item", _inventory[_inventoryNumber]);
		base.SendEventWithItem();
	}

	/// <summary>
	/// Duration multiplier: with an upgrade bonus of 0.2 and a "Quick" slot item the result is 1 -
	/// 0.2 - 0.3 = 0.5.
	/// </summary>
	public override float CalculateBonusDuration(){
		float bonus = 0;
		if(GetActionUsable().GetUsableSlotItem().ContainsBonus("Quick")){
			bonus = 0.3f;
		}
		return 1 - GetActionUsable().GetUpgradeBonusValue() - bonus;
	}

	public override void Fire()
	{
		_stocker = targetUsable.GetComponent<Stocker>();
		
		if(_stocker && _stocker.compoundRestocker){
			

			Compound comp = GetComponent<Compound>();
			
			if(comp){

				// The collected ids are joined with '_', so ["bread","ham"] becomes "bread_ham".
				// The first SlotItem by name whose id contains that string and that has a Stocker
				// becomes the restocker's target.
				string currentItems = comp.compounds.Aggregate((current, next) => current + '_' + next);
				SlotItem nextStock = GameObject.FindObjectsOfType<SlotItem>()
					.Where(slot => slot.itemId.Contains(currentItems) && slot.GetComponent<Stocker>())
						.OrderBy(slot => slot.name).FirstOrDefault();

				if(nextStock){
					_stocker.targetStocker = nextStock.GetComponent<Stocker>();
				}
			}
		}

		// This runs before base.Fire so the refusal emote is set when the action plays.
		if(CheckForNoAnim()){
			aData.emot = "no_no";
		}	
		base.Fire();	
	}

	public override void OnComplete()
	{
		if(_break){
			base.OnComplete();
			return;
		}

		_itemId = targetUsable.GetUsableSlotItem().itemId;

		_inventory = GetComponent<Inventory>();

		// SendEventWithItem later reads this as the index of the newest item.
		_inventoryNumber = _inventory.Count - 1;

		_compound = GetComponent<Compound>();
		if(_compound){
			_compounds = _compound.compounds;
		}

		//if Usable is stocker without compound restock or normal one
		if(_stocker){
           
			//and if stocker is empty, do nothing
            if(_stocker.stockerCount > 0){
				//otherwise check for new compound and new starter
				CheckNewCompound();
                // CheckNewCompound runs first, so an existing chain is extended or restarted.
                // CheckIfSameStarter can then only create a Compound, and AddStocker gets
                // whichever Compound results.
                CheckIfSameStarter();

                if(_compound){
                    _compound.AddStocker(_stocker);
                }
            }
		}
		//else (no stocker on usable)
		else{
			//check for new compound and new starter
			CheckNewCompound();
			CheckIfSameStarter();
		}

		if(targetUsable.GetComponent<UsableState>()){
			targetUsable.GetComponent<UsableState>().PickItem();
		}
		
		base.OnComplete();
	}

	private bool CheckIfCompoundIsAlreadyInList(){
		if(_compounds.Contains(_itemId)){
			return true;
		}
		return false;
	}

	private void CheckIfSameStarter()
	{
		// Nothing happens when the item is already the chain's first id. Otherwise a Compound is
		// added only if all of these hold: some key starts with the item plus '_', no compound
		// list was found, and the tray has room or the target is a compound restocker.
		if(_compounds != null && _compounds[0] == _itemId){
		}
		else if(Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where(k => k.StartsWith(_itemId + '_')).FirstOrDefault() != null){				
			if(_compounds != null) return;

			if(	_inventory.items.Count < Singleton<TMLevel>.Instance.traySize
				||(_stocker && _stocker.compoundRestocker)){

				_compound = gameObject.AddComponent<Compound>();
				_compound.Init(_itemId, targetUsable.GetUsableSlotItem().group);
			}
		}
	}

	private void CheckNewCompound()
	{
		_compound = GetComponent<Compound>();

		if(!_compound) return;

		// One trailing '_' is trimmed before appending, so "bread_" plus "ham" gives newItem
		// "bread_ham" and newItem_ "bread_ham_".
		var newItem = _compound.currentItem.EndsWith("_") ? _compound.currentItem.Substring(0, _compound.currentItem.Length - 1) + "_" + _itemId : _compound.currentItem + "_" + _itemId;
		var newItem_ = newItem + '_';

		// An exact key finishes the recipe. A key starting with newItem_ means more ingredients
		// follow. A key starting with the item alone restarts the chain from it. If nothing
		// matches, the compound is unchanged.
		if(!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where(c => c == newItem).FirstOrDefault())){
			_compound.AddFinalItem(_itemId, newItem, _stocker);
			return;
		}

        if(!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys
            .Where(c => c.StartsWith(newItem_)).FirstOrDefault())){
            //compound is not yet completed
			_compound.AddItem(_itemId, newItem_);
			return;
        }
		

		//new starter is given, the previous compound will be discarded
		if(!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys
			.Where(c => c.StartsWith(_itemId)).FirstOrDefault()))
		{			
			_compound.Init(_itemId, targetUsable.GetUsableSlotItem().group);
		}		
	}

	private bool CheckForNoAnim(){

		_compound = GetComponent<Compound>();
		_itemId = targetUsable.GetUsableSlotItem().itemId;
		_inventory = GetComponent<Inventory>();
		_stocker = targetUsable.GetComponent<Stocker>();

		//check restocker
		if(_stocker && _stocker.compoundRestocker){

			// Compound restockers are sorted by name. Only the last one refuses, and only when its
			// target is at maxItemsAmount.
			Stocker[] stockers = GameObject.FindObjectsOfType<Stocker>()
				.Where(stocker => stocker.compoundRestocker).OrderBy(stocker => stocker.name).ToArray();
			if(_stocker == stockers[stockers.Length - 1] && _stocker.targetStocker.stockerCount >= _stocker.targetStocker.maxItemsAmount){
				return true;
			}
			return false;
		}
		//check empty stocker
		else if(_stocker && _stocker.stockerCount <= 0){
			return true;
		}		
		else if(_inventory.items.Count >= Singleton<TMLevel>.Instance.traySize){
			// A full tray refuses the pick and flashes the HUD's full indicator.
			HUD.Instance.FullHUDEffect(1);
			return true;
		}
		//check for valid compound
		else{
			//that starts with specified target object
			if(!_compound){
				// Without a Compound, the item must start some sheet key to be accepted.
				if(!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys
			.Where(c => c.StartsWith(_itemId)).FirstOrDefault())){
					return false;
				}
				return true;
			}
			else{
				// These are the same candidate keys and test order as in CheckNewCompound; the
				// result is true only when none of them matches.
				var newItem = _compound.currentItem.EndsWith("_") ? _compound.currentItem.Substring(0, _compound.currentItem.Length - 1) + "_" + _itemId : _compound.currentItem + "_" + _itemId;
				var newItem_ = newItem + '_';

				if(!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys
					.Where(c => c == newItem).FirstOrDefault())){
					return false;
				}

				if(!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys
						.Where(c => c.StartsWith(newItem_)).FirstOrDefault())){
						return false;
					}

				//a new starter replaces the current compound
				if(!string.IsNullOrEmpty(Singleton<BalanceSheet>.Instance.compoundSheet.Keys
					.Where(c => c.StartsWith(_itemId)).FirstOrDefault())){
					return false;
				}

				return true;
			}
		}

		return false;				
	}
}
