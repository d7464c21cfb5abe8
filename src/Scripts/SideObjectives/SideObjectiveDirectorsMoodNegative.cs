/*
 * Starts as achieved and fails when a mood change to angry is reported for the character named in
 * param or for any character carrying ActionActorRequireItem.
 */
using UnityEngine;
using System.Collections;
using System;

public class SideObjectiveDirectorsMoodNegative : SideObjective
{
    public SideObjectiveDirectorsMoodNegative() 
    {

    }

    public override void Start()
    {
        base.Start();
        sideObjectiveInfo.sideObjectiveCompleted = true;
    }

    public void MoodChanged(object sender,Hashtable args)
    {
        if (!sideObjectiveInfo.sideObjectiveCompleted)
            return;

        // Only events that carry a mood entry matter.
        if (!args.Contains("mood"))
            return;

        // Any exception in the checks below, such as a sender that is not a Character, is logged
        // as a warning and not rethrown.
        try
        {
            // Continues only if the name matches param or the component is present.
            if ((sender as Character).name != sideObjectiveInfo.param && (sender as Character).GetComponent<ActionActorRequireItem>() == null)
                return;
        
            if (args["mood"].ToString() == "angry")
            {
                Fail();
                return;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
        }
       
    }

    protected override void Init()
    {
        if (_isInit)
            return;
        base.Init();
        Character.OnChangeMoodEv += new ActionEvHandler(MoodChanged);
     
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Character.OnChangeMoodEv -= new ActionEvHandler(MoodChanged);
    }
}
