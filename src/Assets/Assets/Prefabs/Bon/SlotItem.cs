/*
 * Shows one item as a clickable sprite slot that responds to the mouse only while TMLevel's
 * timeline is PRESENT. Hovering swaps in the highlight material unless the slot is selected. A
 * mouse release that is not over UI passes the slot to menuMenuManager.CallMenu. Items are loaded
 * through IconManager, and then any SlotSpriteChanger found in Start refreshes its linked sprites.
 * SlotItemSpecial reloads a fixed item on every enable, and SlotPossibilitiesOverride registers
 * the slot's category and item one frame after Start.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;
using System;


public class SlotItem : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public string itemId;
	public bool disableParentColider;
	public bool itemToSelect;
	public string category;
	public string group;
	public SlotItem mainGroupItem;
	public bool forceHideOnScene;
	public bool forceEquals;
	public int stagesCount;
    [HideInInspector]
    public MenuMenuManager menuMenuManager;
	[HideInInspector]
	public bool isLinked;	
	public string bonuses;

	bool _isSelected = false;
	/// <summary>
	/// _isSet makes SetItem and NoItem one-shot, and nothing in this class clears it, so any later
	/// change must go through ChangeItem or ForceNoItem.
	/// </summary>
	bool _isSet = false;
	SlotSpriteChanger _slotSpritChanger;
	bool _isOnLeftSide = false;

    #region publics
    public bool IsOnLeftSide
    {
        get { return _isOnLeftSide; }
    }
    #endregion

    #region mouselogic
    void OnMouseEnter()
    {
		if(Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.PRESENT)
			return;
		
		if(_isSelected)
			return;

			spriteRenderer.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.HIGHLIGHT];
    }

    void OnMouseExit()
    {
		if(Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.PRESENT)
			return;

		if(_isSelected)
			return;

        spriteRenderer.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
    }

    public void OnMouseUp()
    {
		if(Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.PRESENT)
			return;
		
		if(TMInitManager.codeRev == 1)
		{
			return;
		}
	
		if(EventSystem.current.IsPointerOverGameObject())
			return;
		
		menuMenuManager.CallMenu(this);
    }
    #endregion

    #region publicly
	
	public void SetItem(string itemName)
	{
		// An empty name returns before _isSet is set, so a later call with a real name still takes
		// effect.
		if(itemName == string.Empty)
			return;

		if(_isSet) // Avoid double callings
			return;

		// "disabled" marks the slot as set without touching itemId or the sprite, which blocks
		// every later SetItem and NoItem call.
		if(itemName == "disabled")
		{
			_isSet = true;
			return;
		}

		_isSet = true;
		itemId = itemName;

		// A current sprite named with "_raw" loads the raw variant of the new item. Otherwise,
		// everything from the first "_bag" on is cut off, so "x_bag" loads the "x" icon.
		if(spriteRenderer.sprite && spriteRenderer.sprite.name.EndsWith("_raw"))
		{
			Singleton<IconManager>.Instance.LoadSprite(spriteRenderer, itemName+"_raw");
		}
		else if(itemName.EndsWith("_bag"))
		{
			Singleton<IconManager>.Instance.LoadSprite(spriteRenderer, itemName.Substring(0, itemName.IndexOf("_bag")));
		}
		else
		{
			Singleton<IconManager>.Instance.LoadSprite(spriteRenderer, itemName);
		}
		// The field stays null until Start runs, so a call before Start skips this refresh, and
		// SlotSpriteChanger.Start then refreshes the sprites itself.
		if(_slotSpritChanger != null)
			_slotSpritChanger.UpdateSprites();
	}

	public void NoItem(){

		if(_isSet) // Avoid double callings
			return;
		
		_isSet = true;
		itemId = string.Empty;
		spriteRenderer.sprite = null;
	}

	public void ForceNoItem()
	{
		itemId = string.Empty;
		spriteRenderer.sprite = null;
	}

	public void Select()
	{
		_isSelected = true;
		spriteRenderer.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.BLINKING];
	}

	public void ChangeItem(string name, bool disable = false)
	{
		itemId = name;

		if(name == "disabled")
		{
			itemId = string.Empty;
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		spriteRenderer.enabled = true;

		if(spriteRenderer.sprite && spriteRenderer.sprite.name.EndsWith("_raw"))
		{
			Singleton<IconManager>.Instance.LoadSprite(spriteRenderer, name+"_raw");
		}
		else if(name.EndsWith("_bag"))
		{
			Singleton<IconManager>.Instance.LoadSprite(spriteRenderer, name.Substring(0, name.IndexOf("_bag")));
		}
		else
		{
			Singleton<IconManager>.Instance.LoadSprite(spriteRenderer, name);
		}
		if(_slotSpritChanger != null)
			_slotSpritChanger.UpdateSprites();
		// With disable set, the sprite is still loaded before the object is hidden, so the new
		// item already shows when the object is reactivated.
		if(disable)
			gameObject.SetActive(false);
	}

	public string GetCurrent()
	{
		return itemId;
	}

	public void Deselect()
	{
		_isSelected = false;
		spriteRenderer.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
	}

	public bool ContainsBonus(string bonus)
	{
		if(bonuses == string.Empty)
			return false;
		
		return bonuses.Contains(bonus);
	}
    #endregion

	void Start()
	{
		_slotSpritChanger = GetComponent<SlotSpriteChanger>();
		// The side is decided once, in Start, from the main camera's viewport x: 0.3 counts as
		// left, and 0.5 or more counts as right.
		if(Camera.main.WorldToViewportPoint(gameObject.transform.position).x < 0.5f)
		{
			_isOnLeftSide = true;
		}
		else
		{        
			_isOnLeftSide = false;
		}
	}

    #region privates
    public void KillParticles(GameObject go, float delay = 0f)
    {
        Utils.DelayedCall(this, 1f, () =>
            {
                Destroy(go);
            }, true);
    }
    #endregion

    void OnDisable()
    {
    }

}

public class SlotItemSpecial : SlotItem
{
	public string forcedItem = string.Empty;

	/// <summary>
	/// Every enable replaces itemId with forcedItem, overriding any earlier SetItem or ChangeItem.
	/// </summary>
	void OnEnable()
	{
		itemId = forcedItem;
		Singleton<IconManager>.Instance.LoadSprite(spriteRenderer, itemId);
	}

}

internal class SlotPossibilitiesOverride : MonoBehaviour
{
	void Start()
	{
		SlotItem item = GetComponent<SlotItem>();
		if(!item)
		{
			return;
		}
			
		// itemId is read when the callback runs one frame later, not during Start.
		Utils.WaitFrame(this, ()=>{
			Singleton<TMLevel>.Instance.InsertPossibilityOfCategory(item.category, item.itemId);
		});
		
	}

}
