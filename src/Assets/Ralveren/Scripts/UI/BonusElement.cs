/*
 * Shows a bonus popup: Init fills its texts and, after the BonusFire clip length, raises
 * OnDestroyEv and destroys the object a frame later, while Update keeps it between x 0 and 21.48.
 */
using UnityEngine;
using UnityEngine.UI;

public class BonusElement : MonoBehaviour
{
	public BonusManagerV2.BonusType bonusType;
	public Text pointsText;
	public Text bonusText;
	public Text countText;
	public Animator animator;
	public delegate void BonusElementEvent(BonusElement sender);

    public static event BonusElementEvent OnDestroyEv;

	RectTransform _rectTransform;
	float _canvasScale = 1;

	public void Init(int points, int count = 0)
	{
		if (pointsText)
		{
			pointsText.text = "+" + points;
		}

		if (countText)
		{
			countText.text = count.ToString();
		}

		if (bonusText)
		{
			// The label's current text minus its first character is used as the language key,
			// formatted with count.
			bonusText.text = string.Format(Singleton<LangManager>.Instance[bonusText.text.Substring(1)], count.ToString());
		}

		_rectTransform = GetComponent<RectTransform>();
		_canvasScale = GameObject.Find("BubbleCanvas").transform.localScale.x;
		
		Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, "BonusFire"), delegate()
		{
			if (OnDestroyEv != null)
			{
				OnDestroyEv(this);
			}

			Utils.WaitFrame(this, delegate()
			{
				Destroy(gameObject);
			});
		});
	}

	void Update()
	{
		if (!_rectTransform) return;

		// Half the width scaled by the canvas gives the edge offset; e.g. x 1, width 4, scale 1
		// gives a left edge of -1, so the popup moves right by 1.
		if (_rectTransform.position.x - _rectTransform.rect.width / 2 * _canvasScale < 0)
		{
			transform.position += Vector3.left * (_rectTransform.position.x - _rectTransform.rect.width / 2 * _canvasScale);
		}
		else if (_rectTransform.position.x + _rectTransform.rect.width / 2 * _canvasScale > 21.48f)
		{
			transform.position -= Vector3.right * (_rectTransform.position.x + _rectTransform.rect.width / 2 * _canvasScale - 21.48f);
		}



	}
}
