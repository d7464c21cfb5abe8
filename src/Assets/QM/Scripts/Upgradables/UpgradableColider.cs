/*
 * Passes mouse up, enter and exit events on this collider to the assigned Upgradable's handlers.
 */
using UnityEngine;

public class UpgradableColider : MonoBehaviour
{
	public Upgradable upgradable;

	private void OnMouseUp()
	{
		upgradable.MouseUpHandler();
	}

	private void OnMouseEnter() 
	{
		upgradable.MouseEnterHandler();
	}

	private void OnMouseExit()
	{
		upgradable.MouseExitHandler();
	}
}
