/*
 * Firing turns the character into a player-controlled helper: it gains Controllable if missing,
 * the Helper tag and playable type, loses satisfaction tracking, and completes immediately.
 */
using UnityEngine;

public class ActionHelper : Action
{
	public override void Fire()
	{
		base.Fire();
		if (GetComponent<Controllable>() == null)
		{
			base.gameObject.AddComponent<Controllable>();
		}
		base.gameObject.tag = "Helper";
		GetComponent<Character>().characterType = Character.CharacterType.playable;
		Satisfaction component = GetComponent<Satisfaction>();
		if ((bool)component)
		{
			Object.Destroy(component);
		}
		Complete();
	}
}
