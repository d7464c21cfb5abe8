/*
 * Makes a sprite pickable. Its collider stays off until the gameplay timeline or the
 * side-objective init event turns it on, and hovering swaps in the highlight material. A click,
 * ignored while time is paused, plays a sound and raises the hidden-picked event. It then scales
 * the object up and back over two 0.2 s tweens, and the second tween's completion hands the object
 * to the manager or deactivates it.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class HiddenObject : MonoBehaviour {

    protected SpriteRenderer _spriteRenderer;
    public HiddenObjectsManager hoManager;	
	
	public virtual void Start () {
	    
        _spriteRenderer                           = GetComponent<SpriteRenderer>();
	    GetComponent<Collider2D>().enabled        = false;
	    // The event is static, so OnDestroy must remove this handler or the event would keep
	    // calling into a destroyed object.
	    SideObjective.OnSideObjectiveInit += this.EnableCollider;

        if (Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
        {
            this.EnableCollider();
        }
	}

    void OnDestroy()
    {
        SideObjective.OnSideObjectiveInit -= this.EnableCollider;
    }

    public void OnMouseEnter()
	{
		_spriteRenderer.material	=	Singleton<MaterialManager>.Instance[MaterialManager.Mat.HIGHLIGHT];
	}

	public void OnMouseExit()
	{
		_spriteRenderer.material	=	Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
	}

	public virtual void OnMouseUp()
	{	
		if(Time.timeScale == 0)
			return;

		Singleton<SoundManager>.Instance.TryPlaySound("OnMouseUp", 0);
		
		Hashtable evParams = new Hashtable();
		evParams.Clear();
		evParams.Add("hidden_object","yes");
		Action.OnHiddenPicked(this, evParams);
		
		// Turning the collider off first stops further clicks from repeating the pick while the
		// two tweens run.
		GetComponent<Collider2D>().enabled	=	false;
		iTween.ScaleTo(this.gameObject,iTween.Hash("scale",Vector3.one * 1.2f,"time",0.2f));
        Utils.DelayedCall(this, 0.2f, delegate()
		{
			iTween.ScaleTo(this.gameObject,iTween.Hash("scale",Vector3.one,"time",0.2f,"oncomplete","OnItweenComplete"));
		}, false);
	}

	private void EnableCollider()
	{
		GetComponent<Collider2D>().enabled = true;
	}

	public void OnItweenComplete()
	{
		if(hoManager)
		{
			this.hoManager.Collect(this);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}
}
