/*
 * Returns 1 when timer fail is disabled and 0 otherwise; it is always zero while the bonus is off.
 */
using UnityEngine;

public class UpgradeBonusLessSpill : UpgradeBonus
{
	[Header("Disables Timer fail (default = true)")]
	public bool _disableTimerFail = true;
	
	public override float GetBonus()
	{
		if (_disableTimerFail)
		{
			_bonus = 1f;
		}
		else
		{
			_bonus = 0f;
		}
		return base.GetBonus();
	}
}
