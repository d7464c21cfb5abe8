/*
 * Init destroys this object whenever any StateFed exists in the scene, and still runs the base
 * Init afterwards.
 */
using UnityEngine;

public class ActionFeeding : Action
{
    public override void Init(ActionData aData)
    {
		if(FindObjectOfType<StateFed>())
        {
            Destroy(gameObject);
        }
        base.Init(aData);
    }
}
