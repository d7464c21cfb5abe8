/*
 * A scene object controlled by an Upgradable. In Start it caches its Normal, Upgraded and
 * Persistant sprite groups by path. Unless forced linking is set, it also finds the object named
 * after itself plus "Upgradable" and links to it; forced linkers get their target through
 * ForceLinkUpgradable instead. Upgrade copies the linked upgradable's isUpgraded flag onto the
 * sprites and bonuses, and HideOnScene hides everything while the upgrade spot is shown.
 */
using UnityEngine;

public class UpgradableLinker : MonoBehaviour
{
	// IMPORTANT!! Only UPGRADED flag on UpgradableLinker, not the target Object or Upgradable
	public bool isUpgraded;
	public bool useForcedLink;
	public bool hideMainObject;

	private GameObject _normalState;
	private GameObject _upgradedState;
	private GameObject _persistants;

	private GameObject _linkedUpgradable;
	private BoxCollider2D _optionalColider;

	private UpgradeBonus[] _upgradeBonuses;

	void Start()
	{
		if (_normalState == null)
		{
			_normalState = GameObject.Find(gameObject.name + "/Sprites/Normal");
		}
		if (_upgradedState == null)
		{
			_upgradedState = GameObject.Find(gameObject.name + "/Sprites/Upgraded");
		}
		if (_persistants == null)
		{
			_persistants = GameObject.Find(gameObject.name + "/Sprites/Persistant");
		}

		_optionalColider = GetComponent<BoxCollider2D>();
		
		if (!useForcedLink)
		{
			_linkedUpgradable = GameObject.Find(gameObject.name + "Upgradable");
			if (_linkedUpgradable != null)
			{
				_linkedUpgradable.GetComponent<Upgradable>().LinkObjectFromScene(gameObject);
			}
		}

		_upgradeBonuses = transform.GetComponentsInChildren<UpgradeBonus>();
	}

	/// <summary>
	/// Any exception thrown inside is logged with this object as context and is not rethrown.
	/// </summary>
	public void Upgrade()
	{
		try
		{
			// Set only when this call switches the linker to upgraded. Each bonus below receives
			// this value, so the bonuses are enabled only on that switch.
			bool isBecomingUpgraded = false;

			if (_linkedUpgradable.GetComponent<Upgradable>().isUpgraded)
			{
				if (!isUpgraded)
				{
					isUpgraded = true;
					if (_normalState != null)
					{
						_normalState.SetActive(false);
					}
					if (_upgradedState != null)
					{
						_upgradedState.SetActive(true);	
					}
					if (_persistants != null)
					{
						_persistants.SetActive(true);	
					}
					isBecomingUpgraded = true;
				}
			}
			else
			{
				isUpgraded = false;
				if (_normalState != null)
				{
					_normalState.SetActive(true);
				}
				if (_upgradedState != null)
				{
					_upgradedState.SetActive(false);
				}
				if (_persistants != null)
				{
					// Persistant sprites are shown in both states.
					_persistants.SetActive(true);
				}
			}
			
			if (_optionalColider != null)
			{
				_optionalColider.enabled = true;
			}

			if (_upgradeBonuses != null)
			{
				foreach (UpgradeBonus bonus in _upgradeBonuses)
				{
					bonus.EnableUpgrade(isBecomingUpgraded);
				}
			}

			// When hideMainObject is set, the upgradable's main linked object is deactivated; if
			// this linker is that main object, it hides itself.
			if (gameObject.activeInHierarchy && hideMainObject && _linkedUpgradable != null)
			{
				Upgradable upgradable = _linkedUpgradable.GetComponent<Upgradable>();
				if (upgradable != null)
				{
					upgradable.MainUpgradableObject.gameObject.SetActive(false);
				}
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogError("Something is wrong with UpgradableLinker: '" + this.name + "', error message: '" + ex.Message + "'", gameObject);
            Debug.LogError(ex.GetType().FullName + " " + ex.StackTrace);
        }
	}
	
	/// <summary>
	/// I needed different method for hidding objects liked to Upgradable and linker with optional collider (LettersBasket)
	/// </summary>
	public void HideOnScene()
	{
		if (_normalState != null)
		{
			_normalState.SetActive(false);
		}
		if (_upgradedState != null)
		{
			_upgradedState.SetActive(false);
		}
		if (_persistants != null)
		{
			_persistants.SetActive(false);
		}

		if (_optionalColider != null)
		{
			_optionalColider.enabled = false;
		}
	}

	/// <summary>
	/// Ignored unless useForcedLink is set, so only linkers marked for forced linking accept the
	/// target.
	/// </summary>
	public void ForceLinkUpgradable(GameObject forcedUpgradable)
	{
		if (useForcedLink)
		{
			_linkedUpgradable = forcedUpgradable;
		}
	}
}
