/*
 * Moves the character to the object named by the item, and follower i to that object's child i.
 */
using UnityEngine;

public class ActionSpawn : ActionSimple
{
	public override void Init(ActionData aData)
	{
		base.transform.position = GameObject.Find(aData.item).transform.position;
		CharacterLeader component = GetComponent<CharacterLeader>();
		if ((bool)component)
		{
			for (int i = 0; i < component.followers.Count; i++)
			{
				try
				{
					component.followers[i].transform.position = GameObject.Find(aData.item).transform.GetChild(i).position;
				}
				catch
				{
					// Followers beyond the child count stand on the object's own position.
					component.followers[i].transform.position = GameObject.Find(aData.item).transform.position;
				}
			}
		}
		base.Init(aData);
	}
}
