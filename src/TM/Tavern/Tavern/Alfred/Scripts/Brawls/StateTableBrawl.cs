/*
 * Runs a brawl at a table. On start it clears the NPC node and the node before it, uses the Action
 * on the node's character as the brawl timer, and shows a progress meter and particles. The meter
 * fills as the action's Timelapse falls, either steadily each frame while ChangeState(true) holds
 * the silencing state, or in steps through Burst. Once Timelapse drops below zero, Service ends
 * the brawl as a success and sends the usable's FSM either "OnService" or "OnDestroy". A timeout
 * of an ActionBrawl instead raises the fail event and switches to a second particle effect, and
 * static events let other code follow each phase.
 */
using System;
using System.Linq;
using TM.Tavern;
using UnityEngine;

public delegate void BrawlEvHandler(object sender);
public class StateTableBrawl : UsableState
{


    public static event BrawlEvHandler OnBrawlStart;
    public static event BrawlEvHandler OnBrawlCalming;
    public static event BrawlEvHandler OnBrawlResume;
    public static event BrawlEvHandler OnBrawlSucces;
    public static event BrawlEvHandler OnBrawlFail;


    /// <summary>
    /// While silencing, the action's own timer is stopped, so Timelapse moves only through Update's
    /// drain and Burst.
    /// </summary>
    public void ChangeState(bool state)
    {
        _isSilencing = state;
        if (_brawl) _brawl.IsTimerStopped = state;

        if (state && OnBrawlCalming != null)
        {
            OnBrawlCalming(this);
        }
        else if (!state && OnBrawlResume != null)
        {
            OnBrawlResume(this);
        }
    }

    public override void Start()
    {
        base.Start();

        _usable = GetComponent<Usable>();
        // The character is read before the nodes are retried, because it is the one sent away
        // below.
        var brawler = _usable.nodeNPC.previousNode.Character;
        _usable.nodeNPC.gameObject.SetActive(false);
        _usable.nodeNPC.RetryIncoming();
        _usable.nodeNPC.previousNode.RetryIncoming();
        if (brawler)
        {
            brawler.ForceLeave();
        }

       _brawl = Utils.GetActiveComponent<Action>(_usable.nodeNPC.Character);
        // With no action, a large fallback duration keeps _speed finite.
        _duration = _brawl!=null?_brawl.Duration:100000f;
        _speed = 1f / _duration;

        SetUpMeter();
        SetUpFX();

        if (OnBrawlStart != null)
        {
            OnBrawlStart(this);
        }
        if(_brawl)
        {
            // Starting Timelapse at (1 - p) * duration makes the meter open at p: with duration 10
            // and p 0.3, Timelapse is 7 and the bar shows (10 - 7) / 10 = 0.3.
            _brawl.Timelapse = (1f - BrawlManager.Instance.brawlStartPercentage) * _duration;
        }


    }

    private void SetUpMeter()
    {
        // Without the meter, _progressBar stays null, so Update does nothing for a non-finite
        // brawl.
        if(!isFinite) { return; }

        _progressBar = Utils.FindChildIncludingDeactivated(transform, "ProgressBar").GetComponent<FillCounter>();
        _progressBar.gameObject.SetActive(true);

        _progressBar.Value = 1f;
    }

    private void SetUpFX()
    {
        _particles = Utils.FindChildIncludingDeactivated(transform, "BrawlParticles").GetComponent<ParticleSystem>();
        _particles.gameObject.SetActive(true);
        _particles.Play();

        _brawlAnim = GetComponentInChildren<BrawlAnim>();
        if (_brawlAnim)
        {
            _brawlAnim.Begin();
        }
    }

    private void Update()
    {
        if (!_progressBar || _brawl == null) { return; }

        if (_isSilencing)
        {
            // Remaining time drains at real-time speed, so the meter climbs toward 1 and Service
            // runs once Timelapse goes negative.
            _brawl.Timelapse -= Time.deltaTime;

            if(_brawl.Timelapse < 0)
            {
                Service();
            }
        }

        // The bar shows the fraction of Duration already spent: Timelapse 7 of 10 gives 0.3, and a
        // negative Timelapse gives more than 1.
        _progressBar.Value = (_brawl.Duration - _brawl.Timelapse) * _speed;
    }

