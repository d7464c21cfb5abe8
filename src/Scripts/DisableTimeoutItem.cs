/*
 * Side-objective action that reads settings from the level side objective's comma-separated param
 * string. It counts servings in a SideObjectiveInfoHolder on the same object. Each Init raises the
 * count, may override the emote and picks one object to hide on timeout. Once the count passes
 * timesToService, Update services the action. At day end, it fails the side objective unless it is
 * completed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

class ActionDisableItemTimeout : ActionSimple
{
    private SideObjectiveInfoHolder holder;

    private string toBeDisabled = string.Empty;

    private void Start()
    {
		// OnDestroy removes this handler; delegates for the same method and instance compare
		// equal, so -= finds this one.
		TMLevel.OnDayEnd += new TMLevelGenericEvHandler(FailOnDayEnd);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
		TMLevel.OnDayEnd -= new TMLevelGenericEvHandler(FailOnDayEnd);
    }

    public override void Init(ActionData aData)
    {
        holder = GetComponent<SideObjectiveInfoHolder>();
        if(!holder)
        {
            holder = gameObject.AddComponent<SideObjectiveInfoHolder>();
        }

        string[] _param = Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.param.Split(',');
        // The third space-separated word of the first entry containing "emot" becomes the emote;
        // e.g. "emot a b" gives "b".
        string _emot = _param.FirstOrDefault(par => par.Contains("emot"));
        if(_emot != null)
        {
            string[] _chunk = _emot.Trim().Split(' ');
            if(_chunk.Length > 2)
            {
                aData.emot = _chunk[2];
            }
        }

        string _disable = _param.FirstOrDefault(par => par.Contains("disable"));
        if(_disable != null)
        {
            // The word "disable" is cut out and the rest split; e.g. "disable lamp none vase"
            // gives lamp, none, vase. On serving index 1, "none" leaves nothing to hide.
            string[] _disableItems = _disable.Remove(_disable.IndexOf("disable"), 7).Trim().Split(' ');
            if(_disableItems.Length > holder.timesServed && _disableItems[holder.timesServed] != "none")
            {
                toBeDisabled = _disableItems[holder.timesServed];
            }
        }

        // Incremented after the lookups, so the first Init reads index 0.
        holder.timesServed ++;
        base.Init(aData);
    }

    public override void Update()
    {
        base.Update();
        // The comparison is strict. With timesToService 2, the third Init makes the count 3, and
        // Update then services the action.
        if(holder.timesServed > Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.timesToService)
        {
            Service();
        }
    }

    public override void Timeout()
    {
        base.Timeout();

        if(toBeDisabled.Length > 0)
        {
            GameObject json = GameObject.Find(toBeDisabled);
            if(json != null)
            {
                json.SetActive(false);
            }
        }
    }

	void FailOnDayEnd()
	{
		if(! Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted)
		{
			Singleton<TMLevel>.Instance.sideObjective.Fail();
		}
	}
}
