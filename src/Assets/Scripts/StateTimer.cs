/*
 * Base timed state. Start reads the duration for this state's id, applies the material and
 * suffixed item sprite to the slot item and plays any child particles. Update then adds frame time
 * until Timeout sends OnTimeout. Subclasses call Init to choose the material, the sprite suffix
 * and an optional rotating meter whose value maps progress through offset and divisor.
 */
using UnityEngine;
using System;
public class StateTimer : UsableState
{
    protected bool _isFired = false;
	protected bool _isFinished = false;
	protected bool _timeout = false;
	protected float _timelapse = 0;
	protected float _duration = 0;
	protected string _itemId = string.Empty;
	protected SlotItem _slotItem;
	protected Usable _usable;
	protected MaterialManager.Mat _material;
	protected float _offset = 1f;
	protected float _divisor = 1f;
	protected RotatingCounter _counter;
	protected string _spriteSufix = "";


	/// <summary>
	/// Count the duraton and start the animation.
	/// </summary>
	public override void Start()
	{
		base.Start();
        _usable = GetComponent<Usable>();
		_slotItem = _usable.GetUsableSlotItem();
		StartCounting();
	}
	
	/// <summary>
	/// StartCounting reads _material and _spriteSufix, so Init must run before Start reaches it for
	/// them to apply.
	/// </summary>
	protected void Init(MaterialManager.Mat material, bool useMeter, string spriteSufix, float offset = 0f, float divisor = 3f)
	{
		_material = material;
		if(useMeter)
            InitMeter();
		_offset = offset;
		_divisor = divisor;
        _spriteSufix = spriteSufix;
	}

	
	/// <summary>
	/// Raises the timeout event.
	/// </summary>
	public virtual void Timeout()
	{
		_isFired = false;
		_isFinished = true;
		_timeout = true;

		Usable currentItem = GetComponent<Usable>();
		currentItem.SendFSMEvent ("OnTimeout");		
	}

    protected virtual void Update()
    {
        // With a Spill or Burn bonus, or during a tutorial, the timer stops at half its duration
        // without timing out, and because this runs before the _isFired check it repeats every
        // frame.
        if (_usable.GetUsableSlotItem().ContainsBonus("Spill") || _usable.GetUsableSlotItem().ContainsBonus("Burn") || Tutorial.Instance)
        {
            if (_timelapse >= _duration * 0.5f)
            {
                Stop();
                if (this is StateTimerOfferItem)
                {
                    ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
                    if (ps)
                    {
                        ps.Stop();
                    }
                }
            }
        }
        if (!_isFired)
		{
			return;
		}		
		
		if (_duration > 0 && _timelapse < _duration)
		{
			_timelapse += Time.deltaTime;
		}
		else 
		{
			Timeout();
		}
        if (_counter)
        {
            // With offset 0 and divisor 3, half the duration gives about 0.17; with offset 1 and
            // divisor 3 it gives 0.5.
            _counter.Value = (_timelapse / _duration + _offset) / _divisor;
        }
    }

    protected virtual void Stop ()
    {
        _isFired = false;
    }

    protected void InitMeter()
    {
        try
        {
            _counter = Utils.FindChildIncludingDeactivated(transform, "Counter").GetComponent<RotatingCounter>();
            _counter.gameObject.SetActive(true);
        }
        catch
        {

        }

    }
	
	private void StartCounting()
	{
		_duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);
		_isFired = true;

        // Restock states keep their slot item's look and particles, and only the timer runs.
        if (id.StartsWith("restock"))
        {
            return;
        }
        _slotItem.spriteRenderer.material = Singleton<MaterialManager>.Instance[_material];
		Singleton<IconManager>.Instance.LoadSprite(_slotItem.spriteRenderer, _slotItem.itemId + _spriteSufix);
		ParticleSystem particles = GetComponentInChildren<ParticleSystem>();
		if(particles)
		{
			particles.Play();
		}
    }
}
