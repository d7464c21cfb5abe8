/*
 * Applies level rules from param instead of tracking progress. Entries are separated by ';' and
 * written as name=value with spaces removed; only usegraceperiod is recognised, and it sets
 * TMGameConsts.useGracePeriod. Complete, fail and level end do nothing here, and
 * TMGameConsts.Reset runs on destroy.
 */
using UnityEngine;
using System;


public class SideObjectiveModifier : SideObjective
{
    public SideObjectiveModifier()
        : base()
    {

    }

    public override void Start()
    {
        base.Start();
        sideObjectiveInfo.sideObjectiveCompleted = true;
    }

    protected override void Init()
    {
        if (_isInit)
            return;

        string[] modifiers = sideObjectiveInfo.param.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string modifier in modifiers)
        {
            // For example, " UseGracePeriod = true" becomes ["UseGracePeriod", "true"], and the
            // name is compared in lower case.
            string[] modifierVar = modifier.Replace(" ", string.Empty).Split(new char[] { '=' });
            if (modifierVar[0].ToLower() == "usegraceperiod")
                TMGameConsts.useGracePeriod = Utils.ToBool(modifierVar[1]);


        }
        base.Init();
    }

    /// <summary>
    /// The empty overrides keep the base completion, failure and level-end handling from running.
    /// </summary>
    public override void OnComplete()
    {

    }

    public override void Fail()
    {

    }

    protected override void OnLevelEnd()
    {

    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        TMGameConsts.Reset();
    }




}
