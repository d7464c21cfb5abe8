/*
 * Working state that shows the "closed" child of the Normal or Upgraded sprite set while active
 * and switches to "open" when destroyed. On timeout it releases the acting character's nodes
 * before the base timeout handling.
 */
using UnityEngine;

/// <summary>
/// This state will interchange two child objects so that one is enabled at a time.
/// </summary>
public class StateWorkAndRelease : StateWorking
{
	GameObject closededState;
	GameObject openedState;
      
	public override void Start ()
	{
		base.Start ();
		Usable selectedUsable = GetComponent<Usable>();
		UpgradableLinker linker = GetComponent<UpgradableLinker>();
		if(selectedUsable == null || linker == null)
		{
			return;
		}
		GameObject selectedSpritesObject = null;
		// The set is found by a scene path built from this object's name, and a missing set,
		// Usable or UpgradableLinker leaves the sprites untouched.
		if(linker.isUpgraded)
		{
			 selectedSpritesObject = GameObject.Find(gameObject.name + "/Sprites/Upgraded");
		}
		else
		{
			selectedSpritesObject = GameObject.Find(gameObject.name + "/Sprites/Normal");
		}
		if(selectedSpritesObject == null)
		{
			return;
		}
		foreach (Transform child in selectedSpritesObject.transform) 
		{
			if(child.name == "closed")
			{
				closededState = child.gameObject;
				continue;
			}
			if(child.name == "open")
			{
				openedState = child.gameObject;
				continue;
			}
		}
		if(closededState == null | openedState == null)
		{
			return;
		}
		openedState.SetActive(false);
		closededState.SetActive(true);
	}

	void OnDestroy ()
	{
		// If either child was not found at Start, destruction changes nothing.
		if(closededState == null | openedState == null)
		{
			return;
		}
		openedState.SetActive(true);
		closededState.SetActive(false);
	}

	public override void OnActionTimeout (Action action)
	{
		action.GetComponent<Character>().ReleaseNodes();
		base.OnActionTimeout (action);
	}
}
