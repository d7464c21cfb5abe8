/*
 * Flies an item icon along a three-point iTween path on the HUD canvas, then destroys itself. Each
 * Launch overload picks a source and a target: a world object to an inventory slot, a world object
 * to another world object such as a stocker, or an inventory slot back to a world object. Each one
 * calls Initialize before working out the target, because Initialize sets the HUD camera and HUD
 * that the target positions depend on. On arrival SelfDestroy runs the reach callback and
 * OnLandEvent, plays the landing sound, restores the slot and may bounce the tray.
 */
using UnityEngine;
using System.Collections;
using Engine.TM.UI;
using System.Linq;

public class ImageMover : MonoBehaviour
{
	public delegate void ImageMoverEvent();
	/// <summary>
	/// A static hook raised by every icon when it lands.
	/// </summary>
	public static ImageMoverEvent OnLandEvent;
	
	private GameObject _targetObject;
	private Vector3 _sourcePosition;

    private Vector3 _targetPosition;
	private HUD _HUD;
	private Camera _HUDCamera;
	private GameObject _sourceUsable;
	
	private GameObject _tragetInventorySlot;

	private UnityEngine.UI.Image _image;
	private GameObject _canvas;
	private RectTransform _rectTransform;

	private bool _targetOnHUD = false;

	private Vector3 _midpoint;

	private int _itemNo = -1;

	[Range(0, 100)]
	public float pivotCorrection = 22.5f;
	[Range(0, 1000)]
	public float flySpeed = 400;


	private System.Action _onReach;

	private bool _animateTray = false;
	private bool _isTargetStocker = false;

	public void Launch(GameObject usable, string spriteID, int inventorySlot, bool castToViewport = true)
	{
		_itemNo = inventorySlot;
		_targetOnHUD = true;
		Initialize(usable, spriteID, castToViewport);
		_targetPosition = GetInventorySlotPosition();
        SoundManager.Instance.TryPlaySound("OnItemToInventory");
		_isTargetStocker = false;
		_animateTray = true;
		Move();
	}

	public void Launch(GameObject usable, GameObject target, string spriteID, bool castToViewport = true)
	{
		_targetObject = target;
		Initialize(usable, spriteID, castToViewport);
		flySpeed = flySpeed / 3f;
		// Converts the target's world position through screen space into the HUD camera's world
		// space, so icon and target share the canvas coordinates.
		Vector3 temp = Camera.main.WorldToScreenPoint (target.transform.position);
		_targetPosition = _HUDCamera.ScreenToWorldPoint(temp);
        SoundManager.Instance.TryPlaySound("OnItemToInventory");
		_isTargetStocker = true;
		_animateTray = true;
		Move();
	}

    public void Launch(int inventorySlot, GameObject usable, string spriteID, bool castToViewport = true)
    {
		_itemNo = inventorySlot;
		_targetOnHUD = true;
		// Passing false for toInventory makes the flight start at the inventory slot instead of at
		// the usable.
		Initialize(usable, spriteID, castToViewport, false, inventorySlot);
        // In this overload the usable is the destination, not the source.
        Vector3 temp = Camera.main.WorldToScreenPoint(usable.transform.position);
        _targetPosition = _HUDCamera.ScreenToWorldPoint(temp);
        SoundManager.Instance.TryPlaySound("OnItemToInventory");
		_isTargetStocker = false;
		_animateTray = false;
		Move();
    }

	public void SetOnReachAction(System.Action act)
	{
		_onReach = act;
	}

	private void Initialize(GameObject usable, string spriteID, bool castToViewport, bool toInventory = true, int inventorySlot = 0)
	{
		_image = GetComponent<UnityEngine.UI.Image>();
		IconManager.Instance.LoadSprite(_image, spriteID);

		_canvas = GameObject.Find("Canvas");
		// The icon must be under the canvas before the next lines read the canvas camera and HUD
		// from its parent.
		gameObject.transform.SetParent(_canvas.transform);

		_rectTransform = GetComponent<RectTransform>();

		_HUDCamera = gameObject.transform.parent.GetComponent<Canvas>().worldCamera;
		_HUD = gameObject.transform.parent.gameObject.GetComponentInChildren<HUD>();

		Vector3 temp = Vector3.zero;

		_sourceUsable = usable;


	    // The source stays at the world position itself when castToViewport is false, so the
	    // caller must pass an object already in HUD space.
	    if (toInventory)
	    {
            // go to inventory
            if (castToViewport)
            {
                temp = Camera.main.WorldToScreenPoint(_sourceUsable.transform.position);
                _sourcePosition = _HUDCamera.ScreenToWorldPoint(temp);
            }
            else
            {
                _sourcePosition = _sourceUsable.transform.position;
            }
	    }
	    else
	    {
            // go to already filled slot
			_itemNo = inventorySlot;
			_sourcePosition = GetInventorySlotPosition();
		}

		_rectTransform.localScale = 1.25f * Vector3.one;
		_rectTransform.position = _sourcePosition;
		_image.color = new Color(1f, 1f, 1f, 1f);
    }

