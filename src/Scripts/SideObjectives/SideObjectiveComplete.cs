/*
 * Counts completions of a configured action or state, listening to both action-complete and
 * state-complete events, and completes at timesToService. A StateProgressBarWorking sender is
 * counted here when its value under sheetParam is one of the space-separated words in param. Other
 * senders go to the base CheckAction. When time is non-zero, each matching event's time is also
 * queued, and Update lowers counter for every entry older than time seconds, so only recent events
 * stay counted. At day end, an active objective on StatePlayingScene fails if a StateBreak remains
 * or too few were counted.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class SideObjectiveComplete : SideObjective
{
    /// <summary>
    /// Time.time stamps of matching events, oldest first; used only when time is non-zero.
    /// </summary>
    Queue<float> timeQueue = new Queue<float>();

    public SideObjectiveComplete()
        : base()
    {
    }

    public override void CheckAction(object sender, System.Collections.Hashtable args)
    {
        if (sender.GetType().FullName == "StateProgressBarWorking")
        {
            // Splitting on spaces lets param list several accepted values; for example "cut wash"
            // accepts either word.
            string[] actionsVariants = sideObjectiveInfo.param.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
            List<string> variants = new List<string>(actionsVariants.Length);
            variants.AddRange(actionsVariants);
            if (!isActive)
                return;

            if (sideObjectiveInfo.sideObjectiveCompleted)
                return;

            if (!args.ContainsKey(sideObjectiveInfo.sheetParam))
                return;

            // The sender is already known to be StateProgressBarWorking, so action must name that
            // type for anything to count.
            if (sender.GetType().FullName == sideObjectiveInfo.action && variants.Contains(args[sideObjectiveInfo.sheetParam].ToString()))
            {
                OnSideObjectiveActionFire();
                OnSideObjectiveActionComplete();
                sideObjectiveInfo.counter++;
                UpdateMeter();
                if (sideObjectiveInfo.counter == sideObjectiveInfo.timesToService)
                {
                    OnComplete();
                }
            }
        }
        else
        {
            if (sideObjectiveInfo.time == 0)
            {
                base.CheckAction(sender, args);

            }
            else
            {
                // An empty sheetParam skips the argument check; otherwise events without it are
                // dropped before the base call as well.
                if (!string.IsNullOrEmpty(sideObjectiveInfo.sheetParam) && !args.ContainsKey(sideObjectiveInfo.sheetParam))
                    return;

                if (sender.GetType().FullName == sideObjectiveInfo.action)
                {

                    // Split with no arguments separates on whitespace.
                    if (string.IsNullOrEmpty(sideObjectiveInfo.sheetParam) ||
                        sideObjectiveInfo.param.Split().Contains(args[sideObjectiveInfo.sheetParam].ToString()))
                        timeQueue.Enqueue(Time.time);

                }
                base.CheckAction(sender, args);
            }
        }
    }

    void Update()
    {
        if (sideObjectiveInfo.time == 0)
        {
            return;
        }

        if (sideObjectiveInfo.sideObjectiveCompleted)
            return;

        if (timeQueue.Count == 0)
            return;

        // Only the oldest stamp is tested, so at most one count expires per frame; for example,
        // with time 10, an event at 3 s expires once Time.time passes 13.
        if (Time.time - timeQueue.Peek() > sideObjectiveInfo.time)
        {
            timeQueue.Dequeue();
            sideObjectiveInfo.counter--;
            UpdateMeter();
        }
    }

    void OnDayEnd()
    {
        if (!isActive)
            return;

        if (sideObjectiveInfo.action == "StatePlayingScene")
        {
            StateBreak breakUsable = FindObjectOfType<StateBreak>();
            // With timesToService 5, a counter of 3 fails and 4 passes, unless a StateBreak is
            // still present.
            if (breakUsable != null || sideObjectiveInfo.counter < sideObjectiveInfo.timesToService - 1)
            {
                Fail();
            }
        }
    }

    protected override void InitGUI()
    {
        base.InitGUI();
        DeactivateProgressCircle();
    }

    protected virtual void DeactivateProgressCircle()
    {
        // A one-step objective hides its circular meter; SideObjectiveProgressBarCircle overrides
        // this to keep it.
        if (sideObjectiveInfo.timesToService == 1)
            _sideObjectiveMeter.SetActive(false);
    }

    protected override void Init()
    {
        if (_isInit)
            return;
        base.Init();
        // All three subscriptions are removed in OnDestroy.
        Action.OnActionCompleteEv += new ActionEvHandler(CheckAction);
        UsableState.OnStateCompleteEv += new ActionEvHandler(CheckAction);
        TMLevel.OnDayEnd += OnDayEnd;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Action.OnActionCompleteEv -= new ActionEvHandler(CheckAction);
        UsableState.OnStateCompleteEv -= new ActionEvHandler(CheckAction);
        TMLevel.OnDayEnd -= OnDayEnd;
    }
}
