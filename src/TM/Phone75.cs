/*
 * Scripts the kid character's reactions to a phone in level 7_5 by building ActionData requests
 * for ActionManager. Start subscribes to timeline and UsableState events, OnDestroy unsubscribes,
 * and the gameplay_5_1 background starts once gameplay begins, whether it is already running or
 * announced later. Ringing switches to speed 2 and a gameplay_5_2 background with an emotion. A
 * pick-up or a ring timeout plays a sad or angry gameplay_5_2 action, then after a random wait of
 * 1.2 to 2 seconds restores speed 1 and the gameplay_5_1 background.
 */
using System;
using System.Collections;
using UnityEngine;

public class Phone75 : MonoBehaviour
{
    [SerializeField]
    private string[] _emotions;

    private int _counter;

    private void Start()
    {
        // On any other level the component removes itself before subscribing, so no handlers are
        // attached.
        if (Singleton<TMLevel>.Instance.LevelName != "7_5")
        {
            Destroy(this);
 
            return;
        }

        TMLevel.OnTimelineStart += OnTimelineStart;

        UsableState.OnStateStartEv += OnStateFireEvHandler;
        UsableState.OnStateTimeoutEv += OnStateTimeoutEvHandler;


        // Covers gameplay that started before this Start ran; later gameplay starts arrive through
        // OnTimelineStart.
        if (Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
        {
            Init();
        }
    }

    private void OnDestroy()
    {
        TMLevel.OnTimelineStart -= OnTimelineStart;

        UsableState.OnStateStartEv -= OnStateFireEvHandler;
        UsableState.OnStateTimeoutEv -= OnStateTimeoutEvHandler;
    }

    private void OnTimelineStart(System.Object sender, Hashtable args)
    {
        try
        {
            // Args without a timelineType key are ignored, and any exception is logged instead of
            // being passed back to the event raiser.
            if (!args.ContainsKey("timelineType"))
            {
                return;
            }
            switch (args["timelineType"].ToString())
            {
                case "Gameplay":
                    {
                        Init();
                        break;
                    }
            }
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
    }

    private void Init()
    {
        // Starts the kid's gameplay_5_1 background action; called from Start or from the timeline
        // handler.
        ActionData data = new ActionData();
        data.id = string.Empty;
        data.actor = "MeggieKid";
        data.type = "ActionStoryBackground";
        data.target = "gameplay_5_1";

        Singleton<ActionManager>.Instance.CreateAction(data);
    }

    private void OnStateFireEvHandler(System.Object sender, Hashtable args)
    {
        var state = sender as UsableState;

        // Events from every UsableState arrive here, so anything not named phone is skipped.
        if (state.name != "phone") return;

        switch (state.id)
        {
            case "phoneRinging":
                {
                    // Incremented before use, so the first ring reads _emotions[0], the second
                    // _emotions[1], and so on.
                    _counter++;

                    MaggieReactPhoneRinging();
                    break;
                }
            case "phonePicked":
                {
                    MaggieReactPhonePicked();
                    BillReactPhonePicked();
                    break;
                }
            
                
        }
    }

    private void OnStateTimeoutEvHandler(System.Object sender, Hashtable args)
    {
        var state = sender as UsableState;

        if (state.name != "phone") return;

        switch (state.id)
        {
            case "phoneRinging":
                {
                    ReactPhoneNotPicked();
                    break;
                }
        }
    }

    private void BillReactPhonePicked()
    {
        Utils.DelayedCall(this, 0.7f, () => {
            // After a 0.7 second delay, sets the emot field on the Action component of the object
            // named BillCE.
            GameObject.Find("BillCE").GetComponent<Action>().aData.emot = "wave_head_once";
        });
    }

    private void MaggieReactPhoneRinging()
    {
        ActionData data = new ActionData();
        data.id = string.Empty;
        data.actor = "MeggieKid";
        data.type = "ActionSetSpeed";
        data.target = "gameplay_5_1";
        data.item = "2";

        // The speed action is created at once and the emotion background one frame later, which
        // keeps the two creations in that order across frames.
        Singleton<ActionManager>.Instance.CreateAction(data);

        ActionData data2 = new ActionData();
        data2.id = string.Empty;
        data2.actor = "MeggieKid";
        data2.type = "ActionStoryBackground";
        data2.target = "gameplay_5_2";
        data2.duration = "1000";
        data2.emot = _emotions[_counter - 1];

        Utils.WaitFrame(this, () =>
        {
            Singleton<ActionManager>.Instance.CreateAction(data2);
        });
    }

    private void ReactPhoneNotPicked()
    {
        ActionData data = new ActionData();
        data.id = string.Empty;
        data.actor = "MeggieKid";
        data.type = "ActionStoryBackground";
        data.target = "gameplay_5_2";
        data.emot = "angry";
        data.duration = "2";

        Singleton<ActionManager>.Instance.CreateAction(data);

        // Random.Range with float bounds gives a wait between 1.2 and 2 seconds before the speed
        // and background are restored.
        Utils.DelayedCall(this, UnityEngine.Random.Range(1.2f, 2), () =>
        {
            ActionData data2 = new ActionData();
            data2.id = string.Empty;
            data2.actor = "MeggieKid";
            data2.type = "ActionSetSpeed";
            data2.target = "gameplay_5_2";
            data2.item = "1";

            Singleton<ActionManager>.Instance.CreateAction(data2);

            ActionData data3 = new ActionData();
            data3.id = string.Empty;
            data3.actor = "MeggieKid";
            data3.type = "ActionStoryBackground";
            data3.target = "gameplay_5_1";

            // As in the ringing reaction, the background action is created one frame after the
            // speed action.
            Utils.WaitFrame(this, () =>
            {
                Singleton<ActionManager>.Instance.CreateAction(data3);
            });
        });
    }

    private void MaggieReactPhonePicked()
    {
        // A pick-up waits 1 second before the sad reaction; the restore sequence after it matches
        // ReactPhoneNotPicked.
        Utils.DelayedCall(this, 1, () =>
        {

        ActionData data2 = new ActionData();
            data2.id = string.Empty;
            data2.actor = "MeggieKid";
            data2.type = "ActionStoryBackground";
            data2.target = "gameplay_5_2";
            data2.emot = "sad";
            data2.duration = "2";

            Singleton<ActionManager>.Instance.CreateAction(data2);

            Utils.DelayedCall(this, UnityEngine.Random.Range(1.2f, 2), () =>
            {
                ActionData data = new ActionData();
                data.id = string.Empty;
                data.actor = "MeggieKid";
                data.type = "ActionSetSpeed";
                data.target = "gameplay_5_2";
                data.item = "1";

                Singleton<ActionManager>.Instance.CreateAction(data);

                ActionData data3 = new ActionData();
                data3.id = string.Empty;
                data3.actor = "MeggieKid";
                data3.type = "ActionStoryBackground";
                data3.target = "gameplay_5_1";

                Utils.WaitFrame(this, () =>
                {
                    Singleton<ActionManager>.Instance.CreateAction(data3);
                });

            });
        });
    }

    
}
