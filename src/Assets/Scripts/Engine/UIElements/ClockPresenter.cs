/*
 * Runs a countdown or count-up timer shown on a UI Text, and can animate jumps in its value
 * through the ValuePresenter tween. While _isOn is set, FixedUpdate moves _timer by
 * Time.deltaTime, and it redraws the text on every tick, even when paused. DecreaseTime pauses the
 * clock and tweens down from the shown seconds. Each tween step writes its value back into _timer
 * through UpdateValue, and UpdateComplete resumes the clock. IncreaseTime, by contrast, adds to
 * _timer at once with no animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ClockPresenter : ValuePresenter
{
	public bool countTimeForward;
	public bool autoplay;
	public bool showMinutes;
	public int initTimeInSeconds;
	public int targetTimeInSeconds;

	private Text _textComponent;
	protected float _timer;
	
	protected bool _isOn;
	
	private int _seconds;
	private int _minutes;
	private int _secondsMinusMinutes;
	
	public virtual void StartClock()
	{
		this.ResetClock();
		_timer = (float)initTimeInSeconds;
		_isOn = true;
	}
	
	public void PauseClock()
	{
		_isOn = false;
	}
	
	public void StopClock()
	{
		this.ResetClock();
		_isOn = false;
	}
	
	public void ResumeClock()
	{
		_isOn = true;
	}
	
	public void IncreaseTime(int seconds)
	{
		_timer += seconds;
	}
	
	public void DecreaseTime(int seconds)
	{
		this.PauseClock();
		// _seconds holds the whole seconds last formatted, so the tween starts from what the
		// player sees, not from the fractional timer.
		this.SetValue(this._seconds);
		this.DecreaseValue(seconds);
	}

	protected virtual void ResetClock()
	{
		_timer = 0;
	}
	
	protected override void UpdateComplete()
	{
		base.UpdateComplete();
		this.ResumeClock();
	}
	
	protected override void UpdateValue()
	{
		base.UpdateValue();
		_timer = (float)this.GetUpdatedValue();
	}
		
	// Use this for initialization
	private void Start ()
	{
		this.doInit();
	}
	
	public void doInit()
	{
		this._textComponent = base.GetComponent<Text>();
		
		if (! this._textComponent)
		{
			this._textComponent = base.GetComponentInChildren<Text>();
		}
		
		if (this._textComponent)
		{
			this._textComponent.text = String.Empty;
		}
		
		if (autoplay)
		{
			this.StartClock();
		}
	}
	
	private void FixedUpdate()
	{
		if (_isOn)
		{
			if (countTimeForward)
			{
				_timer += Time.deltaTime;
				
				// A target of zero means no upper limit; otherwise the clock pauses and is clamped
				// exactly at the target.
				if (targetTimeInSeconds != 0 && _timer > targetTimeInSeconds)
				{
					this.PauseClock();
					_timer = targetTimeInSeconds;
				}
			}
			else
			{
				_timer -= Time.deltaTime;
				
			    // Reaching zero calls the virtual TimerFinished, which by default pauses the clock
			    // and pins the timer at 0.
			    if (_timer <= 0f) {
			
			        this.TimerFinished();
			    }
			}
		}

		this.PresentTimer ();
	}

	protected virtual void PresentTimer ()
	{
		this._textComponent.text = this.FormatTimer((int)_timer);
	}

	protected virtual string FormatTimer(int input)
	{
		this._seconds = input;
		this._minutes = input / 60;
		// Example: 125.7 seconds is cast to 125, which gives 2 minutes and 5 seconds, shown as
		// 2:05 with showMinutes on, otherwise as 125.
		this._secondsMinusMinutes = Mathf.FloorToInt(this._seconds - this._minutes * 60);
		
		string timerText;
		
		if (showMinutes)
		{
			timerText = String.Format("{0:0}:{1:00}", this._minutes, this._secondsMinusMinutes);
		}
		else
		{
			timerText = this._seconds.ToString();;
		}
		
		return timerText;		
	}
	
	public float GetTimer()
	{
		return _timer;
	}
	
	public void SetTimer(int sec)
	{
		_timer = sec;
	}
	
	public bool IsPlaying()
	{
		return _isOn;
	}
	
	public virtual void TimerFinished()
	{
		this.PauseClock();
		_timer = 0f;
	}
}
