
/// <summary>
/// Calls the base Fire first, then stops the looping sound named by the action's text.
/// </summary>
class ActionStopLoopingSound : Action
{
	public override void Fire()
	{
		base.Fire();
		Singleton<SoundManager>.Instance.StopLoopingSound(aData.text);
	}
}
