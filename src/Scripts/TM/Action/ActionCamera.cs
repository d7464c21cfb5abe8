using UnityEngine;

/**
 * @class 		ActionCamera
 * @description Moves the story camera to the given target's position. Target
 * 				is defined within the actionData model.
 * @usage		Story
 */
public class ActionCamera : ActionStory
{
	private GameObject container;

	public override void Init(ActionData aData)
	{
		base.Init(aData);
	}

	public override void Fire()
	{
		container = GameObject.Find("CameraContainer");
		var obj = GameObject.Find(aData.target);

		iTween.MoveTo(container, iTween.Hash(
			"position", obj.transform.position,
			"time", Utils.ToFloat(aData.duration),
			"easetype" ,"easeInOutQuad",
			"oncomplete", "Service",
			"oncompletetarget", gameObject));

		// Automatically proceed after the set duration as there will be no point for us to click on this one.
		if(aData.duration == "0")
		{
			Utils.WaitFrame(this, Service);
		}
	}
}
