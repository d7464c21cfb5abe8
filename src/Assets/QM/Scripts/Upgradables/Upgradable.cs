/*
 * A clickable upgrade spot in the scene. A linker calls LinkObjectFromScene, which registers the
 * spot with the level, reads saved upgrades, cost and texts in Init, and a frame later hides the
 * linked scene objects while the spot itself is shown. In upgrade mode the colliders, outlines and
 * affordability label are on, hovering swaps sprite materials, and a click opens the menu or
 * upgrades at once. Upgrade stores the object name in the scene's saved list, switches sprites and
 * saves the profile. The static OnUpgrade event makes every subscribed instance redraw its label.
 */
using UnityEngine;
using System.Collections.Generic;

// DON'T TOUCH THESE VARIABLES. THEY'RE FOR THE BASIC FUNCTIONALITY TO OPENING THE MENU
public delegate void UpgradableEv();
[RequireComponent(typeof(BoxCollider2D))]
public class Upgradable : MonoBehaviour
{
	public string upgradableId;
	/// <summary>
	/// Extra linkers that are pointed at this upgradable, then hidden and upgraded along with the
	/// main linked object.
	/// </summary>
	public UpgradableLinker[] forcedSceneObjects;
	public GameObject labelOn;
	public GameObject labelOff;
	public bool isUpgradable = true;
	/// <summary>
	/// When false, the Upgraded sprites act as the preview during upgrade mode, and their materials
	/// are the ones that change.
	/// </summary>
	public bool hasNormalState = true;
	[SerializeField]
	private Sprite _sprite;

	// target is upgraded
	[HideInInspector]
	public bool isUpgraded;

	// UI data
	private string _displayName;
	private string _displayDesc;
	private int _upgradeCost;
	private string _spriteName;
	[HideInInspector]
	public UpgradeMenu upgradeMenu;

	/// <summary>
	/// Set on click and cleared by OnMenuEnd. While it is set, hovering leaves the material alone,
	/// and Upgrade is allowed to apply.
	/// </summary>
	private bool _isBeingServiced;
	private bool _isUpgradeModeActive;
	private UpgradableLinker _linkedSceneObject;
	private GameObject _normalState;
	private GameObject _upgradedState;
	private BoxCollider2D[] _coliders;

	public GameObject outlinesContainer;

	//UpgradeData
	private List<string> _upgradeData;

	//label state
	private bool _labelState;

	/// <summary>
	/// The event is static, so raising it from one instance reaches every subscribed Upgradable.
	/// </summary>
	public static event UpgradableEv OnUpgrade;
	public static event System.Action<string> OnUpgradeName;

	public string GetName()
	{
		return _displayName;
	}

	public string GetDescription()
	{
		return _displayDesc;
	}

	public string GetSpriteName()
	{
		return _spriteName;
	}

	public Sprite GetSprite()
	{
		return _sprite;
	}

	public int GetCost()
	{
		return _upgradeCost;
	}

	public UpgradableLinker MainUpgradableObject
	{
		get
		{
			return _linkedSceneObject;
		}
	}

	#region EVENTS

	private void OnMouseUp()
	{
		MouseUpHandler();
	}

	private void OnMouseEnter() 
	{
		MouseEnterHandler();
	}

	private void OnMouseExit()
	{
		MouseExitHandler();
	}

	#endregion EVENTS

	#region COLLIDER STATUS

	/// <summary>
	/// Returns false only when a Collider2D exists and is disabled. If no collider is found, the
	/// spot counts as enabled.
	/// </summary>
	private bool ColliderEnabled()
	{
		Collider2D col = GetComponent<Collider2D>();
		if (col && !col.enabled)
		{
			return false;
		}
		return true;
	}

	#endregion COLLIDER STATUS

	#region HANDLERS

	public void MouseUpHandler()
	{
		if (!_isUpgradeModeActive)
		{
			return;
		}

		if (!ColliderEnabled())
		{
			return;
		}

		_isBeingServiced = true;
		ChangeMaterial(MaterialManager.Mat.DEFAULT);
		// Destroys every HintArrow in the scene, not just the ones near this spot.
		KillArrows();

		CallMenu();
	}

	public void MouseEnterHandler()
	{
		if (!_isUpgradeModeActive)
		{
			return;
		}

		if (_isBeingServiced)
		{
			return;
		}

		if (!ColliderEnabled())
		{
			return;
		}

		ChangeMaterial(MaterialManager.Mat.HIGHLIGHT);
	}

	public void MouseExitHandler()
	{
		if (!_isUpgradeModeActive)
		{
			return;
		}

		if (_isBeingServiced)
		{
			return;
		}

		if (!ColliderEnabled())
		{
			return;
		}

		ChangeMaterial(MaterialManager.Mat.DEFAULT);
	}

	public void OnMenuEnd()
	{
		_isBeingServiced = false;
		ChangeMaterial(MaterialManager.Mat.DEFAULT);
	}

