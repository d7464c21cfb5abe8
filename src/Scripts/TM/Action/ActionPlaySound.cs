/*
 * Plays the sound named by the action's text, using the duration as a delay before playing.
 */
using UnityEngine;

class ActionPlaySound : Action
{
	public override void Fire()
	{
		base.Fire();
		float delay = Utils.ToFloat(aData.duration);
		// A duration of zero or less plays the sound immediately.
		if (delay > 0f)
		{
			Utils.DelayedCall(Singleton<SoundManager>.Instance, delay, () => { Singleton<SoundManager>.Instance.TryPlaySound(aData.text); });
		}
		else
			Singleton<SoundManager>.Instance.TryPlaySound(aData.text);
	}
}
