/*
 * A bonus value that GetBonus returns while enabled and reports as zero after
 * EnableUpgrade(false).
 */
using UnityEngine;

public class UpgradeBonus : MonoBehaviour
{
	protected float _bonus;
	bool _isUpgraded = true;

	public void EnableUpgrade(bool newState)
	{
		_isUpgraded = newState;
	}

	public virtual float GetBonus()
	{
		if (_isUpgraded)
		{
			return _bonus;
		}
		return 0;
	}
}
