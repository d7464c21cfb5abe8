/*
 * Shows an integer on a Text that counts to each new value over changeDuration seconds. The change
 * methods set the target _number, reset the count window and start the base ValuePresenter tween.
 * FixedUpdate moves _numberDummy by a linear share of the remaining gap each tick and prints it
 * rounded. Once the window ends, it shows the exact target.
 */
using UnityEngine;
using UnityEngine.UI;

public class NumberPresenter : ValuePresenter
{	
	private int _number;
	private float _numberDummy;
	
	private Text _textComponent;
	
	private float _timer;
	
	private float _timerFinish;
	
	// Use this for initialization
	private void Start ()
	{
		this._number = this.realValue;
		this._numberDummy = this._number;
		
		this._timer = 0f;
		this._timerFinish = 0f;
		
		this._textComponent = base.GetComponent<Text>();
		this._textComponent.text = string.Empty;
	}

	private void FixedUpdate()
	{
		if (this._timer < this._timerFinish)
		{
			this._timer += Time.deltaTime;
			this._numberDummy += (this._number - this._numberDummy) / ((this._timerFinish - this._timer) / Time.deltaTime);
		}
		else
		{
			this._timer = 0f;
			this._timerFinish = 0f;
			
			this._numberDummy = this._number;
		}

		this._textComponent.text = Mathf.RoundToInt(this._numberDummy) + string.Empty;
	}

	public void AnimStart()
	{
		// A change during a count keeps the elapsed _timer, so the new count only gets what is
		// left of changeDuration.
		this._timerFinish = changeDuration;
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

	public int GetNumber()
	{
		return this._number;
	}
}
