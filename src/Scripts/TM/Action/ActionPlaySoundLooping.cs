/*
 * Calls the base Fire, then starts the looping sound named by the text; the returned id is not
 * used.
 */
using UnityEngine;

class ActionPlaySoundLooping : Action
{
	public override void Fire()
	{
		base.Fire();
		int id = 0;
		Singleton<SoundManager>.Instance.TryPlayLoopingSound(aData.text, out id);
	}
}
