/*
 * Counts down a duration read from the balance sheet for this state's id, hiding the slot item's
 * sprite and playing an optional animation meanwhile. Update adds frame time once counting is
 * fired. Timeout restores the sprite, stops the looping sound and sends OnTimeout to the Usable's
 * FSM before calling OnStateFire.
 */
using System.Linq;

using UnityEngine;
using System;
public class StateRestockerCounting : UsableState
{
    private bool _isFired = false;
    private bool _isFinished = false;
    private bool _timeout = false;
    private float _timelapse = 0;
    private float _duration = 0;
    private int _soundId = 0;

    private SlotItem _slotItem;

    private bool _spriteRendererStartingState;

    /// <summary>
    /// Count the duraton and start the animation.
    /// </summary>
    public override void Start()
    {
        base.Start();
        StartCounting();
    }
    /// <summary>
    /// Release the busy state.
    /// </summary>
    /// <param name="action"></param>
    public override void OnActionTimeout(Action action)
    {
        GetComponent<Usable>().SendFSMEvent("OnTimeout");
    }

    public override void OnActionComplete(Action action)
    {
        GetComponent<Usable>().SendFSMEvent("OnService");
    }

    void Update()
	{
		if(!_isFired)
		{
			return;
		}		
		
		// A duration of zero or less times out on the first Update, and since Timeout clears
		// _isFired it runs once.
		if (_duration > 0 && _timelapse < _duration)
		{
			_timelapse += Time.deltaTime;
		}
		else 
		{
			Timeout();
		}
	}
	
	private void StartCounting()
	{
		_duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);
		_isFired = true;

        _slotItem = GetComponent<Usable>().GetUsableSlotItem();
        // Remembered so that Timeout restores the sprite to the state it had before, rather than
        // forcing it on.
        _spriteRendererStartingState = _slotItem.spriteRenderer.enabled;
        _slotItem.spriteRenderer.enabled = false;

        //optional animation
        Usable _thisUsable = GetComponent<Usable>();
        try
        {
            string animName = _thisUsable.animations.FirstOrDefault(a => a.key == "StateRestockerCounting").value;
            float length = Utils.GetAnimationClipDuration(_thisUsable.animator, animName);
            // Stretches the clip to fill the duration: a 2 s clip over a 4 s duration plays at
            // speed 0.5.
            _thisUsable.animator.speed = length / _duration;
            _thisUsable.animator.Play(_thisUsable.animations.FirstOrDefault(a => a.key == "StateRestockerCounting").value);
        }
        catch (NullReferenceException)
        {
            Debug.LogWarning("couldnt find animation for StateRestockerCounting");
        }
    }
	/// <summary>
	/// Raises the timeout event.
	/// </summary>
	public virtual void Timeout()
	{
		_isFired = false;
		_isFinished = true;
		_timeout = true;
        _slotItem.spriteRenderer.enabled = _spriteRendererStartingState;

		Singleton<SoundManager>.Instance.StopLoopingSound(_soundId);
		Usable currentItem = GetComponent<Usable>();
		currentItem.SendFSMEvent("OnTimeout");
        currentItem.OnStateFire(this);
    }
}
