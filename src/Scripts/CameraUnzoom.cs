/// <summary>
/// Runs the base Fire, then unzooms the CameraScaller over aData.duration.
/// </summary>
public class ActionCameraUnzoom : Action
{
    public override void Fire()
    {
        base.Fire();
        GetComponent<CameraScaller>().UnZoom(Utils.ToFloat(this.aData.duration));
    }
}
