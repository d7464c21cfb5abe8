/*
 * Checks and delivers the items that the usable's current fired action requires. On fire, it only
 * sets a "no_no" emote when the inventory holds none of them. On completion, each required unit
 * the inventory holds moves into that ActionRequireItem. If the target can then be served, combo,
 * full-order and quick bonuses are added. Each delivery also raises per-category serve counts in
 * the player data, which can unlock products and show a popup. The quick and full flags go into
 * the event hash on service and completion once any item has been delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class ActionDeliverItem : Action
{
	/// <summary>
	/// Set only by QuickOrderBonus and reported as "_isQuick" in the event hash.
	/// </summary>
	private bool _isQuick;
	/// <summary>
	/// Set when the whole original order is delivered in one completion, when nothing is delivered,
	/// or by FullOrderBonus.
	/// </summary>
	private bool _isFull;
	/// <summary>
	/// Turns true at the first delivered unit; the event overrides add flags only after that.
	/// </summary>
	private bool _isAnything;
	/// <summary>
	/// Units delivered in the latest OnComplete; protected so subclasses can read it after calling
	/// base.OnComplete.
	/// </summary>
	protected int deliveredItemsCount;

	public override void Fire()
	{
		var u = GetActionUsable();

		if (u != null) {
			var a = u.GetCurrentFiredAction();
			if (a)
			{
				if(a is ActionRequireItem){
					var targetHasTheItem = false;
					var inventory = GetComponent<Inventory>();
					var list = (a as ActionRequireItem).RecentRequireItemList;
					// One held item is enough to keep the default emote.
					foreach(var item in list){
						//check list
						if(inventory.items.Contains(item)){
							targetHasTheItem = true;
							break;
						}
					}
					if(!targetHasTheItem){
						// Set before base.Fire so the changed emote is in place when the base
						// fires.
						aData.emot = "no_no";
					}
				}
			}
		}

		base.Fire();
	}

	public override void OnComplete()
	{
		var u = GetActionUsable();

		//fix for idk happened weird case
		if(u == null){
			return;
		}

		var a = u.GetCurrentFiredAction();
		if(a)
		{
			if(a is ActionRequireItem){
				//dupplicate item list -> (itemId, number)
				var items = new Dictionary<string, int>();
				// Tallies duplicates, e.g. ["tea","tea","cake"] becomes {tea:2, cake:1}.
				foreach(var item in (a as ActionRequireItem).RecentRequireItemList){
					if(!items.ContainsKey(item)){
						items.Add(item, 0);
					}
					items[item]++;
				}

				//loop through required items list and deliver (num of delivered finshed orders later)
				deliveredItemsCount = 0;
				foreach(var p in items){
					for(var i = 0; i < p.Value; i++){
						// Checked per unit after each removal, so with tea:2 and one tea held only
						// the first pass delivers.
						if(CanDeliverItem(p.Key)){
							ReduceDeliveringItem(p.Key);
							(a as ActionRequireItem).DeliverRequireItem(p.Key);
							deliveredItemsCount++;
							_isAnything = true;
						}
					}
				}

				//if can service then give score
				if((a as ActionRequireItem).CanService()){					
					var x = a.GetComponent<Character>();

					// The first delivery adds ComboInARow and calls Init; later ones call
					// AddToCombo on the existing component.
					var comboSlide = GetComponent<ComboInARow>();
					if(comboSlide == null){
						comboSlide = gameObject.AddComponent<ComboInARow>();
						comboSlide.Init(this);
					}else{
						comboSlide.AddToCombo(this);
					}

					// Bonus needs the whole original order in this one call and more than one
					// item: 3 of 3 gives it, 1 of 1 does not but still sets _isFull below.
					if(deliveredItemsCount == (a as ActionRequireItem).OriginalRequireItemList.Count && deliveredItemsCount > 1){
						//not sure if need
						FullOrderBonus(x);
					}
					
					if(deliveredItemsCount == (a as ActionRequireItem).OriginalRequireItemList.Count){
						_isFull = true;
					}

					if(a.IsQuick()){
						QuickOrderBonus(x);
					}
				}

				(a as ActionRequireItem).UpdateBubble();

				// With zero delivered the flag is also set to true.
				if(deliveredItemsCount == 0){
					_isFull = true;
				}

				//only for not full case
				a.TryService();
				Singleton<SoundManager>.Instance.TryPlaySound("ActionDeliverItem", 0);		
			}
		}

		base.OnComplete();
	}

        public void FullOrderBonus(Character c)
        {
			_isFull = true;

			// A target tagged with a name ending in "queue" (any case) shows the bonus on the
			// character; otherwise on the target usable, 2 units higher.
			if(c.GetTargetUsable().tag.ToLower().EndsWith("queue")){
				Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.FullOrder, Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["FullOrder"]["#value"]));
			}else{
				Singleton<BonusManagerV2>.Instance.VisualizeBonus(c.GetTargetUsable().gameObject, BonusManagerV2.BonusType.FullOrder, Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["FullOrder"]["#value"]), new Vector3(0, 2, 0));
			}
			// Score grows by the same sheet value that is shown.
			Singleton<TMLevel>.Instance.Score += Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["FullOrder"]["#value"]);
		}

        public void QuickOrderBonus(Character c)
        {
			_isQuick = true;
			
			if(c.GetTargetUsable().tag.ToLower().EndsWith("queue")){
				Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.Quick, Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["Quick"]["#value"]));
			}else{
				Singleton<BonusManagerV2>.Instance.VisualizeBonus(c.GetTargetUsable().gameObject, BonusManagerV2.BonusType.Quick, Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["Quick"]["#value"]), new Vector3(0, 2, 0));
			}

			Singleton<AchievementManager>.Instance.UpdateAchievementProgress("achi_quick_order", 1);
            Singleton<TMLevel>.Instance.Score += Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["Quick"]["#value"]);
        }

        public bool CanDeliverItem(string itemId)
        {
            // check whether inventory contains item
            return GetComponent<Inventory>().IsItemExists(itemId);
        }

        public void ReduceDeliveringItem(string itemId)
        {

			var sheet = PlayerProfile.Data as TMPlayerData;

			GetComponent<Inventory>().RemoveItem(itemId);

			// Picks the first SlotItem whose itemId is a prefix of the delivered id, e.g. "tea"
			// matches "tea_milk"; with no match, no counts change.
			var slotItem = GameObject.FindObjectsOfType<SlotItem>().Where(i => itemId.StartsWith(i.itemId) ).FirstOrDefault();
			if(slotItem){
				var p = slotItem.GetComponent<ProductType>();
				if(p != null){
					switch(p.param){
						case "Hot":
							Singleton<AchievementManager>.Instance.UpdateAchievementProgress("achi_hot_products", 1);
							break;
					}
				}
					
				// Each part of the id counts on its own, e.g. "tea_milk" counts "tea" and "milk".
				var list = itemId.Split('_').ToList();
				foreach(var item in list){					
					// An exception for one part abandons that part and moves to the next.
					try{
					var currentCategory = Singleton<ItemSheet>.Instance[TMInitManager.currentScene][item]["#category"];

						// With no category for the part, the row whose "#items" equals it supplies
						// an "#id" for a second lookup.
						if(string.IsNullOrEmpty(currentCategory)){
							var id = string.Empty;

							foreach(System.Data.DataRow row in Singleton<ItemSheet>.Instance[TMInitManager.currentScene].dt.Rows)
							{	
								if(row["#items"].ToString() == item)
								{
									id = row["#id"].ToString();
									break;
								}	
							}
							currentCategory = Singleton<ItemSheet>.Instance[TMInitManager.currentScene][id]["#category"];
						}
						
						// Counts are kept per category for the current scene number.
						sheet[Singleton<TMLevel>.Instance.sceneNo].SetServeCount(currentCategory, 
							sheet[Singleton<TMLevel>.Instance.sceneNo].GetServeCount(currentCategory) + 1);
							
						foreach(System.Data.DataRow row in Singleton<ItemSheet>.Instance.itemSheet.dt.Rows){
							// Exact equality means each row unlocks once, when the count first
							// reaches its requirement.
							if(row["#category"].ToString() == currentCategory && 
								Utils.ToInt(row["#requirement"].ToString()) == sheet[Singleton<TMLevel>.Instance.sceneNo].GetServeCount(currentCategory)){

								string unlockedIconName = row["#displayicon"].ToString();
								// The display icon name is preferred; otherwise the items name
								// with spaces replaced by underscores is used.
								if(string.IsNullOrEmpty(unlockedIconName)){
										string unlockedItemName = row["#items"].ToString().Replace(' ', '_');
	                                sheet[Singleton<TMLevel>.Instance.sceneNo].UnlockedProducts.Add(unlockedItemName);
										Singleton<TMLevel>.Instance.unlockedItems.Add(unlockedItemName);
									}else{
	                                sheet[Singleton<TMLevel>.Instance.sceneNo].UnlockedProducts.Add(unlockedIconName);
										Singleton<TMLevel>.Instance.unlockedItems.Add(unlockedIconName);
									}

									try{
									// Shows the product just added, as it is last in the list.
									Singleton<PopupFrame>.Instance.Pop(sheet[Singleton<TMLevel>.Instance.sceneNo].UnlockedProducts.Last());
									
									Singleton<AchievementManager>.Instance.UpdateAchievementProgress("achi_all_products_unlocked", 1);

									}catch(Exception e){
										Debug.LogWarning(e.Message);
									}
							}
						}
					}catch{
					}	
				}
			}
        }

	public override void OnServiceEvent()
	{
		base.OnServiceEvent();

		// Flags go into the hash only once something has been delivered.
		if(!_isAnything) return;

		_hash.Add("_isQuick", _isQuick);
		_hash.Add("_isFull", _isFull);
	}

	protected override void OnCompleteEvent()
	{
		base.OnCompleteEvent();

		// Same rule as in OnServiceEvent.
		if(!_isAnything) return;

		_hash.Add("_isQuick", _isQuick);
		_hash.Add("_isFull", _isFull);
	}
}
