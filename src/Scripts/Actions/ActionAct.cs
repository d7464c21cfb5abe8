/*
 * Drives an actor character in a movie-set scene. On Start it registers with the scene's
 * MovieSetController and reads a slot number from the last character of its target usable's object
 * name. Fire, ForceTimeout and PlayLine use that number when they report to the controller. Fire
 * lights the actor's spot and raises the act event, and PlayLine applies a scene line's animation
 * and localized dialogue. ForceTimeout completes the action after a delay and raises the leave
 * event.
 */
using UnityEngine;

public class ActionAct : Action
{
    private MovieSetController _controller;

    /// <summary>
    /// Slot number taken from the last character of the target usable's name. It stays 0 when that
    /// character is not a digit or there is no target usable.
    /// </summary>
    private int _param;
    
    protected ImageBubble _imageBubble;

    private void Start()
    {
        _controller = FindObjectOfType<MovieSetController>();
        if (_controller != null)
        {
            _controller.RegisterActor(this);
        }
        var au = GetActionUsable();
        if (au != null)
        {
            var name = au.gameObject.name;
            // Only one character is read, so a name ending in 12 gives 2.
            var last = name[name.Length - 1].ToString();
            int.TryParse(last, out _param);
        }

    }

    public override void Fire()
    {
        base.Fire();
        if (_controller != null)
        {
            var c = GetComponent<Character>();
            if (c != null && c.GetTargetNode() != null)
            {
                _controller.SetSpotlightActive(c.GetTargetNode(), true);
            }
            if (c)
            {
                c.collider.enabled = false;
            }
            _controller.InvokeActorActEvent(_param);
        }
        // This runs even without a controller. ForceTimeout later shows and hides the broken heart
        // on the bubble stored here.
        this._imageBubble = GetComponent<Character>().GetTargetUsable().imageBubble;
    }

    /// <summary>
    /// A failed timeout adds 0.8 s and shows a broken heart, so delay 0.5 completes after 1.3 s.
    /// The text bubble is closed at once, not after the delay.
    /// </summary>
    public virtual void ForceTimeout(bool failed = false, float delay = 0f)
    {
        var t = delay;
        if (failed)
        {
            t += 0.8f;
            if (this._imageBubble != null)
            {
                this._imageBubble.ShowBrokenHeart();
            }
        }

        if (this.bubble != null)
        {
            bubble.bubble.TryDestroyCurrentBubble(false);
        }
        Utils.DelayedCall(this, t, delegate
        {
            if (this._imageBubble != null)
            {
                this._imageBubble.HideBrokenHeart();
            }
            if (this._controller != null)
            {
                this._controller.InvokeActorLeaveEvent(_param);
            }

            // Marks the action as timed out before the base completion runs.
            _timeout = true;
            base.OnComplete();
        });
    }
    public virtual void PlayLine(MovieSceneData msd)
    {
        if (!string.IsNullOrEmpty(msd.Animation))
        {
            aData.emot = msd.Animation;
        }
        if (!string.IsNullOrEmpty(msd.Dialogue))
        {
            bubble = GetComponent<Bubble>().AddTextBubble(Singleton<LangManager>.Instance[msd.Dialogue]);
            // When the scene contains an object named MovieSetCarriage, the new text bubble is
            // moved down one unit.
            if((bool)GameObject.Find("MovieSetCarriage"))
            {
                bubble.transform.Translate(0f,-1f,0f);
            }
        }
    }
    public void CloseBubble()
    {
        if (this.bubble != null)
        {
            bubble.bubble.TryDestroyCurrentBubble(false);
        }
    }

    /// <summary>
    /// Replaces the base per-frame update with nothing.
    /// </summary>
    public override void Update()
    {
    }
}
