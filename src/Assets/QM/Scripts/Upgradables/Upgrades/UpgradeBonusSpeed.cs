/*
 * Returns the inspector pick-time multiplier, or zero while the bonus is disabled.
 */
using UnityEngine;

public class UpgradeBonusSpeed : UpgradeBonus
{
	[Header("Multiplies Item pick time (default = 0.5)")]
	[Range(0f, 2f)]
	public float _pickTimeMultiplier = .5f;

	public override float GetBonus()
	{
		_bonus = _pickTimeMultiplier;
		return base.GetBonus();
	}
}
