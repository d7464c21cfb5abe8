/*
 * Shows a delivery request on a usable and lets a click stop its timer. Awake destroys the object
 * once the level's side objective is completed. Fire enables the collider. It then starts the
 * usable's image-bubble fill for aData.duration or adds an "exclamation" bubble. OnComplete closes
 * whichever bubble was used and disables the collider again.
 */
using UnityEngine;

public class ActionDeliverPackage : Action
{
    private Bubble _bubble;

    private Usable _usable;

    private void Awake()
    {
		if(Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted)
		{
			Object.Destroy(gameObject);
		}
    }

    public override void Fire()
    {
        base.Fire();

        Collider2D collider = GetComponent<Collider2D>();
        if(collider)
        {
            collider.enabled = true;
        }

        this._usable = GetActionUsable();
		if(this._usable.imageBubble)
		{
			this._usable.imageBubble.CallFillBubble(this, Utils.ToFloat(this.aData.duration));
		}
		else
		{
		    this._bubble = GetComponent<Bubble>();

		    if(this._bubble == null)
		    {
		        this._bubble = gameObject.AddComponent<Bubble>();
		    }

		    this._bubble.AddImageBubble("exclamation");
		}
    }

    public override void OnTimeout()
    {
        base.OnTimeout();
    }

    public override void OnComplete()
    {
        if(this._bubble)
        {
            this._bubble.TryDestroyCurrentBubble(false);
        }
		if(this._usable && this._usable.imageBubble)
		{
			this._usable.imageBubble.CloseBubble(true);

		}

        Collider2D collider = GetComponent<Collider2D>();
        if(collider)
        {
            collider.enabled = false;
        }

        base.OnComplete();
    }

	/// <summary>
	/// Clicks need the collider enabled in Fire. They also rely on _usable being set there.
	/// </summary>
	private void OnMouseUp()
	{
		if(this._usable.imageBubble)
		{
			this._usable.imageBubble.StopFill();
		}
		IsTimerStopped = true;
	}
	
}
