/*
 * Shows a bubble over a speaker that holds one or more icons, a draining fill timer, or a thought
 * cloud, and keeps it from overlapping a neighbouring bubble. The icon and fill calls return early
 * once blocked; every call moves the bubble to a kid pivot or its saved start anchors, toggles
 * tip, background and cloud parts, and replays the spawn animation if the bubble was hidden or
 * closing. Start saves the start anchors and the background's rest x, which SetPosition and Update
 * restore; a Gameplay timeline event re-reads the rest x. Each frame, Update pushes the background
 * away from the neighbour and picks a centred, left or right tip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ImageBubble : MonoBehaviour
{
	/// <summary>
	/// Icon slots filled in order; slots beyond the icon count are hidden.
	/// </summary>
	public List<Image> images = new List<Image>();

	public ImageBubble neighbour;

	public RectTransform background;

	public RectTransform tip;

	public RectTransform leftTip;

	public RectTransform rightTip;

	public RectTransform thinking;

	public Image fill;

	private Coroutine _fillCoroutine;

	public Animator bubbleAnimator;

	/// <summary>
	/// Set while the hide clip plays; DestroyBubble only deactivates if it is still set, so a
	/// respawn in between keeps the bubble visible.
	/// </summary>
	private bool _isDissappearing;

	/// <summary>
	/// True from AnimateSpawn until the show clip's duration has passed; AnimateClose does nothing
	/// meanwhile.
	/// </summary>
	private bool _isShowing;

	public SatisfactionMetter satisfactionMeter;

	/// <summary>
	/// World x of the background at rest; Update measures overlap from here rather than from the
	/// current position, so its own shift does not feed back.
	/// </summary>
	private float _center;

	private float _anchor;

	/// <summary>
	/// Overlap up to this times _tipCount keeps the centred tip: 0.25 for one icon, 0.5 for
	/// several.
	/// </summary>
	private float _tipThreshold = 0.25f;

	private int _tipCount = 1;

	public GameObject brokenHeart;

	public RectTransform kidPivot;

	private Vector2 _anchoredPos;

	private Vector2 _anchorMin;

	private Vector2 _anchorMax;

	/// <summary>
	/// Nothing in this class clears it, so after Block the icon and fill calls do nothing;
	/// CallThinkBubble does not check it.
	/// </summary>
	private bool _isBlocked;

	public ImageBubble()
	{
	}

	public void Block()
	{
		this._isBlocked = true;
	}

	public void CallBubble(MonoBehaviour o, List<string> img, bool hideSatisfaction = false)
	{
		if (this._isBlocked)
		{
			return;
		}
		// With more than two icons, the first icon that appears more than once is gathered with
		// all its copies at the front, e.g. [a, b, a] becomes [b] after RemoveAll, then [a, a, b];
		// only that first duplicate is regrouped, and the caller's list is changed in place. The
		// break right after changing the list keeps the enumerator from advancing over a modified
		// list.
		if (img.Count > 2)
		{
			int count = 0;
			using (List<string>.Enumerator enumerator = img.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string current = enumerator.Current;
					count = (
						from im in img
						where im == current
						select im).ToList<string>().Count;
					if (count <= 1)
					{
						continue;
					}
					img.RemoveAll((string item) => item == current);
					for (int i = 0; i < count; i++)
					{
						img.Insert(0, current);
					}
					break;
				}
			}
		}
		this.SetPosition(o);
		this._tipCount = (img.Count > 1 ? 2 : 1);
		this.SetActives(false);
		if (this.fill)
		{
			this.fill.gameObject.SetActive(false);
		}
		// An already visible bubble just swaps its content; the spawn animation replays only when
		// hidden or mid-hide.
		if (!base.gameObject.activeSelf || this._isDissappearing)
		{
			base.gameObject.SetActive(true);
			this.AnimateSpawn(base.gameObject);
		}
		this.SetSatisfaction(o, hideSatisfaction);
		for (int j = 0; j < this.images.Count; j++)
		{
			if (j >= img.Count)
			{
				this.images[j].gameObject.SetActive(false);
			}
			else
			{
				this.images[j].gameObject.SetActive(true);
				Singleton<IconManager>.Instance.LoadSprite(this.images[j], img[j], new System.Action[0]);
			}
		}
	}

	public void CallBubble(MonoBehaviour o, string img, bool hideSatisfaction = false)
	{
		if (this._isBlocked)
		{
			return;
		}
		this.SetPosition(o);
		this._tipCount = 1;
		this.SetActives(false);
		if (this.fill)
		{
			this.fill.gameObject.SetActive(false);
		}
		if (!base.gameObject.activeSelf || this._isDissappearing)
		{
			base.gameObject.SetActive(true);
			this.AnimateSpawn(base.gameObject);
		}
		this.SetSatisfaction(o, hideSatisfaction);
		for (int i = 0; i < this.images.Count; i++)
		{
			if (i != 0)
			{
				this.images[i].gameObject.SetActive(false);
			}
			else
			{
				this.images[i].gameObject.SetActive(true);
				Singleton<IconManager>.Instance.LoadSprite(this.images[i], img, new System.Action[0]);
			}
		}
	}

	public void CallFillBubble(MonoBehaviour o, float time)
	{
		if (this._isBlocked)
		{
			return;
		}
		this.SetPosition(o);
		this._tipCount = 1;
		this.SetActives(false);
		if (this.fill)
		{
			this.fill.gameObject.SetActive(true);
		}
		if (!base.gameObject.activeSelf || this._isDissappearing)
		{
			base.gameObject.SetActive(true);
			this.AnimateSpawn(base.gameObject);
		}
		this.SetSatisfaction(o, true);
		for (int i = 0; i < this.images.Count; i++)
		{
			if (i != 0)
			{
				this.images[i].gameObject.SetActive(false);
			}
			else
			{
				this.images[i].gameObject.SetActive(true);
				Singleton<IconManager>.Instance.LoadSprite(this.images[i], "exclamation", new System.Action[0]);
			}
		}
		// The sound plays on every call, even when the bubble was already showing.
		this._fillCoroutine = this.StartCoroutine(this.Fill(time));
		Singleton<SoundManager>.Instance.TryPlaySound("SpawnSpecialBubble", 0f);
	}

	/// <summary>
	/// Leaves the bubble open and the fill at its current amount.
	/// </summary>
	public void StopFill()
	{
		if (this._fillCoroutine != null)
		{
			this.StopCoroutine(this._fillCoroutine);
		}
	}

	public void CallThinkBubble(MonoBehaviour o)
	{
		this.SetPosition(o);
		this.SetActives(true);
		if (this.fill)
		{
			this.fill.gameObject.SetActive(false);
		}
		if (!base.gameObject.activeSelf || this._isDissappearing)
		{
			base.gameObject.SetActive(true);
			this.AnimateSpawn(base.gameObject);
		}
		this._isDissappearing = false;
	}

	public void CloseBubble(bool animate = false)
	{
		if (!animate)
		{
			base.gameObject.SetActive(false);
		}
		else
		{
			this.AnimateClose(base.gameObject);
		}
	}

	/// <summary>
	/// Drains from 1 by deltaTime / time each frame; with time 2 at 60 fps that is about 0.0083 per
	/// frame, so roughly 120 frames. The last amount set can dip slightly below 0 before the
	/// animated close.
	/// </summary>
	private IEnumerator Fill(float time)
	{
		float fillParam = 1f;
		while (fillParam > 0f)
		{
			fillParam -= Time.deltaTime / time;
			if (this.fill)
			{
				this.fill.fillAmount = fillParam;
			}
			yield return null;
		}
		this._fillCoroutine = null;
		this.CloseBubble(true);
	}

	private void OnDestroy()
	{
		TMLevel.OnTimelineStart -= new TMLevelEvHandler(this.OnTimelineChange);
	}

	/// <summary>
	/// Subscribed in Start and removed in OnDestroy; "Gameplay" re-captures the rest position after
	/// layout changes, "Outro" hides at once, and errors are logged rather than rethrown.
	/// </summary>
	private void OnTimelineChange(object sender, Hashtable args)
	{
		try
		{
			if (args.ContainsKey("timelineType"))
			{
				string str = args["timelineType"].ToString();
				if (str != null)
				{
					if (str == "Gameplay")
					{
						this._center = this.background.position.x;
						this._anchor = this.background.anchoredPosition.x;
					}
					else if (str == "Outro")
					{
						this.CloseBubble(false);
					}
				}
			}
		}
		catch (Exception exception)
		{
			Debug.LogError(string.Concat(exception.Message, exception.StackTrace));
		}
	}

	public void ShowBrokenHeart()
	{
		if (this.brokenHeart != null)
		{
			this.brokenHeart.SetActive(true);
			Animator component = this.brokenHeart.GetComponent<Animator>();
			if (component != null)
			{
				component.Play("ShowHeart");
			}
		}
		else
		{
			Debug.LogWarning("GameObject for BrokenHeart not found !");
		}
	}

	public void HideBrokenHeart()
	{
		if (this.brokenHeart != null)
		{
			this.brokenHeart.SetActive(false);
		}
		else
		{
			Debug.LogWarning("GameObject for BrokenHeart not found !");
		}
	}

	public void OnShowFinish()
	{
		this._isShowing = false;
	}

	private void SetActives(bool isThinking = false)
	{
		this.thinking.gameObject.SetActive(isThinking);
		this.tip.gameObject.SetActive(!isThinking);
		if (this.leftTip)
		{
			this.leftTip.gameObject.SetActive(false);
		}
		if (this.rightTip)
		{
			this.rightTip.gameObject.SetActive(false);
		}
		this.background.gameObject.SetActive(!isThinking);
	}

	private void SetPosition(MonoBehaviour o)
	{
		if (this.kidPivot)
		{
			RectTransform component = base.GetComponent<RectTransform>();
			// Speakers whose name starts with "kid" in any case take the kidPivot anchors; others
			// get the anchors saved in Start. Without a kidPivot the position is left as is.
			if (!o.name.ToLower().StartsWith("kid"))
			{
				component.anchoredPosition = this._anchoredPos;
				component.anchorMin = this._anchorMin;
				component.anchorMax = this._anchorMax;
			}
			else
			{
				component.anchoredPosition = this.kidPivot.anchoredPosition;
				component.anchorMax = this.kidPivot.anchorMax;
				component.anchorMin = this.kidPivot.anchorMin;
			}
		}
	}

	private void SetSatisfaction(MonoBehaviour o, bool hideSatisfaction = false)
	{
		Satisfaction component = o.GetComponent<Satisfaction>();
		// A speaker without Satisfaction leaves the meter pointing at the previous speaker's data.
		if (component)
		{
			this.satisfactionMeter.character = o.GetComponent<Character>();
			this.satisfactionMeter.satisfaction = component;
		}
		this.satisfactionMeter.gameObject.SetActive(!hideSatisfaction);
		this.satisfactionMeter.enabled = !hideSatisfaction;
	}

	private void Start()
	{
		this.bubbleAnimator = base.GetComponent<Animator>();
		TMLevel.OnTimelineStart += new TMLevelEvHandler(this.OnTimelineChange);
		// The bubble starts hidden until a Call method shows it.
		this.CloseBubble(false);
		this._center = this.background.position.x;
		this._anchor = this.background.anchoredPosition.x;
		if (this.brokenHeart != null)
		{
			this.brokenHeart.SetActive(false);
		}
		RectTransform component = base.GetComponent<RectTransform>();
		// These start anchors must be read before any SetPosition call, which restores them for
		// speakers that are not kids.
		this._anchoredPos = component.anchoredPosition;
		this._anchorMax = component.anchorMax;
		this._anchorMin = component.anchorMin;
	}

	private void Update()
	{
		// Repositioning only runs when both bubbles and both backgrounds are active; otherwise the
		// background returns to rest.
		if (this.background.gameObject.activeSelf && this.neighbour && this.neighbour.gameObject.activeSelf && base.gameObject.activeSelf && this.neighbour.background.gameObject.activeSelf)
		{
			float scale = base.transform.parent.parent.GetComponent<RectTransform>().localScale.x;
			float neighbourX = this.neighbour.background.position.x;
			float centerX = this._center;
			// rightGap is the space from this background's right edge to the neighbour's left
			// edge, negative when they overlap; leftOverlap is how far the neighbour's right edge
			// passes this left edge. With scale 1, both widths 100 and _center 0: a neighbour at
			// 80 gives rightGap −20 and a 20-unit shift left, and a neighbour at −80 gives
			// leftOverlap 20 and a 20-unit shift right.
			float rightGap = neighbourX - this.neighbour.background.rect.width * scale / 2f - (centerX + this.background.rect.width * scale / 2f);
			float leftOverlap = neighbourX + this.neighbour.background.rect.width * scale / 2f - (centerX - this.background.rect.width * scale / 2f);
			if (neighbourX <= centerX)
			{
				if (leftOverlap <= 0f)
				{
					this.background.anchoredPosition = new Vector2(this._anchor, this.background.anchoredPosition.y);
				}
				else
				{
					this.background.anchoredPosition = new Vector2(this._anchor + leftOverlap / scale, this.background.anchoredPosition.y);
					if (!this.leftTip)
					{
						return;
					}
					// Small overlaps keep the centred tip; larger ones switch to the tip on the
					// speaker's side.
					if (Mathf.Abs(leftOverlap) <= this._tipThreshold * this._tipCount)
					{
						this.tip.gameObject.SetActive(true);
						this.leftTip.gameObject.SetActive(false);
						this.rightTip.gameObject.SetActive(false);
					}
					else
					{
						this.tip.gameObject.SetActive(false);
						this.leftTip.gameObject.SetActive(true);
						this.rightTip.gameObject.SetActive(false);
					}
				}
			}
			else if (rightGap < 0f)
			{
				this.background.anchoredPosition = new Vector2(this._anchor + rightGap / scale, this.background.anchoredPosition.y);
				if (!this.rightTip)
				{
					return;
				}
				if (Mathf.Abs(rightGap) <= this._tipThreshold * this._tipCount)
				{
					this.tip.gameObject.SetActive(true);
					this.leftTip.gameObject.SetActive(false);
					this.rightTip.gameObject.SetActive(false);
				}
				else
				{
					this.tip.gameObject.SetActive(false);
					this.leftTip.gameObject.SetActive(false);
					this.rightTip.gameObject.SetActive(true);
				}
			}
			else
			{
				this.background.anchoredPosition = new Vector2(this._anchor, this.background.anchoredPosition.y);
			}
		}
		else
		{
			this.background.anchoredPosition = new Vector2(this._anchor, this.background.anchoredPosition.y);
		}
	}

	public void AnimateClose(GameObject bubble)
	{
		if (this._isShowing)
		{
			return;
		}
		this._isDissappearing = true;
		if (this.bubbleAnimator)
		{
			this.bubbleAnimator.Play("BubbleHide");
			// DestroyBubble runs after the BubbleHide clip length; without an animator no hide is
			// scheduled.
			Utils.DelayedCall(this, Utils.GetAnimationClipDuration(this.bubbleAnimator, "BubbleHide"), () => this.DestroyBubble(), false);
		}
	}

	public void AnimateSpawn(GameObject bubble)
	{
		this._isShowing = true;
		this._isDissappearing = false;
		// Resets the scale in case a hide clip left it shrunk.
		base.transform.localScale = Vector3.one;
		if (this.bubbleAnimator)
		{
			this.bubbleAnimator.Play("BubbleShow");
		}
		Utils.DelayedCall(this, Utils.GetAnimationClipDuration(this.bubbleAnimator, "BubbleShow"), () => this.OnShowFinish(), false);
	}

	/// <summary>
	/// Only deactivates; the object is reused by the next Call.
	/// </summary>
	private void DestroyBubble()
	{
		if (!this._isDissappearing)
		{
			return;
		}
		base.gameObject.SetActive(false);
		this._isDissappearing = false;
	}
}
