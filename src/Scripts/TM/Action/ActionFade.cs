/*
 * Covers the screen with a black canvas overlay whose alpha is tweened, in one of two modes picked
 * by aData.text. With empty text, the overlay fades to black, then FadeOutComplete waits a second,
 * fades it back, destroys every Character, places the camera container by id and restarts the
 * timeline. FadeInComplete then removes the overlay and this component and ends the action. With
 * non-empty text, the first such fade builds an overlay named after the text and leaves it black.
 * A later one that finds that name reuses it and goes straight to the fade-back stage.
 */
using UnityEngine;
using UnityEngine.UI;

/**
 * @class 		ActionFade
 * @description Displays a black overlay that fades-in and out.
 * @usage		Story
 */
public class ActionFade : Action
{
	private GameObject overlay = null;
	private Image oImage = null;
	/// <summary>
	/// True when aData.text is non-empty; the text is then also the overlay's name.
	/// </summary>
	private bool single = false; // Fade and return to normal.

	private GameObject container;

	public override void Fire()
	{
		single = aData.text.Length > 0;
		if (single)
		{
			// Finding an overlay with this name means an earlier single fade has already left the
			// screen black, so only the fade-back stage is run.
			overlay = GameObject.Find(aData.text);
			if (overlay)
			{
				container = GameObject.Find("CameraContainer");
				oImage = overlay.GetComponent<Image>();
				Singleton<TMLevel>.Instance.TimelineStop();
				FadeOutComplete();
				return;
			}
		}

		Singleton<TMLevel>.Instance.TimelineStop();

		if (TMStatics.debug)
		{
			// In debug the overlay is only built once the HUD is loaded; DoWhenHUDLoaded repeats
			// the steps of the else branch.
			Singleton<BaseSceneManager>.Instance.DoWhenHUDLoaded(DoWhenHUDLoaded);
		}
		else
		{
			// Only used for the directional fading.
			container = GameObject.Find("CameraContainer");

			// Overlay.
			this.overlay = new GameObject();
			this.overlay.transform.SetParent(GameObject.Find("Canvas").transform);
			this.overlay.transform.SetAsLastSibling();
			// Naming the overlay is what lets a later fade with the same text find it again.
			if(single){this.overlay.name = aData.text;}

			this.oImage = this.overlay.AddComponent<Image>();
			this.oImage.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
			this.oImage.color = Color.black;
			this.oImage.rectTransform.anchorMin = Vector2.zero;
			this.oImage.rectTransform.anchorMax = Vector2.one;
			this.oImage.rectTransform.anchoredPosition = 0.5f * Vector2.one;
			this.oImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.width);
			this.oImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height);

			// In single mode the tween ends in RestoreTimeline, which leaves the overlay black on
			// screen; otherwise it goes on to FadeOutComplete.
			iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", Utils.ToFloat(aData.duration), "onupdate", "OnUpdate", "oncomplete", single ? "RestoreTimeline" : "FadeOutComplete"));

