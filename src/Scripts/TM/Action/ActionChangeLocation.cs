using UnityEngine;
using UnityEngine.UI;
using Engine.TM.UI;

/**
 * @class 		ActionChangeLocation
 * @description Changes the current location of TMLevel.
 * @usage		Story
 */
public class ActionChangeLocation : ActionStory
{
	private GameObject overlay = null;
	private Image oImage = null;

	public override void Init (ActionData aData)
	{
		if (Singleton<TMLevel>.Instance.activeLocation == aData.target)
		{
			GameObject.Destroy(this);
		}
		else
		{
			base.Init(aData);
		}

	}

	public override void Fire ()
	{
		// For debug, wait 0.5s for the loading to finish.
		if (TMStatics.debug)
		{
			Utils.DelayedCall(this, 0.5f, delegate()
			{
				// Overlay.
				this.overlay = new GameObject();
				this.overlay.transform.SetParent(GameObject.Find("Canvas").transform);
				this.overlay.transform.SetAsLastSibling();
	
				this.oImage = this.overlay.AddComponent<Image>();
				this.oImage.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
				this.oImage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
				this.oImage.rectTransform.anchorMin = Vector2.zero;
				this.oImage.rectTransform.anchorMax = Vector2.one;
				this.oImage.rectTransform.anchoredPosition = 0.5f * Vector2.one;
				this.oImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.width);
				this.oImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height);
	
				iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", Utils.ToFloat(aData.duration), "onupdate", "OnUpdate", "oncomplete", "FadeOutComplete"));	
			}, false);
		}
		else
		{
			// Overlay.
			this.overlay = new GameObject();
			this.overlay.transform.SetParent(GameObject.Find("Canvas").transform);
			this.overlay.transform.SetAsLastSibling();

			this.oImage = this.overlay.AddComponent<Image>();
			this.oImage.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
			this.oImage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			this.oImage.rectTransform.anchorMin = Vector2.zero;
			this.oImage.rectTransform.anchorMax = Vector2.one;
			this.oImage.rectTransform.anchoredPosition = 0.5f * Vector2.one;
			this.oImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.width);
			this.oImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height);

			iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", Utils.ToFloat(aData.duration), "onupdate", "OnUpdate", "oncomplete", "FadeOutComplete"));		
		}
	}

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

		this.oImage.color = new Color(0.0f, 0.0f, 0.0f, value);
	}

	private void FadeOutComplete()
	{
		// Wait 1 second then change the location.
		Utils.DelayedCall(this, 1.0f, delegate()
		{
			// For debug, wait a frame before waiting for the scene to load.
			if (TMStatics.debug)
			{
				Utils.WaitFrame (this, delegate() {
					Singleton<BaseSceneManager>.Instance.DoWhenSceneLoaded(aData.target, delegate()
					{
						if(TMStatics.debug)
						{
							Utils.WaitFrame (this, delegate() {
								// Change the location.
								Singleton<TMLevel>.Instance.ChangeLocation(aData.target);
								
								// Once we're done, fade-in.
								iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 1.0f, "onupdate", "OnUpdate", "oncomplete", "FadeInComplete"));
								
								
							// Need to wait another frame for the below animation to pick the total # of frames for each sprites, and then play it.
								Utils.WaitFrame (this, delegate() {
									Singleton<TMLevel>.Instance.TimelinePlay();
								});
							});
						}
					}, true);
				});
			}
			else
			{
				Singleton<BaseSceneManager>.Instance.DoWhenSceneLoaded(aData.target, delegate()
				{
						// Change the location.
						Singleton<TMLevel>.Instance.ChangeLocation(aData.target);
						
						// Once we're done, fade-in.
						iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 1.0f, "onupdate", "OnUpdate", "oncomplete", "FadeInComplete"));				
						

					// Need to wait another frame for the below animation to pick the total # of frames for each sprites, and then play it.
					Utils.WaitFrame (this, delegate() {
						Singleton<TMLevel>.Instance.TimelinePlay();
					});	
				}, false
				);	
			}
			
		});
	}

	private void FadeInComplete()
	{
		// Cleane-up.
		GameObject.Destroy(overlay.gameObject);

		// End action.
		Service();
	}
}
