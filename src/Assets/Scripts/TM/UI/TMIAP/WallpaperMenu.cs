/*
 * Previews wallpaper sprites and saves the chosen one as a JPEG on the desktop. Picking a
 * thumbnail cross-fades the preview image to that sprite. Saving copies a file from streaming
 * assets, chosen by the sprite name and the requested resolution, and flashes a confirmation that
 * fades out over 2 s. Closing, by button or Escape, is refused while BaseMenu._changingState is
 * raised.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class WallpaperMenu : TMBaseMenu
{
	[SerializeField]
	private CanvasGroup _confrimation;

	[SerializeField]
	private Outline[] _confirmationOutlines;

	[SerializeField]
	private CanvasGroup _previewGroup;

	[SerializeField]
	private Image _previewImage;

	[SerializeField]
	private Outline _previewOutline;

	/// <summary>
	/// The sprite's name becomes part of the file name that SaveWallpaper copies.
	/// </summary>
	[SerializeField]
	private Sprite _current;

	public WallpaperMenu()
	{
	}

	private void ChangeAlphaImage(float value)
	{
		this._previewImage.color = new Color(1f, 1f, 1f, value);
		this._previewOutline.effectColor = new Color(0f, 0f, 0f, value);
	}

	private void ChangeAlphaPreview(float value)
	{
		this._previewGroup.alpha = value;
	}

	/// <summary>
	/// Fades out over 0.5 s. _ChangeImage then sets the sprite to _current and fades it back in.
	/// </summary>
	private void ChangeImage()
	{
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[] { "from", 1f, "to", 0f, "time", 0.5f, "onupdate", "ChangeAlphaImage", "oncomplete", "_ChangeImage", "ignoretimescale", true }));
	}

	private void _ChangeImage()
	{
		this._previewImage.sprite = this._current;
		this._previewImage.color = new Color(1f, 1f, 1f, 0f);
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[] { "from", 0f, "to", 1f, "time", 0.5f, "onupdate", "ChangeAlphaImage", "oncomplete", "_ChangeImageEnd", "ignoretimescale", true }));
	}

	private void _ChangeImageEnd()
	{
		this._previewImage.color = Color.white;
	}

	private void DisablePreview()
	{
		this._previewGroup.gameObject.SetActive(false);
	}

	public override void OnComplete()
	{
		Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
		base.OnComplete();
	}

	/// <summary>
	/// Raises the flag so a second close press or Escape is ignored. OnComplete moves the state
	/// machine on before Hide runs.
	/// </summary>
	public void OnCloseBtn()
	{
		if (BaseMenu._changingState)
		{
			return;
		}
		BaseMenu._changingState = true;
		this.OnComplete();
		this.Hide(1f);
	}

	public override void OnExitButton()
	{
		this.OnCloseBtn();
	}

	/// <summary>
	/// The confirmation starts fading before the copy runs.
	/// </summary>
	public void OnSaveBtn(string resolution)
	{
		this.ShowConfirmation();
		this.SaveWallpaper(resolution);
	}

	public void OnWallpaperButton(Image image)
	{
		this._current = image.sprite;
		this.ChangeImage();
	}

	/// <summary>
	/// With a sprite named "Forest" and resolution "1920x1080", this copies
	/// CE/Wallpapers/Forest_1920x1080.jpg from streaming assets to the desktop, replacing any file
	/// there of the same name.
	/// </summary>
	private void SaveWallpaper(string resolution)
	{
		string str = string.Concat(Application.streamingAssetsPath, "/CE/Wallpapers/");
		string str1 = string.Concat(this._current.name, "_", resolution, ".jpg");
		File.Copy(string.Concat(str, str1), string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "/", str1), true);
	}

	private void ShowConfirmation()
	{
		// The integer bounds tween from 1 to 0, and UpdateConfirmation receives each value.
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[] { "from", 1, "to", 0, "time", 2f, "easetype", iTween.EaseType.easeInOutCirc, "onupdate", "UpdateConfirmation" }));
	}

	/// <summary>
	/// Fades the alpha in over 0.3 unscaled seconds (t = 0.15 gives 0.5), then sets it to exactly
	/// white, since the last frame can stop below 1.
	/// </summary>
	private IEnumerator ShowButton(Image image)
	{
		float time = 0.3f;
		float t = 0f;
		while (t < time)
		{
			image.color = new Color(1f, 1f, 1f, t / time);
			yield return null;
			t += Time.unscaledDeltaTime;
		}
		image.color = Color.white;
	}

	public override void OnShowComplete()
	{
		base.OnShowComplete();
	}

	/// <summary>
	/// The flag is raised after Show starts, so Escape and close do nothing until something clears
	/// it.
	/// </summary>
	public override void OnStart()
	{
		base.OnStart();
		this.Show(1f);
		BaseMenu._changingState = true;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !BaseMenu._changingState)
		{
			this.OnCloseBtn();
		}
	}

	/// <summary>
	/// Fades the confirmation and every one of its outlines to the same alpha.
	/// </summary>
	private void UpdateConfirmation(float value)
	{
		this._confrimation.alpha = value;
		Outline[] outlineArray = this._confirmationOutlines;
		for (int i = 0; i < (int)outlineArray.Length; i++)
		{
			Outline outline = outlineArray[i];
			outline.effectColor = new Color(0f, 0f, 0f, value);
		}
	}
}
