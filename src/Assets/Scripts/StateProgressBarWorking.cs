/*
 * Drives a timed work bar. While work is true, Update adds frame time, writes the fraction done to
 * the FillCounter and steps a stage number that selects which child sprite named "1", "2" and so
 * on is shown. Start takes the duration from a ProgressBarController's FillTime, or else from the
 * balance sheet entry for this state's id. When time runs out, OnComplete detaches the playable
 * character's progress action, reveals TargetObject targets, hides the bar and sends OnComplete to
 * the Usable's FSM. OnActionFire, StartWorking and StopWorking only toggle work, so pausing keeps
 * the elapsed time.
 */
using UnityEngine;
using System;
using System.Linq;

public class StateProgressBarWorking : UsableState
{
    public bool work = true;
    public float workDone = 0f;
    private float _timelapse = 0f;
    private float _duration = 0f;
    private int _stage = 1;
    public FillCounter counter;

    int _previousStage = 0;
    float interval;
    SpriteRenderer[] sprites;
    ProgressBarController _barController;


    /// <summary>
    /// Pick item if it's active
    /// </summary>
    public override void OnMouseUp()
    {
        // Clicks are ignored while the bar runs, and the base click handling applies only after
        // StopWorking.
        if (work)
        {
            return;
        }
        base.OnMouseUp();
    }

    void InitMeter()
    {
        counter = Utils.FindChildIncludingDeactivated(transform, "ProgressBar").GetComponent<FillCounter>();
        counter.gameObject.SetActive(true);
        counter.Value = 0f;
    }

    public override void Start()
    {
        base.Start();
        _barController = GetComponent<ProgressBarController>();
        if (_barController != null)
        {
            _duration = _barController.FillTime;
        }
        else
        {
            _duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#duration"]);
        }
        InitMeter();
        // With forceSpritesOn the stage sprites are never collected, so the sprite switching in
        // Update and OnComplete is skipped.
        if (_barController != null && _barController.forceSpritesOn)
        {
            return;
        }
        sprites = transform.Find("Sprites").GetComponentsInChildren<SpriteRenderer>(true);
        if (GetComponent<TargetObject>())
        {
            //first frame of animation don't use percentages
            interval = 1f / (float)sprites.Length;
        }
        else
        {
            // Stage width as a fraction of the duration: with 5 sprites this is 0.25, so stages
            // advance at 25, 50, 75 and 100 percent, while the TargetObject branch above gives 0.2
            // for the same count.
            interval = 1f / (float)(sprites.Length - 1);
        }
    }

    private void Update()
    {
        // Sprites are switched only when the stage has grown, so the first Update shows sprite "1"
        // and later frames do nothing until the next stage.
        if (_stage > _previousStage)
        {
            _previousStage = _stage;
            if (sprites != null)
            {
                foreach (SpriteRenderer sprite in sprites)
                {
                    if (sprite.name == _stage.ToString())
                    {
                        sprite.gameObject.SetActive(true);
                    }
                    else
                    {
                        sprite.gameObject.SetActive(false);
                    }
                }
            }
        }

        if (work)
        {
            _timelapse += Time.deltaTime;
            workDone = _timelapse / _duration;
            counter.Value = workDone;
            // The stage moves at most one step per frame, because this is a single check rather
            // than a loop.
            if (workDone >= _stage * interval)
            {
                _stage++;
            }
            if (_timelapse >= _duration)
            {
                OnComplete();
            }
        }
    }



    void OnComplete()
    {
        TargetObject[] targetObjects = this.GetComponents<TargetObject>();

        this.OnCompleteEvent();

		//stop controlable
		Controllable currentTarget = FindObjectsOfType<Controllable>().FirstOrDefault(n => Singleton<TMLevel>.Instance.playableCharacter == n.name);
		currentTarget.RemoveFromChain ();
		Destroy (currentTarget.GetComponent<ActionMakeProgress>());

        if (sprites != null)
        {
            if (sprites.Length > 1)
            {
                foreach (SpriteRenderer sprite in sprites)
                {
                    if (sprite.name == _stage.ToString())
                    {
                        // The final stage sprite stays visible only when TargetObject components
                        // exist, and every other stage sprite is hidden.
                        sprite.gameObject.SetActive(targetObjects.Length != 0);
                    }
                    else
                    {
                        sprite.gameObject.SetActive(false);
                    }
                }
            }
        }

        foreach (TargetObject targetObject in targetObjects)
        {
            targetObject.target.SetActive(true);
        }

        counter.gameObject.SetActive(false);

        // The collider is kept only when a ProgressBarController is present with
        // disableColliderOnEnd off; otherwise it is disabled.
        if (_barController && !_barController.disableColliderOnEnd)
        {
        }
        else
        {
            GetComponent<BoxCollider2D>().enabled = false;
        }
        GetComponent<Usable>().SendFSMEvent("OnComplete");
    }
    /// <summary>
    /// This is an entry point to controlable character, which will make progress bar start
    /// </summary>
    /// <param name="action"></param>
    public override void OnActionFire(Action action)
    {
        StartWorking ();
    }

    public void StopWorking ()
    {
        work = false;
    }
    
    public void StartWorking () 
    {
        work = true;
    }
}