    public void Burst()
    {
        if (!_brawl) { return; }

        // The step grows with the time since the last Burst and is capped at
        // brawlCalmMaxIncrement: with speed 2 and max 0.5, a 0.25 s gap takes clamp01(0.5) * 0.5 =
        // 0.25 off Timelapse, and gaps of 0.5 s or more take the full 0.5. On the first call
        // _lastIncrement is 0, so the gap is the whole Time.time.
        var inc = Mathf.Clamp01((Time.time - _lastIncrement) * BrawlManager.Instance.brawlCalmIncrementSpeed) * BrawlManager.Instance.brawlCalmMaxIncrement;
        _lastIncrement = Time.time;

        _brawl.Timelapse -= inc;

        if (_brawl.Timelapse < 0)
        {
            Service();
        }
    }

    private void Service()
    {
        if (OnBrawlSucces != null)
        {
            OnBrawlSucces(this);
        }

        // Only the NodeBrawl whose nodeUsable is this usable's NPC node is sent away; finding none
        // is allowed.
        NodeBrawl node = FindObjectsOfType<NodeBrawl>().FirstOrDefault(n => n.nodeUsable == _usable.nodeNPC);

        if (node)
        {
            node.ForceLeave();
        }

        _brawl.TryService();
        _usable.nodeNPC.gameObject.SetActive(true);

        var link = _usable.GetComponent<UpgradableLinker>();
        // Assumes the usable carries an UpgradableLinker; its upgrade flag picks the FSM event.
        if (link.isUpgraded)
        {
            _usable.SendFSMEvent("OnService");
        }
        else
        {
            _usable.SendFSMEvent("OnDestroy");
        }
    }

    public override void OnActionComplete(Action action) { }
    public override void OnActionService(Action action) { }

    public override void OnActionTimeout(Action action)
    {
        // Only ActionBrawl timeouts count as a failed brawl; other actions time out with no effect
        // here.
        if (action is ActionBrawl)
        {
            if (OnBrawlFail != null)
            {
                OnBrawlFail(this);
            }


            if (_progressBar)
            {
                _progressBar.gameObject.SetActive(false);
            }

            _particles.Stop();

            // _particles now refers to the ultimate effect, so OnDestroy stops that one rather
            // than the regular particles.
            _particles = Utils.FindChildIncludingDeactivated(transform, "BrawlParticlesUltimate").GetComponent<ParticleSystem>();
            _particles.gameObject.SetActive(true);
            _particles.Play();

            // The Animator trigger is set one frame after the object is activated.
            Utils.WaitFrame(this, () =>
            {
                _particles.GetComponent<Animator>().SetTrigger("Start");
            });
        }
    }

    public override void OnActionBrawl(Action action) { }

    private float _value = 1f;
    /// <summary>
    /// Replaced in Start by the action's Duration or the fallback.
    /// </summary>
    private float _duration = 10f;
    private bool _isSilencing;
    private FillCounter _progressBar;
    private float _speed;
    private float _lastIncrement;
    private Action _brawl;
    private Usable _usable;
    private ParticleSystem _particles;
    /// <summary>
    /// When false, the meter and OnDestroy's cleanup are both skipped.
    /// </summary>
    public bool isFinite = true;
    private BrawlAnim _brawlAnim;

    private void OnDestroy()
    {
        if (!isFinite) { return; }
        // Re-enables the NPC node that Start hid.
        _usable.nodeNPC.gameObject.SetActive(true);
        if (_progressBar)
        {
            _progressBar.gameObject.SetActive(false);
        }
        _particles.Stop();

        if (_brawlAnim)
        {
            _brawlAnim.End();
        }
    }
}
