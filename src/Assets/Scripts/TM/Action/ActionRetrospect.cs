using UnityEngine;

public class ActionRetrospect : ActionStory
{
    // Effect types
    private Camera effectCamera;
    private Camera excludeCamera;
    private GameObject character;

    public override void Fire()
    {
		Debug.Log("ActionRetrospect");

		//Find character Sprite
		this.character = GameObject.Find(aData.actor).transform.Find("Sprite").gameObject;

		//Set Sepia shader
		if (character.layer != LayerMask.NameToLayer("TransparentFX"))
		{
			character.layer = LayerMask.NameToLayer("TransparentFX");
			//Make sure Sepia fill starts at -0.1 (when Sepia still has no effect).
			Singleton<MaterialManager>.Instance[MaterialManager.Mat.SEPIA].SetFloat("_Fill", -0.1f);
			iTween.ValueTo (gameObject, iTween.Hash ("from", -0.1f, "to", 1.0f, "time", Utils.ToFloat(aData.duration), "onupdate", "UpdateSepia"));
		}
		else
		{	
			//Makes sure Sepia fill starts at 1 (when Sepia has maximum effect).
			Singleton<MaterialManager>.Instance[MaterialManager.Mat.SEPIA].SetFloat("_Fill", 1.0f);
			iTween.ValueTo (gameObject, iTween.Hash ("from", 1.0f, "to", -0.1f, "time", Utils.ToFloat(aData.duration), "onupdate", "UpdateSepia", "oncomplete", "OnEndRetrospect"));
		}

		//Continuing to the next action once done.
		base.Fire();
    }

	//Updates Sepia fill in TM Materials.
	private void UpdateSepia(float fill)
	{
		Singleton<MaterialManager>.Instance[MaterialManager.Mat.SEPIA].SetFloat("_Fill", fill);	
	}

	//Changes the character's layer back to Default.
	private void OnEndRetrospect()
	{
		character.layer = LayerMask.NameToLayer("Default");
	}
}
