/*
 * Counts down the movie length from TMLevel, filling the Timer meter from 0 toward 1, then sends
 * OnTimeout to the usable's FSM. A day that has already ended uses 8 seconds instead.
 */
using UnityEngine;

public class StateTheaterWait : UsableState {
    private float _internalCounter;

	private CutoutCounter _counter;
	private float _duration = 5;
	
	float _multiplier = 1f;

	public StateTheaterWait() {}

	public override void Start() {
		base.Start();
        _duration = TMLevel.Instance.GetMovieDuration();
        if (TMLevel.Instance.hasDayEnded)
        {
            _duration = 8f;
        }
        _internalCounter = _duration;
        InitMeter();
        TMLevel.OnDayEnd += OnDayEnd;
        AchievementManager.Instance.UpdateAchievementProgress("achi_movie_screenings", 1);
    }

    private void Update()
    {
        if (_internalCounter > 0f)
        {
            _internalCounter -= _multiplier * Time.deltaTime;
            UpdateMeter();
        }
        else
        {
            Timeout();
        }
    }

    private void Timeout()
    {
        var usable = GetComponent<Usable>();
        usable.SendFSMEvent("OnTimeout");
    }

    private void OnDestroy()
    {
        TMLevel.OnDayEnd -= OnDayEnd;
    }

    private void InitMeter() {
		_counter = Utils.FindChildIncludingDeactivated(transform, "Timer").GetComponent<CutoutCounter>();
		_counter.gameObject.SetActive(true);
		_counter.Value = 0;
	}
	
	private void UpdateMeter() {
		// With a 20-second duration and 5 seconds left, the meter reads 0.75.
		_counter.Value = (_duration - _internalCounter) / _duration;
	}

    private void OnDayEnd() {
        TMLevel.OnDayEnd -= OnDayEnd;
        // Speeds the countdown so a full screening takes 8 real seconds; a 24-second movie gets
        // multiplier 3. The handler unsubscribes itself, so it runs only once.
        _multiplier = _duration / 8.0f;
    }
}
