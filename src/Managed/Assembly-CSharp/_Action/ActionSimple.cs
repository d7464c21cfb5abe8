/*
 * A generic timed action. When fired with an image, it shows the image in the target usable's
 * image bubble or, failing that, in a bubble on the character. Pay actions show a currency icon
 * scaled to satisfaction instead, and Update redraws it whenever satisfaction changes. The first
 * think-about action in a level lasts one second.
 */
using UnityEngine;

public class ActionSimple : Action
{
	private int _prevSatisfaction;

	private ImageBubble _imgBubble;

	public override void Fire()
	{
		try
		{
			// Any failure reaching the target's bubble leaves _imgBubble unchanged.
			_imgBubble = GetComponent<Character>().GetTargetUsable().imageBubble;
		}
		catch { }
		base.Fire();
		if (!(aData.img != string.Empty))
		{
			return;
		}
		Bubble component = GetComponent<Bubble>();
		if (component != null)
		{
			if (!aData.id.StartsWith("actionPay"))
			{
				if ((bool)_imgBubble)
				{
					// "uncertain" shows a think bubble rather than an image.
					if (aData.img == "uncertain")
					{
						_imgBubble.CallThinkBubble(this);
					}
					else
					{
						_imgBubble.CallBubble(this, aData.img, true);
					}
				}
				else
				{
					bubble = component.AddImageBubble(aData.img);
				}
			}
			else
			{
				Character character = GetComponent<Character>();
				_prevSatisfaction = GetComponent<Satisfaction>().SatisfactionLevel;
				// The tens of satisfaction are rounded up, then halved rounding up, and the result
				// is clamped to 0..5 and appended to the currency name. For example, 57 gives 6,
				// then 3.
				int b = Mathf.CeilToInt((float)_prevSatisfaction / 10f) / 2 + Mathf.CeilToInt((float)_prevSatisfaction / 10f) % 2;
				if ((bool)_imgBubble)
				{
					_imgBubble.CallBubble(this, Singleton<TMLevel>.Instance.currency + Mathf.Clamp(b, 0, 5));
				}
				else
				{
					bubble = component.AddImageBubble(Singleton<TMLevel>.Instance.currency + Mathf.Clamp(b, 0, 5));
				}
			}
		}
	}

	public override void Update()
	{
		base.Update();
		if (!_isFired || !aData.id.StartsWith("actionPay"))
		{
			return;
		}
		try
		{
			_imgBubble = GetComponent<Character>().GetTargetUsable().imageBubble;
		}
		catch { }
		if (_prevSatisfaction != GetComponent<Satisfaction>().SatisfactionLevel)
		{
			_prevSatisfaction = GetComponent<Satisfaction>().SatisfactionLevel;
			// Zero satisfaction keeps the previous bubble.
			if (_prevSatisfaction != 0 && aData.img != string.Empty)
			{
				Bubble component = GetComponent<Bubble>();
				if ((bool)_imgBubble)
				{
					_imgBubble.CallBubble(this, Singleton<TMLevel>.Instance.currency + Mathf.Clamp(Mathf.CeilToInt((float)_prevSatisfaction / 10f) / 2 + Mathf.CeilToInt((float)_prevSatisfaction / 10f) % 2, 0, 5));
				}
				else if (component != null)
				{
					bubble = component.AddImageBubble(Singleton<TMLevel>.Instance.currency + Mathf.Clamp(Mathf.CeilToInt((float)_prevSatisfaction / 10f) / 2 + Mathf.CeilToInt((float)_prevSatisfaction / 10f) % 2, 0, 5));
				}
			}
		}
	}

	public override void DestroyBubble()
	{
		base.DestroyBubble();
		try
		{
			// The id must match exactly, so only "actionPay" closes the image bubble here.
			if ((bool)_imgBubble && aData.id == "actionPay")
			{
				_imgBubble.CloseBubble(true);
			}
		}
		catch
		{
		}
	}

	public override void OnComplete()
	{
		base.OnComplete();
	}

	public override float CalculateActionDuration()
	{
		// A shared level flag makes only the first think-about action short.
		if (aData.id.StartsWith("actionThinkAbout") && !Singleton<TMLevel>.Instance.wasFirstThinkAbout)
		{
			Singleton<TMLevel>.Instance.wasFirstThinkAbout = true;
			return 1f;
		}
		return base.CalculateActionDuration();
	}

	public override void OnFireTutorial()
	{
		Tutorial.Instance.OnActionFire(this);
	}
}
