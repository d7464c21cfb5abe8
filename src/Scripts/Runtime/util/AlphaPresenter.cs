/*
 * Fades an Image's alpha toward an integer target read as a percentage, so 100 is opaque and 50 is
 * half transparent. The change methods move the target _number, lengthen the fade window by
 * changeDuration and start the base ValuePresenter tween. FixedUpdate eases _numberDummy toward
 * _number and writes _numberDummy / 100 into the alpha. When the window ends, it snaps to the
 * target and stops.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaPresenter : ValuePresenter
{
	private int _number;
	private float _numberDummy;
	
	private Image _imageComponent;
	
	private float _timer;
	
	private float _timerFinish;
	
	private bool _isOn;
	
	// Use this for initialization
	private void Start ()
	{
		this._number = this.realValue;
		this._numberDummy = this._number;
		
		this._timer = 0f;
		this._timerFinish = 0f;
		
		this._imageComponent = base.GetComponent<Image>();
		this._isOn = false;
	}

	private void FixedUpdate()
	{
		if (this._isOn)
		{
			if (this._timer < this._timerFinish)
			{
				this._timer += Time.deltaTime;
				// Each step moves by the remaining gap divided by the steps left, so the fade is
				// linear: a gap of 60 with 3 steps left moves 20.
				this._numberDummy += (this._number - this._numberDummy) / ((this._timerFinish - this._timer) / Time.deltaTime);
			}
			else
			{
				this._timer = 0f;
				this._timerFinish = 0f;
				
				this._numberDummy = this._number;
				
				this._isOn = false;
			}

			this._imageComponent.color = new Color(this._imageComponent.color.r, this._imageComponent.color.g, this._imageComponent.color.b, this._numberDummy / 100f);
		}
	}

	public void AnimStart()
	{
		// Adds instead of resetting, so a second change during a fade makes the fade longer.
		this._timerFinish += changeDuration;
		this._isOn = true;
	}
	
	public void IncNumber(int v)
	{
		this.AnimStart();
		this.SetValue(this._number);
		this._number += v;
		this.IncreaseValue(v);
	}
	
	public void DecNumber(int v)
	{
		this.AnimStart();
		this.SetValue(this._number);
		this._number -= v;
		this.DecreaseValue(v);
	}
	
	public void ChangeNumber(int v)
	{
		if (v == this._number)
			return;
	
		if (v < this._number)
		{
			this.DecNumber(this._number - v);
		}
		else
		{
			this.IncNumber(v - this._number);
		}
	}
	
	public void SetNumber(int v)
	{
		if (v == this._number)
			return;
	
		if (v < this._number)
		{
			this.DecNumber(this._number - v);
		}
		else
		{
			this.IncNumber(v - this._number);
		}
	}
	
	public void SetRange(int vStart, int vEnd)
	{
		// Sets the start with no animation, then animates to vEnd.
		this._number = vStart;
		
		this.SetNumber(vEnd);
	}

	public int GetNumber()
	{
		return this._number;
	}
}
