/*
 * Reads a timeline sheet on a background thread into a list of timed actions, then fires them as
 * elapsed time passes. Init stores the sheet and starts ReadSheet, which parses each row's start
 * time, merges the row with its action template through GetActionData, and gathers change-location
 * targets and actor names. FinishedLoading turns true only after that loop ends. Step dispatches
 * due, unfired entries to ActionManager and raises OnTimelineEndEvent when the final entry fires.
 * JumpTo drops the entries that come before a given id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

public delegate void TMTimelineGenericEventHandler();
public class TMTimeline
{
    public event TMTimelineGenericEventHandler OnTimelineEndEvent;

    private TMLevel.TimelineType _timelineType;
    
    private Sheet _sheet;
    
    private Thread reader;
    
    public List<string> locationsToLoad = new List<string>();
    
    private Dictionary<string, ActionData> _timelineActions = new Dictionary<string, ActionData>();
    
    /// <summary>
    /// Start time in seconds paired with the row id, in sheet row order rather than sorted by time.
    /// Step treats the last pair as the end of the timeline, and JumpTo trims pairs from the front.
    /// </summary>
    private List<KeyValuePair<float,string>> _timeline = new List<KeyValuePair<float, string>>();
    
    /// <summary>
    /// Step rescans the whole timeline on every call, so this list keeps each entry from firing
    /// more than once.
    /// </summary>
    private List<string> _firedActionIds = new List<string>();
    
    private List<string> _actors = new List<string>();
    
    private string _startingLocation = string.Empty;

    public string StartingLocation
    {
        get
        {
            return _startingLocation;
        }
    }
    
    private bool _finishedLoading = false;
    public bool FinishedLoading
    {
        get
        {
            return _finishedLoading;
        }
    }

    public List<string> Actors
    {
        get
        {
            return _actors;
        }
    }

    public void Init (Sheet sheet, TMLevel.TimelineType type)
    {
        _timelineType = type;
        _sheet = sheet;
        // Init returns at once. Callers can tell parsing is done when FinishedLoading becomes
        // true.
        reader = new Thread(ReadSheet);
        reader.Start();
    }
    
    private void ReadSheet()
    {
        foreach (Sheet.Row item in _sheet)
        {
            try
            {
                var id = item["#id"];
                if (string.IsNullOrEmpty(id))
                {
                    // Reading stops at the first row with an empty id, so any rows after it are
                    // ignored.
                    break;
                }
                var str = item["#start"];
                var strSplitted = new string[3];
                // Parts are minutes:seconds:hundredths, and missing parts stay 0. For example,
                // "1:30:50" gives 60 + 30 + 0.5 = 90.5, and "2:15" gives 135. A part that fails to
                // parse is logged and left at 0.
                strSplitted = str.Split(':');
                var val = new float[3];
                for (var i = 0; i < strSplitted.Length; i++)
                {
                    try
                    {
                        if (strSplitted[i] != null)
                        {
                            val[i] = float.Parse(strSplitted[i], System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            val[i] = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message + e.StackTrace);
                    }
                }
                var time = (val[0]*60) + val[1] + .01f*val[2];
                var aData = GetActionData(item);
                if (aData == null)
                {
                    // A row whose action template can't be found is left out of both the timeline
                    // and the dictionary.
                    continue;
                }
                _timeline.Add(new KeyValuePair<float, string>(time, id));
                // A duplicate id makes Add throw here. The outer catch logs it and reading moves
                // on to the next row.
                _timelineActions.Add(id, aData);
                
                // aData.id holds the template's #id, which GetActionData sets, not the row's id.
                if(aData.id == "actionChangeLocation")
                {
                    var target = aData.target;
                    if(!string.IsNullOrEmpty(target))
                    {
                        if (locationsToLoad.Contains(target))
                        {
                            continue;
                        }

                        locationsToLoad.Add(target);
                    }
                }
                if (!string.IsNullOrEmpty(aData.actor))
                {
                    // The actor field may list several names separated by spaces. Each name is
                    // appended, and repeats are kept.
                    var actorList = aData.actor.Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var actor in actorList)
                    {
                        _actors.Add(actor);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message + e.StackTrace);
            }
        }

        // A starting location is set only for intro timelines, taken from the TL_00 row when its
        // template type is ActionChangeLocation.
        if (_timelineType == TMLevel.TimelineType.Intro && _timelineActions.ContainsKey("TL_00") && _timelineActions["TL_00"].type == "ActionChangeLocation")
        {
            _startingLocation = _timelineActions["TL_00"].target;
        }

        _finishedLoading = true;
    }
    
    /// <summary>
    /// Steps the timeline foward of the timelapse.
    /// </summary>
    /// <returns>The return of the timeline used, </returns>
    /// <param name="timelapse">The timelapse.</param>
    public float Step(float timelapse)
    {
        // Starts at MaxValue so the first due entry always fires. For non-gameplay timelines, a
        // due entry later than the previous one fired in this call stops the loop, and that
        // earlier time is returned. For example, with timelapse 5 and unfired entries at 1 and 2,
        // only the entry at 1 fires and 1 is returned.
        var lastTimePassed = float.MaxValue;
        // Last throws on an empty timeline, so Step needs at least one parsed entry.
        var lastActionId = _timeline.Last().Value;
        foreach (var item in _timeline)
        {
            //<Burst fix and framedrop audio hack>
            if(timelapse >= item.Key && !_firedActionIds.Contains(item.Value))
            {
                if (_timelineType != TMLevel.TimelineType.Gameplay)
                {
                    if(item.Key <= lastTimePassed) {
                        lastTimePassed = item.Key;
                    }
                    else 
                    {
                        timelapse = lastTimePassed;
                        Debug.LogWarning ("FRAMEDROP");
                        break;
                    }
                }
            //</Burst fix and framedrop audio hack>
                _firedActionIds.Add (item.Value);

                // When the final entry in list order fires, the end event and the completion check
                // run before its own action is created below.
                if(lastActionId == item.Value)
                {
                    if(OnTimelineEndEvent != null)
                    {
                        OnTimelineEndEvent.Invoke();
                    }
                    ActionManager.Instance.CheckLastTLActionIsCompleted();
                }

                ActionManager.Instance.CreateAction (_timelineActions [item.Value]);
            }
        }
        return timelapse;
    }
    
    /// <summary>
    /// Jumpers to the Action with identifier = index.
    /// </summary>
    /// <returns>Returns the time should set to after the action is created.</returns>
    /// <param name="index">Action Identifier.</param>
    public float JumpTo(string index)
    {
        // Removed entries can no longer fire. If no entry has this id, the list empties and First
        // throws.
        while(_timeline.First().Value != index)
        {
            _timeline.RemoveAt(0);
        }
        // One second before the target entry's start. For an entry at 90.5, this returns 89.5.
        return _timeline.First().Key -1;
    }

    ActionData GetActionData(Sheet.Row row)
    {
        var actionData = new ActionData(row, false);
        // The row's #action names the template row in the balance sheet.
        var actionSheet = BalanceSheet.Instance.actionSheet[row["#action"]];
        if(actionSheet == null || actionSheet["#id"] == string.Empty)
        {
            Debug.LogWarning("Action " + row["#id"] + " starting at " + row["#start"] + " was not created (no #action)");
            return null;
        }
        actionData.id = actionSheet["#id"];
        actionData.type = actionSheet["#type"];
        // Values set in the row take priority. Only fields that are exactly the empty string are
        // filled from the template.
        if(actionData.actor == string.Empty)
        {
            actionData.actor = actionSheet["#actor"];
        }
        if(actionData.item == string.Empty)
        {
            actionData.item = actionSheet["#item"];
        }
        if(actionData.target == string.Empty)
        {
            actionData.target = actionSheet["#target"];
        }
        if(actionData.duration == string.Empty)
        {
            actionData.duration = actionSheet["#duration"];
        }
        if(actionData.emot == string.Empty)
        {
            actionData.emot = actionSheet["#emot"];
        }
        if(actionData.img == string.Empty)
        {
            actionData.img = actionSheet["#img"];
        }
        if(actionData.text == string.Empty)
        {
            actionData.text = actionSheet["#text"];
        }
        if(actionData.usessatisfaction == string.Empty)
        {
            actionData.usessatisfaction = actionSheet["#usessatisfaction"];
        }

        return actionData;
    }
}
