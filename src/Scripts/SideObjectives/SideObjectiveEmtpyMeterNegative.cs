/*
 * Counts down from param seconds while active, shows the time left on the meter, and fails when it
 * reaches zero.
 */
using UnityEngine;

public class SideObjectiveEmtpyMeterNegative : SideObjective {
	private float _timeDelta;
	public SideObjectiveEmtpyMeterNegative()
		: base()
	{

	}

	public override void Start()
	{
		base.Start();
		sideObjectiveInfo.sideObjectiveCompleted = true;
		// The meter starts full.
		sideObjectiveInfo.counter = Utils.ToInt(sideObjectiveInfo.param);
		UpdateMeter();
	}

	void Update()
	{
		if (!isActive)
			return;

		if (!sideObjectiveInfo.sideObjectiveCompleted)
			return;

		// Time accumulates only in frames where the objective is active and still achieved.
		_timeDelta += Time.deltaTime;
		// With param 60, after 15.4 s this gives 60 - 15 = 45, for a fill of 0.75.
		sideObjectiveInfo.counter = Utils.ToInt(sideObjectiveInfo.param) - (int)_timeDelta;
		UpdateMeter();
		if (sideObjectiveInfo.counter <= 0)
		{
			Fail();
		}   
		Deb();
	}

	public override void UpdateMeter()
	{
		if (_sideObjectiveFill == null)
			return;
		_sideObjectiveFill.fillAmount = sideObjectiveInfo.counter / (float)Utils.ToInt(sideObjectiveInfo.param);
	}

	private void ResetMeter()
	{
		_timeDelta = 0;
		sideObjectiveInfo.counter = Utils.ToInt(sideObjectiveInfo.param);
		UpdateMeter();
	}

	private  void Deb()
	{
	}

	protected override void Init()
	{
		if (_isInit)
			return;
		base.Init();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

	}
}