			Singleton<TMLevel>.Instance.TimelineStop();
		}
	}

	/// <summary>
	/// Resumes the timeline without removing the overlay and without calling Service.
	/// </summary>
	private void RestoreTimeline()
	{
		Singleton<TMLevel>.Instance.TimelinePlay();
	}

	private void DoWhenHUDLoaded()
	{
		// Only used for the directional fading.
		container = GameObject.Find("CameraContainer");

		// Overlay.
		this.overlay = new GameObject();
		this.overlay.transform.SetParent(GameObject.Find("Canvas").transform);
		this.overlay.transform.SetAsLastSibling();
		if(single){this.overlay.name = aData.text;}

		this.oImage = this.overlay.AddComponent<Image>();
		this.oImage.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
		this.oImage.color = Color.black;
		this.oImage.rectTransform.anchorMin = Vector2.zero;
		this.oImage.rectTransform.anchorMax = Vector2.one;
		this.oImage.rectTransform.anchoredPosition = 0.5f * Vector2.one;
		this.oImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.width);
		this.oImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height);

		iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", Utils.ToFloat(aData.duration), "onupdate", "OnUpdate", "oncomplete", single ? "RestoreTimeline" : "FadeOutComplete"));

		Singleton<TMLevel>.Instance.TimelineStop();
	}

	/// <summary>
	/// Replaces the base Update without calling it, so this action has no per-frame base behaviour.
	/// </summary>
	public override void Update (){
		//Keep the overlay in the front no matter what camera and order in layer is.
		if(this.overlay == null)
		{
			return;
		}

		this.overlay.transform.SetAsLastSibling ();
	}

	private void OnUpdate(float value)
	{
		// Workaround.
		if (this.oImage == null)
		{
			return;
		}

		// Only alpha changes: 0 is fully clear, 1 fully black.
		this.oImage.color = new Color(0.0f, 0.0f, 0.0f, value);
	}

	private void FadeOutComplete()
	{
		// Wait 1 second then move the camera.
		Utils.DelayedCall(this, 1.0f, delegate()
		{
			// Fade back in.
			iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", Utils.ToFloat(aData.duration), "onupdate", "OnUpdate", "oncomplete", "FadeInComplete"));
			// Every Character in the scene is destroyed while the screen is still black.
			foreach (Character npc in GameObject.FindObjectsOfType<Character>())
			{
				Destroy(npc.gameObject);
			}

			Utils.WaitFrame (this, delegate() {
				// Both moves use duration 0, so the container jumps at once. For example,
				// actionFadeUp sets its y to 9.9 and actionFadeLeft sets its x to -17.2. Any other
				// id leaves the camera where it is.
				switch (aData.id)
				{
				case "actionFadeDown":
					MoveCamera(0.0f, 0.0f);
					break;	
				case "actionFadeUp":
					MoveCamera(9.9f, 0.0f);
					break;
				case "actionFadeLeft":
					MoveCameraHorizontal(-17.2f, 0.0f);
					break;
				case "actionFadeRight":
					MoveCameraHorizontal(0.0f, 0.0f);
					break;
				}					
			});
			
			// An item of "final" attaches the skip button, passing false.
			if (aData.item == "final")
			{
				Singleton<TMLevel>.Instance.AttachSkipButtonIfNull (false);
			}
			Singleton<TMLevel>.Instance.TimelinePlay();
			// If the timeline has already finished, the level advances to the next one.
			if (Singleton<TMLevel>.Instance.timeLineFinished)
			{
				Singleton<TMLevel>.Instance.SetNextTimeline();
			}
		});
	}

	private void FadeInComplete()
	{
		// Free-up the overlay.
		GameObject.Destroy(overlay.gameObject);

		// Destroy takes effect at the end of the frame, so Service below still runs.
		Destroy(this);
		// End action.
		Service();
	}

	/// <summary>
	/// A duration of 0 sets the container's y directly and returns without Service. Any other
	/// duration tweens y from its current value with cubic easing and calls Service through
	/// MoveCameraComplete.
	/// </summary>
	public void MoveCamera(float posY, float duration)
	{
		if (duration == 0)
		{
			container.transform.position = new Vector3(container.transform.position.x, posY, container.transform.position.z);
			return;
		}

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", container.transform.position.y,
			"to", posY,
			"time", duration,
			"easeType", iTween.EaseType.easeInOutCubic,
			"onUpdate", "MoveCameraUpdate",
			"onComplete", "MoveCameraComplete",
			"onStart", "MoveCameraStart"));
	}

	private void MoveCameraUpdate(float val)
	{
		container.transform.position = new Vector3(container.transform.position.x, val, container.transform.position.z);
	}

	private void MoveCameraComplete()
	{
		Service();
	}

	/// <summary>
	/// Same as MoveCamera but on x; the tween updates through MoveCameraHorizontalUpdate.
	/// </summary>
	public void MoveCameraHorizontal(float posX, float duration)
	{
		if (duration == 0)
		{
			container.transform.position = new Vector3(posX, container.transform.position.y, container.transform.position.z);
			return;
		}
		
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", container.transform.position.x,
			"to", posX,
			"time", duration,
			"easeType", iTween.EaseType.easeInOutCubic,
			"onUpdate", "MoveCameraHorizontalUpdate",
			"onComplete", "MoveCameraComplete",
			"onStart", "MoveCameraStart"));
	}
	
	private void MoveCameraHorizontalUpdate(float val)
	{
		container.transform.position = new Vector3(val, container.transform.position.y, container.transform.position.z);
	}
}
