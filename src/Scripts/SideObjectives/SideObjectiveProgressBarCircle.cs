/*
 * Keeps the circular meter, which the base class hides for one-step objectives, and fills it from
 * the workDone of the first StateProgressBarWorking that starts after Start. It subscribes in
 * Start and drops that subscription once the bar is found.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

class SideObjectiveProgressBarCircle : SideObjectiveComplete
{
    StateProgressBarWorking _progressBar;
    Image _progressWheelImage;

    public SideObjectiveProgressBarCircle()
        : base()
    {

    }

    protected override void DeactivateProgressCircle()
    {
    }

    private void UsableStart(object sender, Hashtable args)
    {
        if (sender is StateProgressBarWorking)
        {
            _progressBar = (StateProgressBarWorking)sender;
            // Only the first progress bar is tracked; the handler removes itself.
            UsableState.OnStateStartEv -= UsableStart;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        UsableState.OnStateStartEv -= UsableStart;
    }


    public override void Start()
    {
        base.Start();
        UsableState.OnStateStartEv += UsableStart;
    }

    void Update()
    {
        // Before a bar starts, or without a fill image, the meter is left unchanged.
        if (_sideObjectiveFill && _progressBar)
        {
            _sideObjectiveFill.fillAmount = _progressBar.workDone;
        }
    }



}
