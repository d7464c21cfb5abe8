/*
 * Disables each usable named in aData.target, which is split on whitespace. The Usable component,
 * its node container and every child collider are switched off before the base Fire runs.
 */
using UnityEngine;

public class ActionDisableUsable : Action
{
    public override void Fire()
    {
		string[] _targets = aData.target.Split();
		foreach(string target in _targets)
		{
        	Usable _targetUsable = GameObject.Find(target).GetComponent<Usable>();
	        _targetUsable.enabled = false;
            _targetUsable.nodeContainer.SetActive(false);
			Collider2D[] _colliders = _targetUsable.GetComponentsInChildren<Collider2D>();
			foreach(Collider2D _coll in _colliders)
			{
				_coll.enabled = false;
			}
		}

        base.Fire();
    }
}
