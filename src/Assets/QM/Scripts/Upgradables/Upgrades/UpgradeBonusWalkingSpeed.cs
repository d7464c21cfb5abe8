/*
 * Returns the inspector walking-speed amount (0.2 by default), or zero while the bonus is
 * disabled.
 */
using UnityEngine;

public class UpgradeBonusWalkingSpeed : UpgradeBonus
{
	[Header("Increase walking speed by set amount (default = 0.2)")]
	[Range(0f, 1f)]
	public float _bonusWalkingSpeed = .2f;
	
	public override float GetBonus()
	{
		_bonus = _bonusWalkingSpeed;
		return base.GetBonus();
	}
}
