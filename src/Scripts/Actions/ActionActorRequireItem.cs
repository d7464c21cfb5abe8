/*
 * Implements an actor's item-request action that registers itself with the scene's
 * MovieSetController on start and unregisters when it completes or times out. On a timeout it
 * closes the image bubble, shows a broken heart for 0.8 seconds, and then finishes through the
 * base class in a delayed call. Timeout also asks the controller to dismiss actors.
 */
using UnityEngine;

public class ActionActorRequireItem : ActionRequireItem
{
    private MovieSetController _controller;
    // Use this for initialization
    void Start()
    {
        _controller = FindObjectOfType<MovieSetController>();
        if (_controller != null)
        {
            _controller.RegisterActor(this);
        }
    }

    /// <summary>
    /// The broken heart stays up for delay plus 0.8 seconds, so a delay of 0.5 gives 1.3 seconds.
    /// The delayed call invokes base.OnComplete directly, which skips this class's override and its
    /// controller unregistration.
    /// </summary>
    public virtual void ForceTimeout(float delay = 0f)
    {
        var t = delay + 0.8f;
        if (this._imageBubble != null)
        {
            this._imageBubble.CloseBubble(false);
        }
        if (this._imageBubble != null)
        {
            this._imageBubble.ShowBrokenHeart();
        }
        Utils.DelayedCall(this, t, delegate
        {
            if (this._imageBubble != null)
            {
                this._imageBubble.HideBrokenHeart();
            }
            _timeout = true;
            base.OnComplete();
        });
    }

    public override void OnComplete()
    {
        if (this._controller != null)
        {
            this._controller.UnregisterActor(this);
        }
        base.OnComplete();
    }
    public override void Timeout()
    {
        // The _isFinished guard makes a second call return at once, so the delayed base timeout is
        // not scheduled again.
        if (this._isFinished)
        {
            return;
        }
        this._isFinished = true;
        var t = 0.8f;
        if (this._imageBubble != null)
        {
            this._imageBubble.CloseBubble(false);
        }
        if (this._controller != null)
        {
            this._controller.UnregisterActor(this);
            this._controller.DismissActors(this, true);
            // The broken heart is shown only when a controller exists, which matches the
            // controller check before hiding it in the delayed call.
            ImageBubble imageBubble = this._imageBubble;
            if (imageBubble != null) imageBubble.ShowBrokenHeart();
        }
        Utils.DelayedCall(this, t, delegate
        {
            if (this._controller != null && this._imageBubble != null)
            {
                this._imageBubble.HideBrokenHeart();
            }
            base.Timeout();
        });
    }
}
