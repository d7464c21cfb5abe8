/*
 * Tweens a shown integer from its last value to realValue with iTween over changeDuration seconds,
 * using cubic ease-in-out. SetValue sets both values with no animation. IncreaseValue and
 * DecreaseValue shift realValue, tween from the shown value and play their optional animation.
 * iTween calls AnimationUpdate, UpdateStart and UpdateComplete by name as the tween runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ValuePresenter : MonoBehaviour
{
	public Animation increaseAnimation;
	public Animation decreaseAnimation;
	public Animation completeAnimation;
	public float changeDuration = 2;

	public int realValue;
	private int dummyValue;
	
	public void SetValue(int value)
	{
		dummyValue = value;
		realValue = value;
	}
	
	public void IncreaseValue(int amount)
	{
		realValue += amount;
		AnimateValue((float)dummyValue, (float)realValue, changeDuration);
		if (increaseAnimation != null)
			increaseAnimation.Play();
	}
	
	public void DecreaseValue(int amount)
	{
		realValue -= amount;
		AnimateValue((float)dummyValue, (float)realValue, changeDuration);
		if (decreaseAnimation != null)
			decreaseAnimation.Play();
	}

	public int GetUpdatedValue()
	{
		return dummyValue;
	}
		
	protected virtual void UpdateStart ()
	{
	}
	
	protected virtual void UpdateComplete ()
	{
		if (completeAnimation != null)
			completeAnimation.Play();
	}
	
	protected virtual void UpdateValue ()
	{
	}
	private void AnimateValue(float initValue, float targetValue, float animationTime)
	{
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", initValue,
			"to", targetValue,
			"time", animationTime,
			"easeType", iTween.EaseType.easeInOutCubic,
			"onUpdate", "AnimationUpdate",
			"onComplete", "UpdateComplete",
			"onStart", "UpdateStart"));
	}
	private void AnimationUpdate(float val)
	{
		// The int cast truncates, so 4.9 shows as 4 until the tween reaches 5; the virtual
		// UpdateValue then lets subclasses react.
		dummyValue = (int)val;
		UpdateValue ();
	}
}
