/*
 * Shows a gallery of concept sprites as thumbnail buttons and opens a full-size preview when one
 * is tapped. Stepping through the preview fades the current image out, swaps the sprite and fades
 * it back in. Each fade is an iTween value tween that calls these methods back by name. The static
 * BaseMenu._changingState flag makes back input do nothing while the menu is opening, closing or
 * hiding the preview.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConceptMenu : TMBaseMenu
{
	[SerializeField]
	private CanvasGroup _buttonsGroup;

	[SerializeField]
	private CanvasGroup _previewGroup;

	[SerializeField]
	private Image _previewImage;

	[SerializeField]
	private Outline _previewOutline;

	/// <summary>
	/// Chooses whether Preview fades in the whole preview panel or only cross-fades the shown
	/// image.
	/// </summary>
	private bool _inPreview;

	/// <summary>
	/// Index into _concepts. ChangePreview wraps it around both ends.
	/// </summary>
	private int _current;

	[SerializeField]
	private Button _nextButton;

	[SerializeField]
	private Button _prevButton;

	[SerializeField]
	private List<Sprite> _concepts = new List<Sprite>();

	[SerializeField]
	private List<Button> _buttons = new List<Button>();

	public ConceptMenu()
	{
	}

	/// <summary>
	/// Tween callback that fades the image and its outline together, so the outline never stays
	/// visible around a clear image.
	/// </summary>
	private void ChangeAlphaImage(float value)
	{
		this._previewImage.color = new Color(1f, 1f, 1f, value);
		this._previewOutline.effectColor = new Color(0f, 0f, 0f, value);
	}

	/// <summary>
	/// Cross-fades the preview and the thumbnail buttons: a value of 0.25 gives the preview alpha
	/// 0.25 and the buttons 0.75.
	/// </summary>
	private void ChangeAlphaPreview(float value)
	{
		this._previewGroup.alpha = value;
		this._buttonsGroup.alpha = 1f - value;
	}

	/// <summary>
	/// Starts a chain: 0.5 s fade out, then _ChangeImage swaps the sprite and fades in, then
	/// _ChangeImageEnd re-enables the arrows. The arrows stay disabled meanwhile, so a second step
	/// cannot start a chain in mid-fade.
	/// </summary>
	private void ChangeImage()
	{
		if (this._nextButton)
		{
			this._nextButton.interactable = false;
		}
		if (this._prevButton)
		{
			this._prevButton.interactable = false;
		}
		// "ignoretimescale" keeps the fade running even when Time.timeScale is zero.
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[] { "from", 1f, "to", 0f, "time", 0.5f, "onupdate", "ChangeAlphaImage", "oncomplete", "_ChangeImage", "ignoretimescale", true }));
	}

	private void _ChangeImage()
	{
		this._previewImage.sprite = this._concepts[this._current];
		this._previewImage.color = new Color(1f, 1f, 1f, 0f);
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[] { "from", 0f, "to", 1f, "time", 0.5f, "onupdate", "ChangeAlphaImage", "oncomplete", "_ChangeImageEnd", "ignoretimescale", true }));
	}

	private void _ChangeImageEnd()
	{
		if (this._nextButton)
		{
			this._nextButton.interactable = true;
		}
		if (this._prevButton)
		{
			this._prevButton.interactable = true;
		}
		this._previewImage.color = Color.white;
	}

	/// <summary>
	/// Runs when HidePreview's fade ends and clears the flag, so back input works again.
	/// </summary>
	private void DisablePreview()
	{
		this._previewGroup.gameObject.SetActive(false);
		BaseMenu._changingState = false;
	}

	public void HidePreview()
	{
		// Raised first so OnBackButton ignores presses during the 0.5 s fade out.
		BaseMenu._changingState = true;
		this._inPreview = false;
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[] { "from", 1f, "to", 0f, "time", 0.5f, "onupdate", "ChangeAlphaPreview", "oncomplete", "DisablePreview", "ignoretimescale", true }));
	}

	/// <summary>
	/// Button i shows concept i. With 5 buttons and 3 concepts, buttons 3 and 4 are hidden.
	/// </summary>
	public override void InitButtons()
	{
		for (int i = 0; i < this._buttons.Count; i++)
		{
			if (this._concepts.Count <= i)
			{
				this._buttons[i].gameObject.SetActive(false);
			}
			else
			{
				this._buttons[i].gameObject.SetActive(true);
				this._buttons[i].image.sprite = this._concepts[i];
			}
		}
	}

	public override void OnComplete()
	{
		Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
		base.OnComplete();
	}

	public void OnBackButton()
	{
		// Presses during any transition are dropped. Otherwise the first press closes an open
		// preview and only a later one closes the menu.
		if (BaseMenu._changingState)
		{
			return;
		}
		if (!this._inPreview)
		{
			this.OnCloseBtn();
		}
		else
		{
			this.HidePreview();
		}
	}

	public void OnButton(int i)
	{
		this._current = i;
		this.Preview();
	}

	public void OnCloseBtn()
	{
		// The flag stays raised while Hide runs for 1 s. OnComplete is then called after a 1 s
		// delay, scheduled on the BaseUIManager instance.
		BaseMenu._changingState = true;
		this.Hide(1f);
		Utils.DelayedCall(Singleton<BaseUIManager>.Instance, 1f, () => this.OnComplete(), true);
	}

	public override void OnExitButton()
	{
		this.OnCloseBtn();
	}

	public override void OnShowComplete()
	{
		base.OnShowComplete();
		BaseMenu._changingState = false;
	}

	/// <summary>
	/// The flag stays raised from here until OnShowComplete, so back input does nothing during the
	/// 1 s delay and the show.
	/// </summary>
	public override void OnStart()
	{
		BaseMenu._changingState = true;
		base.OnStart();
		this.InitButtons();
		this._previewGroup.gameObject.SetActive(false);
		Utils.DelayedCall(this, 1f, () => this.Show(1f), true);
	}

	/// <summary>
	/// A second call while already previewing only cross-fades to the new _current.
	/// </summary>
	private void Preview()
	{
		if (this._inPreview)
		{
			this.ChangeImage();
			return;
		}
		this._inPreview = true;
		this._previewGroup.gameObject.SetActive(true);
		this._previewImage.sprite = this._concepts[this._current];
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[] { "from", 0f, "to", 1f, "time", 0.5f, "onupdate", "ChangeAlphaPreview", "ignoretimescale", true }));
	}

	/// <summary>
	/// Wraps at both ends: with 4 concepts, 0 plus -1 gives 3, and 3 plus 1 gives 0.
	/// </summary>
	public void ChangePreview(int step)
	{
		this._current += step;
		if (this._current < 0)
		{
			this._current = this._concepts.Count - 1;
		}
		if (this._current >= this._concepts.Count)
		{
			this._current = 0;
		}
		this.Preview();
	}

	/// <summary>
	/// Escape goes through the same path as the on-screen back button.
	/// </summary>
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.OnBackButton();
		}
	}
}
