/*
 * A usable on the movie set whose press and release handling replaces the base version. Both do
 * nothing outside the Gameplay or PlayerProfile timelines, while paused, or when isBlocked is set.
 * A press shrinks the sprite, and _objectToScale if assigned, to 0.8 over 0.2 s. A release
 * restores scale 1, plays "OnMouseUp" and disables the collider, so the helper takes no further
 * clicks until its collider is enabled again.
 */
using UnityEngine;

public class MovieSetHelperUsable : Usable
{

		public Usable directorsChairUsable;
		/// <summary>
		/// MovieSetController.EnableHelpers sets this together with the collider.
		/// </summary>
		public bool blockActions = false;
		public int triggerParam = 0;
		public Utils.IntEvent onObjectUsedTrigger;
		public string textToSay = string.Empty;
	
		/// <summary>
		/// Forwards triggerParam to whatever is wired to onObjectUsedTrigger.
		/// </summary>
		public void OnActionPerformed()
		{
				onObjectUsedTrigger.Invoke(triggerParam);
		}

		public override void OnMouseDown()
		{
				if((Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay && Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.PlayerProfile) || Singleton<TMLevel>.Instance.isPaused)
						return;

				if(isBlocked)
						return;

				if(_objectToScale)
				{
						// Stopping running tweens first keeps a press and a release from scaling
						// the same object at once.
						iTween.Stop(_objectToScale);
						iTween.ScaleTo(_objectToScale, new Vector3(0.8f, 0.8f, 0.8f), 0.2f);
				}
				
				iTween.Stop(GetComponent<SpriteRenderer>().gameObject);
				iTween.ScaleTo(GetComponent<SpriteRenderer>().gameObject, new Vector3(0.8f, 0.8f, 0.8f), 0.2f);
		}
		
		public override void OnMouseUp()
		{
				if((Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay && Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.PlayerProfile) || Singleton<TMLevel>.Instance.isPaused)
						return;

				if(isBlocked)
						return;
				
				if(_objectToScale)
				{
						iTween.Stop(_objectToScale);
						iTween.ScaleTo(_objectToScale, Vector3.one, 0.2f);
				}
				PlaySound("OnMouseUp");
							
				iTween.Stop(GetComponent<SpriteRenderer>().gameObject);
				iTween.ScaleTo(GetComponent<SpriteRenderer>().gameObject, Vector3.one, 0.2f);

				GetComponent<Collider2D>().enabled = false;
		}
}
