public class ActionRequirePhoto : Action
{
	public override void Fire()
	{
		GetComponent<Character>()._satisfactionMetter.IsEnabled = true;
		base.Fire();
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
