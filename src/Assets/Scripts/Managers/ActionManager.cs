/*
 * Creates Action components on scene actors from balance-sheet rows or movie-scene entries, and
 * detects when a timeline has run out of actions. A movie-scene entry is turned into ActionData
 * through the indexer, then CreateAction(ActionData) resolves the actor name, finds or creates the
 * actor and strips its old actions. CreateAction(ActionData, GameObject) then adds the component
 * by its type name and initializes it. CheckLastTLActionIsCompleted starts a once-per-second poll
 * that stops when no relevant Action is left, raises OnLevelEnd once per gameplay level, and
 * schedules the next timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public delegate void ActionManagerEvent();
public class ActionManager : BaseManager<ActionManager>
{
    private Dictionary<string, ActionData> _actionDataDictionary = new Dictionary<string, ActionData>();
    private Dictionary<string, GameObject> _actionFSMDictionary = new Dictionary<string, GameObject>();

    /// <summary>
    /// Raised from FindAnyCurrentAction on a gameplay timeline, guarded by TMLevel.hasLevelEnded so
    /// it fires once until that flag is reset.
    /// </summary>
    public static event ActionManagerEvent OnLevelEnd;

    public override void Init()
    {
        base.Init();
        // Parents this manager under the TMInitManager object found in the scene.
        transform.SetParent(FindObjectOfType<TMInitManager>().transform);
    }

    public void CheckLastTLActionIsCompleted()
    {
        // The string must match the method name; the poll keeps running until FindAnyCurrentAction
        // cancels it.
        InvokeRepeating("FindAnyCurrentAction", 1f, 1f);
    }

    public void FindAnyCurrentAction()
    {
        Action nd = null;

        // On gameplay timelines, actions on playable characters and ActionDestroy or
        // ActionMakeUpArtist components do not keep the timeline alive.
        if (Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
        {
            nd = FindObjectsOfType<Action>()
                .Where(a => (!a.GetComponent<Character>() || a.GetComponent<Character>().characterType != Character.CharacterType.playable) && !(a is ActionDestroy) && !(a is ActionMakeUpArtist))
                .FirstOrDefault();
        }
        else
        {
            nd = FindObjectOfType<Action>();
        }

        // Some action is still running, so the poll continues and is checked again one second
        // later.
        if (nd != null) return;

        CancelInvoke("FindAnyCurrentAction");

        if (Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay && !Singleton<TMLevel>.Instance.hasLevelEnded)
        {
            Singleton<TMLevel>.Instance.hasLevelEnded = true;

            if (OnLevelEnd != null) OnLevelEnd();
        }

        if (Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
        {
            // Gameplay waits 3 seconds before the next timeline and other timelines wait 1.5, with
            // the poll already cancelled.
            Utils.DelayedCall(this, 3f, () => { Singleton<TMLevel>.Instance.SetNextTimeline(); });
        }
        else
        {
            Utils.DelayedCall(this, 1.5f, () => { Singleton<TMLevel>.Instance.SetNextTimeline(); });
        }
    }
    
    public ActionData this[string id]
    {
        get
        {
            ActionData ad = null;
            // On a cache miss the row is read from the action sheet; an unknown id with no row
            // gives null.
            if (!_actionDataDictionary.TryGetValue(id, out ad))
            {
                Sheet.Row row = Singleton<BalanceSheet>.Instance.actionSheet[id];

                if (row != null)
                {
                    ad = new ActionData(row, true);
                }
            }

            return ad;
        }
    }
    
    public Action CreateAction(ActionData aData)
    {
        // The "%playable" marker is replaced by the level's playable character name.
        if (aData.actor == "%playable")
        {
            aData.actor = Singleton<TMLevel>.Instance.playableCharacter;
        }
        else
        {
            // A name such as "waiter%staff" splits into "waiter" and "staff"; if the random
            // "staff" item were "02_red", the actor becomes "waiter02". A name with no '%' stays
            // unchanged.
            string[] txt = aData.actor.Split('%');
            aData.actor = string.Empty;
            aData.actor += txt[0];

            if (txt.Length > 1)
            {
                aData.actor += Singleton<TMLevel>.Instance.RandomGroupItem(txt[1]).Split('_')[0];
            }
        }

        GameObject _actor = GameObject.Find(aData.actor);

        if (_actor == null)
        {
            _actor = Singleton<TMLevel>.Instance.CreateActorIfNull(aData);
        }
        else if (_actor.GetComponent<Character>() != null && Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay && _actor.GetComponent<Character>().characterType == Character.CharacterType.generic)
        {
            _actor = Singleton<TMLevel>.Instance.CreateActorIfNull(aData);
        }

        if (_actor == null)
        {
            Debug.LogWarning("No actor " + aData.actor + "for action, returning");
            return null;
        }
        
        //CLEAN actor from other actions
        if (_actor.GetComponent<Action>() != null)
        {
            PlayMakerFSM pm = _actor.GetComponentInChildren<PlayMakerFSM>();
            if (pm != null)
            {
                DestroyImmediate(pm.gameObject);
            }
            MonoBehaviour[] monos = _actor.GetComponents<MonoBehaviour>();
            for (int i = monos.Length - 1; i >= 0; --i)
            {
                if (monos[i] as Action != null)
                {
                    DestroyImmediate(monos[i]);
                }
            }
        }

        return CreateAction(aData, _actor);
    }
    
    public Action CreateAction(ActionData aData, GameObject actor, Usable targetUsable = null)
    {
        Action createdAction = null;
        try
        {
            // aData.type must be a type name that Type.GetType can resolve; a failure in
            // resolving, adding or casting it is caught and yields null.
            Type actionType = Type.GetType(aData.type);
            createdAction = (Action)actor.AddComponent(actionType);
        }
        catch (System.Exception)
        {
            Debug.LogWarning("Could not create Action of type '" + aData.type + "' (class not found)");
            return null;
        }

        if (createdAction != null)
        {
            // targetUsable is set before Init so that Init can already read it.
            createdAction.targetUsable = targetUsable;
            createdAction.Init(aData);
        }
        return createdAction;
    }

    public Action CreateAction(MovieSceneData msd)
    {
        // Only entries that have a character and an action, are not for "director" and have
        // timestamp 0 produce an action.
        if (string.IsNullOrEmpty(msd.Character) || string.IsNullOrEmpty(msd.Action) || msd.Character == "director" || msd.TimeStamp != 0) return null;

        ActionData ad = this[msd.Action];

        // Unlike the split in CreateAction(ActionData), empty parts are dropped, so "%staff"
        // yields just "staff" with no random pick.
        string[] txt = msd.Character.Split(new char[] { '%' }, System.StringSplitOptions.RemoveEmptyEntries);

        ad.actor = string.Empty;
        ad.actor += txt[0];

        if (txt.Length > 1)
        {
            ad.actor += Singleton<TMLevel>.Instance.RandomGroupItem(txt[1]).Split('_')[0];
        }

        ad.item = msd.Items;

        return CreateAction(ad);
    }

    public PlayMakerFSM TryCreateActionFSM(string fsmFilename, GameObject actor)
    {
        GameObject actionFsm = null;
        // The loaded prefab is cached even when it is null, so a missing FSM prefab is looked up
        // only once and then returns null.
        if (!_actionFSMDictionary.TryGetValue(fsmFilename, out actionFsm))
        {
            try
            {
                actionFsm = Resources.Load<GameObject>("Prefabs/ActionFSM/" + fsmFilename);
            }
            catch (System.Exception)
            {
            }
            _actionFSMDictionary.Add(fsmFilename, actionFsm);
        }

        if (actionFsm == null)
        {
            return null;
        }

        // The FSM copy becomes a child of the actor at its local origin.
        GameObject tmpGo = Instantiate(actionFsm);
        tmpGo.transform.parent = actor.transform;
        tmpGo.transform.localPosition = Vector3.zero;
        return tmpGo.GetComponent<PlayMakerFSM>();
    }
}
