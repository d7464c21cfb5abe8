/*
 * A bonus fixed at 1, assigned in Start.
 */
using UnityEngine;

public class UpgradeBonusAutoStock : UpgradeBonus
{
	private void Start()
	{
		_bonus = 1;
	}
}
