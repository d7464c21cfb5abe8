/*
 * One profile slot in a list: it shows a name and an active frame, and a click on a named plate
 * asks the parent PlayerProfileMenu to focus that name, while blank plates ignore clicks.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerProfilePlate : MonoBehaviour 
{
	public Text profileName;
	public GameObject activeFrame;

	public void SwitchActive( bool isActive )
	{
		activeFrame.SetActive( isActive );
	}

	public void ClearPlate()
	{
		profileName.text = string.Empty;
		SwitchActive( false );
	}

	public void AddProfileToPlate( string playerName )
	{
		profileName.text = playerName;
	}

	// Plate button's OnClick
	public void OnPlateClick()
	{
		if( profileName.text != string.Empty )
		{
			GetComponentInParent<PlayerProfileMenu>().SwitchFocusedPlate( profileName.text );
		}
	}
}
