using UnityEngine;

public class ActionFakeMouse : ActionStory
{
	public ActionFakeMouse()
	{
	}

	public override void Update()
	{
		//no need to do the update behaviour because the ghost should not exist anyway
	}

	override public void Fire()
	{
		base.Fire();
		FindObjectOfType<FakeCollectible>().EnableCollider();
	}
}
