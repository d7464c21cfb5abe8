/*
 * Returns the decay multiplier, or a fixed 0.1 when isGlobal is set, and zero while the bonus is
 * disabled.
 */
using UnityEngine;

public class UpgradeBonusPatience : UpgradeBonus
{
	[Header("Multiplies satisfaction decay time (default = 0.7)")]
	[Range(0f, 5f)]
	public float _decayTimeMultiplier = .7f;
	
	public bool isGlobal = false;

	public override float GetBonus()
	{
		if(isGlobal)
		{
			_bonus = 0.1f;
		}
		else
		{
			_bonus = _decayTimeMultiplier;
		}
        
		return base.GetBonus();
	}
}
