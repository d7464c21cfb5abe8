/*
 * After the base fire, a coroutine moves the child Timer counter from 0 up to 1, or from 1 down to
 * the target, over the given seconds.
 */
using UnityEngine;
using System.Collections;

class ActionStartTheaterTimer : Action
{
	override public void Fire()
	{
		base.Fire();
		StartCoroutine(FireMeter(Utils.ToFloat(aData.item), Utils.ToFloat(aData.duration)));
	}

	IEnumerator FireMeter(float endValue, float time)
	{
		CutoutCounter _counter = Utils.FindChildIncludingDeactivated(transform, "Timer").GetComponent<CutoutCounter>();
		float value = endValue == 1f ? 0 : 1;
		_counter.Value = value;
		while (value != endValue)
		{
			value += endValue == 1f ? Time.deltaTime / time : -Time.deltaTime / time;
			// The clamp makes value land exactly on endValue, which ends the loop.
			value = endValue == 1f ? Mathf.Min(value, endValue) : Mathf.Max(value, endValue);
			_counter.Value = value;
			yield return null;
		}
	}
}