	/// <summary>
	/// Converts a 1-based slot number to a 0-based "ItemSlot_" index and clamps it to 5. For
	/// example, 1 becomes ItemSlot_0 and 7 becomes 6 and then 5, while 0 stays 0. The method
	/// changes _itemNo, so each flight calls it once. The slot is dimmed to half alpha until the
	/// icon lands, and if the slot is not found the result is Vector3.zero.
	/// </summary>
	private Vector3 GetInventorySlotPosition()
	{
		if (_itemNo > 0) // first slot - no 0 (off)
		{
			_itemNo--;
		}

		// handle compound 7th item
		if (_itemNo > 5)
		{
			_itemNo = 5;
		}

		this._tragetInventorySlot = _HUD.CurrentHUD.inventory.slots.FirstOrDefault(s => s.gameObject.name == ("ItemSlot_" + _itemNo))?.gameObject;

		if (_tragetInventorySlot != null)
		{
			// default state
			_tragetInventorySlot.GetComponent<UnityEngine.UI.Button>().OnDeselect(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
			_tragetInventorySlot.GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 0.5f);

			return this._tragetInventorySlot.transform.position;
		}

		return Vector3.zero;
	}

	private void Move()
	{
		this._image.enabled = true;
		Utils.SetLayer(gameObject, "HUD");
		// Removes a leftover tween so two tweens do not move the icon at once.
		var test = gameObject.GetComponent<iTween>();
		if(test != null)
		{ 
			GameObject.Destroy(test);
		}
		var hash = new Hashtable();

		// Flights to the HUD take a midpoint at y 0 and last a fixed 0.5 s. Other flights arc
		// upward by 15% of the straight distance, so a distance of 40 raises the midpoint by 6,
		// and last the path length divided by 80.
		if (_targetOnHUD)
		{
			_midpoint = new Vector3(0.5f * (transform.position.x + _targetPosition.x), 0, 0);
		}
		else
		{
			_midpoint = new Vector3(0.5f * (transform.position.x + _targetPosition.x), transform.position.y + Vector3.Distance(transform.position, _targetPosition) * 0.15f, 0);
		}

		var dist = Vector3.Distance(transform.position, _midpoint) + Vector3.Distance(_midpoint, _targetPosition);
		
		hash.Add("time", _targetOnHUD ? 0.5f : (dist / 80));
		hash.Add("path", new[] {transform.position, _midpoint, _targetPosition});
		// iTween calls SelfDestroy by name on this object when the path ends.
		hash.Add("oncomplete", "SelfDestroy");
		hash.Add("oncompletetarget", gameObject);
		hash.Add("easetype", iTween.EaseType.linear);

		iTween.MoveTo(gameObject, hash);
	}
		
	private void SelfDestroy()
	{
		if (_onReach != null)
		{
			_onReach();
		}

		if (OnLandEvent != null)
			OnLandEvent();
        
        SoundManager.Instance.TryPlaySound("OnItemToInventoryLand");
			
		if (_tragetInventorySlot != null)
		{
			// reset slot default
			_tragetInventorySlot.GetComponent<UnityEngine.UI.Button>().OnDeselect(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
			_tragetInventorySlot.GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 1f);
		}

		var anim = HUD.Instance.CurrentHUD.trayAnimator;
		// The tray bounces only for flights from the world into the inventory, not for returns to
		// the world or flights to a stocker.
		if (_animateTray && anim != null && !_isTargetStocker)
		{
			anim.Play("InvtBounce");
		}

		Destroy(gameObject);
	}
}
