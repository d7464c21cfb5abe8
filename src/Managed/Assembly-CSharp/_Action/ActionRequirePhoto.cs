/// <summary>
/// A photo request: firing enables the character's satisfaction meter, and fire and timeout events
/// go to the action's usable whenever it exists.
/// </summary>
public class ActionRequirePhoto : Action
{
	public override void Fire()
	{
		base.Fire();
		GetComponent<Character>()._satisfactionMetter.IsEnabled = true;
		OnActionFire();
	}

	public override void OnActionFire()
	{
		Usable actionUsable = GetActionUsable();
		if (!(actionUsable == null))
		{
			actionUsable.OnActionFire(this);
		}
	}

	public override void OnTimeout()
	{
		Usable actionUsable = GetActionUsable();
		if (!(actionUsable == null))
		{
			actionUsable.OnActionTimeout(this);
		}
	}
}
