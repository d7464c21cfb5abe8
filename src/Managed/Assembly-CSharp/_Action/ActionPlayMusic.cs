/*
 * Firing plays the music track named by the action's item.
 */
using UnityEngine;

internal class ActionPlayMusic : Action
{
	public override void Fire()
	{
		base.Fire();
		Singleton<SoundManager>.Instance.PlayMusic(aData.item);
	}
}
