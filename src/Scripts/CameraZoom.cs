/*
 * After the base Fire, zooms the CameraScaller onto the object named by aData.item over
 * aData.duration.
 */
using UnityEngine;

public class ActionCameraZoom : Action
{
	public override void Fire()
	{
        base.Fire();
        GameObject target = GameObject.Find(this.aData.item);
		GetComponent<CameraScaller>().Zoom(target.transform, Utils.ToFloat(this.aData.duration));
	}
}
