/*
 * Dirty-table state. It shows the "States" child, reports the table as dirty through the static
 * OnDirtStateChange, marks the Usable busy and raises an exclamation bubble. An ActionCleanTable
 * fire removes the bubble. Its service hides the dirt, reports the table clean, plays any child
 * particle system, re-enables mouse move events and sends OnService. An Outro timeline start
 * performs the same cleanup without any action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives the table's GameObject instance ID and whether it is now clean.
/// </summary>
public delegate void StateEvHandler(int id, bool isClean);
public class StateTableRequireCleaning : UsableStateBlocker
{
    /// <summary>
    /// Static, so one set of listeners hears every table and tells tables apart by the instance ID.
    /// </summary>
    public static StateEvHandler OnDirtStateChange;
    private Usable _usable;
    private GameObject _statesContainer;
    private Bubble _bubble;
    private bool _isBubble = false;
    public bool forceNoBubble = false;
    private HashSet<SpriteRenderer> _spriteRenderers = new HashSet<SpriteRenderer>();

    public override void Start()
    {
        try
        {
            _statesContainer = Utils.FindChildIncludingDeactivated(transform, "States").gameObject;
            _statesContainer.SetActive(true);
            if(OnDirtStateChange != null)
                OnDirtStateChange(gameObject.GetInstanceID(), false);
        }
        catch { }
        _usable = GetComponent<Usable>();
        MakeBusy();
        TMLevel.OnTimelineStart += this.OnTimelineStartHandler;

    }

    protected virtual void MakeBusy()
    {
        _usable.isBusy = true;
    }

    void OnDestroy()
    {
        TMLevel.OnTimelineStart -= this.OnTimelineStartHandler;
    }

    void Update()
    {
        if (forceNoBubble)
        {
            return;
        }

        // The bubble is raised once, and afterwards each frame just keeps the satisfaction meter
        // hidden until ResetBubble clears the flag.
        if (_isBubble)
        {
            if (_usable.imageBubble)
            {
                _usable.imageBubble.satisfactionMeter.gameObject.SetActive(false);
                _usable.imageBubble.satisfactionMeter.enabled = false;
            }
            return;
        }
        _bubble = GetComponent<Bubble>();
        // The Usable's shared image bubble is preferred; otherwise a Bubble component is reused or
        // added.
        if (_usable.imageBubble)
        {
            _usable.imageBubble.CallBubble(this, "exclamation", true);
        }
        else
        {
            if (_bubble == null)
            {
                _bubble = gameObject.AddComponent<Bubble>();
            }
            _bubble.AddImageBubble("exclamation");
        }
        _isBubble = true;
    }
    /// <summary>
    /// Called by event from bubble to make exclamation mark appear again
    /// </summary>
    public virtual void ResetBubble()
    {
        _isBubble = false;
        forceNoBubble = false;
    }

    public override void OnActionFire(Action action)
    {
        if (!(action is ActionCleanTable))
        {
            return;
        }
        if (_bubble != null)
        {
            _bubble.TryDestroyCurrentBubble(true);
        }
        _bubble = null;
        // _isBubble stays true here, so Update does not raise the exclamation again.
        KillBubble();
    }

    private void KillBubble()
    {
        try
        {
            // A failure to close, such as when there is no image bubble, is ignored so the Bubble
            // component is still destroyed.
            _usable.imageBubble.CloseBubble(true);
            
        }
        catch
        {

        }
        Destroy(GetComponent<Bubble>());

    }

    public override void OnActionService(Action action)
    {
        if (!(action is ActionCleanTable))
        {
            return;
        }
        if (_statesContainer != null)
        {
            _statesContainer.SetActive(false);
            if(OnDirtStateChange != null)
                OnDirtStateChange(gameObject.GetInstanceID(), true);
        }
        ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
        if (ps)
        {
            ps.Play();
        }
        _usable.blockMouseMoveEvents = false;
        _usable.SendFSMEvent("OnService");
       
    }

    private void OnTimelineStartHandler(System.Object sender, System.Collections.Hashtable args)
    {
        try
        {
            if (!args.ContainsKey("timelineType"))
            {
                return;
            }
            // Only Outro triggers cleanup, which mirrors OnActionFire plus OnActionService, and
            // any exception is logged rather than thrown.
            if (args["timelineType"].ToString() == "Outro")
            {
                if (_bubble != null)
                {
                    _bubble.TryDestroyCurrentBubble(true);
                }
                _bubble = null;
                KillBubble();
                if (_statesContainer != null)
                {
                    _statesContainer.SetActive(false);
                    if(OnDirtStateChange != null)
                        OnDirtStateChange(gameObject.GetInstanceID(), true);
                }
                _usable.blockMouseMoveEvents = false;
                _usable.SendFSMEvent("OnService");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);
        }
    }
}