	/// <summary>
	/// OnUpgrade is raised even when this instance is not being serviced, so every label refreshes.
	/// The upgrade itself applies only to the clicked spot.
	/// </summary>
	public void Upgrade()
	{
		if (OnUpgrade != null)
		{
			OnUpgrade();
		}
		if (_isBeingServiced)
		{
			DeactivateUpgradeMode();
			isUpgraded = true;
			ApplyUpgrade();

			// The saved key is the object name, not upgradableId, so a repeated name is skipped
			// and OnUpgradeName fires once per name.
			if (!_upgradeData.Contains(gameObject.name))
			{
				_upgradeData.Add(gameObject.name);
				if (OnUpgradeName != null)
				{
					OnUpgradeName(upgradableId);
				}
			}

			Singleton<PlayerProfile>.Instance.SaveProfile();
		}
	}

	/// <summary>
	/// The spot joins the level list even when isUpgradable is false.
	/// </summary>
	public void LinkObjectFromScene(GameObject objectToLink)
	{
		AddToList();

		if (!isUpgradable)
		{
			return;
		}

		_linkedSceneObject = objectToLink.GetComponent<UpgradableLinker>();

		if (forcedSceneObjects != null)
		{
			foreach (UpgradableLinker upgr in forcedSceneObjects)
			{
				upgr.ForceLinkUpgradable(gameObject);
			}
		}
		Init();

		// Deferred through Utils.WaitFrame. A linker's HideOnScene only touches the sprite groups
		// its Start has already found.
		Utils.WaitFrame(this, HideGameplayObject);
	}

	/// <summary>
	/// Bypassing awake order call issue
	/// </summary>
	public void HideGameplayObject()
	{
		if (!isUpgradable)
		{
			return;
		}

		_linkedSceneObject.HideOnScene();

		if (forcedSceneObjects != null)
		{
			foreach (UpgradableLinker upgr in forcedSceneObjects)
			{
				upgr.HideOnScene();
			}
		}

		gameObject.SetActive(true);
	}

	public void UpgradeLinkedObject()
	{
		if (!isUpgradable)
		{
			return;
		}

		_linkedSceneObject.Upgrade();
		if (forcedSceneObjects != null)
		{
			foreach (UpgradableLinker upgr in forcedSceneObjects)
			{
				upgr.Upgrade();
			}
		}
	}

	/// <summary>
	/// A spot that is not upgradable or is already upgraded only hides its label and stays
	/// unclickable.
	/// </summary>
	public void ActivateUpgradeMode()
	{
		if (!isUpgradable)
		{
			ToggleLabel(false);
			return;
		}

		if (isUpgraded)
		{
			ToggleLabel(false);
			return;
		}
		
		ToggleLabel(true);
		if (!hasNormalState)
		{
			_upgradedState.SetActive(true);
		}

		EnableOutlines(true);

		if (_coliders != null)
		{
			foreach (BoxCollider2D col in _coliders)
			{
				col.enabled = true;
			}
		}

		_isUpgradeModeActive = true;
	}

	/// <summary>
	/// Colliders are turned off and arrows removed before the early returns, so every spot gets
	/// these steps.
	/// </summary>
	public void DeactivateUpgradeMode()
	{
		KillArrows();

		if (_coliders != null)
		{
			foreach (BoxCollider2D col in _coliders)
			{
				col.enabled = false;
			}
		}

		if (!isUpgradable)
		{
			ToggleLabel(false);
			return;
		}

		if (isUpgraded)
		{
			ToggleLabel(false);
			return;
		}
	
		if (!hasNormalState)
		{
			_upgradedState.SetActive(false);
		}

		ToggleLabel(false);
		EnableOutlines(false);
		_isUpgradeModeActive = false;
	}

	void Start()
	{
		ToggleLabel(false);
		EnableOutlines(false);
		// Removed again in OnDestroy so the static event does not reach destroyed instances.
		OnUpgrade += OnUpgradeHandler;
	}

	void OnDestroy()
	{
		OnUpgrade -= OnUpgradeHandler;
	}

	private void OnUpgradeHandler()
	{
		ToggleLabel(_labelState);
	}

	void KillArrows()
	{
		foreach (HintArrow arr in GameObject.FindObjectsOfType<HintArrow>())
		{
			Destroy(arr.gameObject);
		}
	}

	/// <summary>
	/// Remembers the requested state for OnUpgradeHandler. When turning on, it shows labelOff if
	/// money is below cost (for example 40 against a cost of 50); equal or greater money shows
	/// labelOn.
	/// </summary>
	void ToggleLabel(bool state)
	{
		_labelState = state;
		if (!state)
		{
			if (labelOn)
			{
				labelOn.SetActive(false);
			}
			if (labelOff)
			{
				labelOff.SetActive(false);
			}
			return;
		}
		TMPlayerData data = PlayerProfile.Data as TMPlayerData;
		if (data.money < _upgradeCost)
		{
			if (labelOff)
			{
				labelOff.SetActive(true);
			}
			if (labelOn)
			{
				labelOn.SetActive(false);
			}
		}
		else
		{
			if (labelOn)
			{
				labelOn.SetActive(true);
			}
			if (labelOff)
			{
				labelOff.SetActive(false);
			}
		}
	}

