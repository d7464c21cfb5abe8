/*
 * Returns the integer tip as a float, or zero while disabled.
 */
using UnityEngine;

public class UpgradeBonusTips : UpgradeBonus
{
	[Header("Amount of Bonus Tip (default = 10)")]
	[Range(0, 20)]
	public int _bonusTip = 10;
	
	public override float GetBonus()
	{
		_bonus = _bonusTip;
		return base.GetBonus();
	}
}
