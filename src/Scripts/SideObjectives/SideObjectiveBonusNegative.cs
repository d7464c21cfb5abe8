/*
 * Negative objective: it starts completed and fails when a bonus whose type name equals param is
 * awarded, so it is passed at level end only if that bonus never occurred.
 */
using UnityEngine;

public class SideObjectiveBonusNegative : SideObjective
{
	public override void Start()
	{
		base.Start();
		sideObjectiveInfo.sideObjectiveCompleted = true;
	}

	protected override void Init()
	{
		if(_isInit) return;
		base.Init();
		BonusManagerV2.OnBonus += BonusManagerV2_OnBonus;
	}

	void BonusManagerV2_OnBonus(BonusManagerV2.BonusType type, int count, string text = "")
	{
		if(type.ToString() == sideObjectiveInfo.param)
		{
			Fail();
		}
	}

	public override void OnDestroy() 
	{
		base.OnDestroy();
		BonusManagerV2.OnBonus -= BonusManagerV2_OnBonus;
	}

}