	void EnableOutlines(bool newState)
	{
		if (outlinesContainer != null)
		{
			outlinesContainer.SetActive(newState);
		}
	}

	/// <summary>
	/// Swaps materials on the SpriteRenderers under the visible sprite group: Upgraded when there
	/// is no normal state or the spot is upgraded, otherwise Normal.
	/// </summary>
	private void ChangeMaterial(MaterialManager.Mat materialName = MaterialManager.Mat.DEFAULT)
	{
		string target;

		if (!hasNormalState)
		{
			target = "Upgraded"; // If this object doesn't have normal state just do upgraded
		}
		else if (isUpgraded)
		{
			target = "Upgraded";
		}
		else
		{
			target = "Normal";
		}
		
		SpriteRenderer[] renderers = Utils.FindChildIncludingDeactivated(gameObject.transform, target).GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer rend in renderers)
		{
			//Do not change Material that is ADDITIVE shader already
			if (rend.material.shader != Singleton<MaterialManager>.Instance[MaterialManager.Mat.ADDITIVE].shader)
			{
				rend.material = Singleton<MaterialManager>.Instance[materialName];
			}
		}
	}

	#endregion HANDLERS

	#region INNER LOGIC

	/// <summary>
	/// Name and description come from the language table, and image and cost come from the
	/// balance-sheet row keyed by upgradableId. The spot is marked upgraded if the saved list holds
	/// its object name.
	/// </summary>
	void LoadUpgradeData()
	{
		_displayName = Singleton<LangManager>.Instance["usableUpgradeName_" + upgradableId];
		_displayDesc = Singleton<LangManager>.Instance["usableUpgradeDesc_" + upgradableId];
		_spriteName = Singleton<BalanceSheet>.Instance.upgradeSheet[upgradableId]["#image"];
		_upgradeCost = Utils.ToInt(Singleton<BalanceSheet>.Instance.upgradeSheet[upgradableId]["#cost"]);

		if (_upgradeData.Contains(gameObject.name))
		{
			isUpgraded = true;
			ApplyUpgrade();
		}
	}

	void ApplyUpgrade()
	{
		if (!isUpgradable)
		{
			return;
		}

		_normalState.SetActive(false);
		_upgradedState.SetActive(true);

		Utils.WaitFrame(this, () => ChangeMaterial());
	}

	void DefaultBehaviour()
	{
		if (_normalState != null)
		{
			_normalState.SetActive(true);
		}
		if (_upgradedState != null)
		{
			_upgradedState.SetActive(false);
		}
		ToggleLabel(false);
	}

	/// <summary>
	/// Returns silently if the profile has no entry for the current scene number, leaving sprites,
	/// colliders and cost unset.
	/// </summary>
	void Init()
	{
		int sceneNumber = Singleton<TMLevel>.Instance.sceneNo;
		TMPlayerData data = PlayerProfile.Data as TMPlayerData;

		try
		{
			_upgradeData = data[sceneNumber].Upgrades;
		}
		catch
		{
			return;
		}
		
		if (_normalState == null)
		{
			// Looked up by hierarchy path, so an object named X resolves to "X/Sprites/Normal".
			_normalState = GameObject.Find(gameObject.name + "/Sprites/Normal");
		}
		if (_upgradedState == null)
		{
			_upgradedState = GameObject.Find(gameObject.name + "/Sprites/Upgraded");
		}
		
		_coliders = gameObject.GetComponentsInChildren<BoxCollider2D>();

		if (_coliders != null)
		{
			foreach (BoxCollider2D col in _coliders)
			{
				col.enabled = false;
			}
		}

		LoadUpgradeData();
		
		if (isUpgraded)
		{
			ApplyUpgrade();
		}
		else
		{
			DefaultBehaviour();
		}
		Singleton<IconManager>.Instance.PreloadSprite("Upgrades/" + _spriteName);
	}

	/// <summary>
	/// Clicks are ignored while the menu is visible. With no menu assigned, the upgrade is applied
	/// immediately.
	/// </summary>
	void CallMenu()
	{
		if (upgradeMenu != null && upgradeMenu.isVisible)
		{
			return;
		}

		if (upgradeMenu == null)
		{
			Upgrade();
		}
		else
		{
			upgradeMenu.CallMenu(this);
		}
	}

	void AddToList()
	{
		Singleton<TMLevel>.Instance.listOfUpgradables.Add(this);
	}

	#endregion INNER LOGIC
}
