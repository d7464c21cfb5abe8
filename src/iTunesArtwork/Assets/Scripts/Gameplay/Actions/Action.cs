/*
 * Base component for a timed action on a game object. Init copies the action data and checks that
 * the object's PlayMaker state machine is in the matching state. GotoTarget then either moves the
 * character or calls Fire at once, and Fire starts a timer that Update advances. The action ends
 * by Service (through TryService), or by Timeout once the timer runs out, and both paths reach
 * OnComplete. OnComplete tells the state machine, enables the sibling Action matching its new
 * state (or has ActionManager create one), trims the character's action chain and destroys this
 * component. At each stage a static event is raised with the shared _hash, which the matching
 * On...Event method clears and refills just before.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Signature shared by every static action event; hash carries that event's key/value payload,
/// normally the _hash just filled by an On...Event method.
/// </summary>
public delegate void ActionEvHandler(object sender, Hashtable hash);
public class Action : MonoBehaviour
{
    /// <summary>
    /// These events are static, so one subscription hears every Action on every object; sender is
    /// the Action itself, except that OnActionHiddenPicked passes on whatever sender OnHiddenPicked
    /// received.
    /// </summary>
    public static event ActionEvHandler OnActionInitEv;
    public static event ActionEvHandler OnActionFireEv;
    public static event ActionEvHandler OnActionCompleteEv;
    public static event ActionEvHandler OnActionServiceEv;
    public static event ActionEvHandler OnActionHiddenPicked;
    public static event ActionEvHandler OnActionTimeoutEv;
    public static event ActionEvHandler OnActionNeedHelpEv;
    public static event ActionEvHandler OnActionDestroyEv;
    public static event ActionEvHandler OnActionEv;

    public ActionData aData;

    public Usable targetUsable;

    protected GameObject _tempNode;

    /// <summary>
    /// Reused for every event rather than rebuilt, so a listener that keeps this reference will see
    /// it cleared and refilled by the next event.
    /// </summary>
    protected Hashtable _hash = new Hashtable();

    protected BubbleSpeechPrefab bubble;
   

    /// <summary>
    /// True from Fire until Timeout or OnComplete; Update only advances the timer while it is set.
    /// </summary>
    protected bool _isFired;

    public float Duration
    {
        get { return _duration; }
        private set { _duration = value; }
    }

    protected bool _isFinished;

    /// <summary>
    /// Set only by Timeout; OnComplete reads it to choose between the "onTimeout" and "onService"
    /// state machine events.
    /// </summary>
    protected bool _timeout;

    /// <summary>
    /// Seconds elapsed since Fire reset it to zero; OnService can subtract from it and IsQuick
    /// compares it with the balance sheet.
    /// </summary>
    protected float _timelapse;
    public float Timelapse
    {
        get { return _timelapse; }
        set { _timelapse = value; }
    }

    protected float _duration;

    private bool _isEntertained;

    private bool _isTimerStopped;
    /// <summary>
    /// While true, Update returns at once, pausing the timer without clearing _isFired.
    /// </summary>
    public bool IsTimerStopped
    {
        get
        {
            return _isTimerStopped;
        }
        set
        {
            _isTimerStopped = value;
        }
    }

    #region Public Virtual Events
    public virtual void OnActionComplete()
    {

    }

    public virtual void OnActionTimeout()
    {

    }

    public virtual void OnActionService()
    {

    }

    public virtual void OnActionFire()
    {

    }

    public virtual void SendEventWithItem()
    {

    }
    #endregion

    #region Public Methods
    public void GetHelp()
    {
        if (OnActionNeedHelpEv != null)
            OnActionNeedHelpEv(this, new Hashtable());
    }

    public static void OnHiddenPicked(object sender, Hashtable hash)
    {
        if (OnActionHiddenPicked != null)
            OnActionHiddenPicked(sender, hash);
    }

    /// <summary>
    /// The base CanService always returns true, so subclasses control servicing by overriding it.
    /// </summary>
    public bool TryService()
    {
        if (CanService())
        {
            Service();
            return true;
        }
        return false;
    }

    public virtual bool CanService()
    {
        return true;
    }

    /// <summary>
    /// Order matters: service events go out first, then the usable hears of the service, then
    /// Complete runs OnComplete, which ends in Destroy(this).
    /// </summary>
    public virtual void Service()
    {
        OnService();
        Usable actionUsable = GetActionUsable();
        if (actionUsable != null)
            actionUsable.OnActionService(this);

        // Unity defers Destroy to the end of the frame, so the OnActionComplete hook below still
        // runs on this component.
        Complete();
        OnActionComplete();
    }

    public virtual void OnService()
    {
        // Only actions with a satisfaction bar (usessatisfaction set) get the time and
        // satisfaction adjustment.
        if (aData.usessatisfaction != String.Empty)
        {
            var satisfaction = GetComponent<Satisfaction>();
            if (satisfaction != null)
            {
                // Example: a 25-second duration gives Floor(2.5) = 2, so 4 seconds come off the
                // elapsed time; satisfaction rises by 20 whatever the duration.
                _timelapse -= 2 * (float)System.Math.Floor(_duration / 10);
                satisfaction.SatisfactionLevel += 20;
            }
        }

        OnServiceEvent();         
        if (OnActionServiceEv != null)
        {
            OnActionServiceEv(this, _hash);
        }

        if (OnActionEv != null)
            OnActionEv(this, _hash);
    }

    /// <summary>
    /// Payload: the actor name always. When a Character is present it adds group, mood and the
    /// inventory items, plus inventorycount for playable characters only.
    /// </summary>
    public virtual void OnServiceEvent()
    {
        _hash.Clear();

        _hash.Add("actor", gameObject.name);
        if (GetComponent<Character>())
        {
            _hash.Add("group", gameObject.GetComponent<Character>().characterGroup);
        }
        Character chara = GetComponent<Character>();
        if (chara != null)
        {
            _hash.Add("actor_mood", gameObject.GetComponent<Character>().GetCurrentMood());
            if (chara.characterType == Character.CharacterType.playable)
            {
                _hash.Add("inventorycount", GetComponent<Inventory>().items.Count);
            }
            _hash.Add("itemID", gameObject.GetComponent<Inventory>().GetItems());
        }
        
        _hash.Add("event", "OnService");
    }

    public virtual void OnTimeoutEvent()
    {
        _hash.Clear();

        _hash.Add("actor", gameObject.name);
        if (GetComponent<Character>())
        {
            _hash.Add("group", gameObject.GetComponent<Character>().characterGroup);
        }
        Character chara = GetComponent<Character>();
        if (chara != null)
        {
            _hash.Add("actor_mood", gameObject.GetComponent<Character>().GetCurrentMood());
            if (chara.characterType == Character.CharacterType.playable)
            {
                _hash.Add("inventorycount", GetComponent<Inventory>().items.Count);
            }
        }
        _hash.Add("event", "OnService");
    }

    /// <summary>
    /// The flags are set before the hooks run so that OnComplete later sends "onTimeout". Unlike
    /// Service, this path skips Complete, so the usable gets OnActionTimeout instead of
    /// OnActionComplete.
    /// </summary>
    public virtual void Timeout()
    {
        _isFired = false;
        _isFinished = true;
        _timeout = true;

        OnTimeout();

        Usable actionUsable = GetActionUsable();
        if (actionUsable != null)
        {
            // The usable is told of the timeout unless the object is a playable character that
            // also has a Controllable.
            if (GetComponent<Controllable>() == null || GetComponent<Character>().characterType != Character.CharacterType.playable)
            {
                actionUsable.OnActionTimeout(this);
            }                     
        }

        OnComplete();
    }

    public virtual void OnTimeout()
    {
        OnActionTimeout();

        // The timeout payload is only built when someone is subscribed.
        if (OnActionTimeoutEv != null)
        {
            OnTimeoutEvent();
            OnActionTimeoutEv(this, _hash);
        }
            
    }

    public virtual void Complete()
    {
        Usable actionUsable = GetActionUsable();
        if (actionUsable != null)
            actionUsable.OnActionComplete(this);
        
        OnComplete();
    }

    public virtual void OnComplete()
    {
        _isFinished = true;
        _isFired = false;

        // Disabling stops Update from advancing the timer in the time before Destroy takes effect.
        enabled = false;

        PlayMakerFSM currentFSM = GetComponentInChildren<PlayMakerFSM>();
        if (currentFSM != null)
        {
            currentFSM.SendEvent(_timeout ? "onTimeout" : "onService");

            // The state name read here picks which sibling action runs next.
            var sName = currentFSM.ActiveStateName;

            var nextActionExsists = false;
            Action[] allActions = GetComponents<Action>();
            foreach (Action act in allActions)
            {
                // An action matches when the part of its id before the first underscore equals the
                // state name; for example, id "actionPay_2" matches state "actionPay". The check
                // also covers this component, because GetComponents includes it.
                act.enabled = act.aData.id.Split(new char[] { '_' })[0] == sName;
                if (act.enabled)
                {
                    nextActionExsists = true;
                    act.GotoTarget();
                }
            }
            if (!nextActionExsists)
            {
                // No sibling matched, so ActionManager builds the action registered under the
                // state name on this object.
                Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance[sName], gameObject);
            }
        }

        Controllable controllable = GetComponent<Controllable>();

        // For "no_no", chain entries at the front that target the same usable are collected until
        // the first one that doesn't. The first collected entry is kept and the rest are removed,
        // so entries A, A, A, B for usable A leave A, B.
        if (aData.emot == "no_no")
        {
            List<Controllable.ActionChainElement> removeList = new List<Controllable.ActionChainElement>();

            if (controllable != null && controllable._actionChain != null)
            {
                foreach (Controllable.ActionChainElement ace in controllable._actionChain)
                {
                    if (ace.targetUsable == targetUsable)
                        removeList.Add(ace);
                    else break;
                }

                if (removeList.Count > 0)
                    removeList.RemoveAt(0);

                foreach (Controllable.ActionChainElement ace in removeList)
                    controllable._actionChain.Remove(ace);
            }
        }

        // RemoveFromChain runs on every completion, whatever the emotion.
        if (controllable)
            controllable.RemoveFromChain();

        DestroyBubble();

        OnCompleteEvent();

        if (OnActionCompleteEv != null)
        {
            OnActionCompleteEv(this, _hash);
        }

        if (OnActionEv != null)
            OnActionEv(this, _hash);                  

        // Once destruction happens, OnDestroy removes the temporary node and the bubble, and
        // raises OnActionDestroyEv.
        Destroy(this);
    }

    protected virtual void OnCompleteEvent()
    {       
        _hash.Clear();
        _hash.Add("actor", gameObject.name);
        Character chara = GetComponent<Character>();
        if (chara != null)
        {
            _hash.Add("actor_mood", gameObject.GetComponent<Character>().GetCurrentMood());
            if (chara.characterType == Character.CharacterType.playable)
            {
                _hash.Add("inventorycount", GetComponent<Inventory>().items.Count);
            }
        }
        _hash.Add("event", "OnComplete");
    }

    public virtual void Init(ActionData aData)
    {
        // Stores a new ActionData built from the argument instead of keeping the caller's object.
        this.aData = new ActionData(aData);
        
        PlayMakerFSM currentFSM = GetComponentInChildren<PlayMakerFSM>();
        if (currentFSM == null)
        {
            // The state machine to create is named after the id prefix plus "FSM"; for example,
            // "actionPay_1" asks for "actionPayFSM".
            string act = aData.id.Split(new char[] { '_' })[0];
            currentFSM = Singleton<ActionManager>.Instance.TryCreateActionFSM(act + "FSM", gameObject);
        }
        if (currentFSM != null)
        {
            if (currentFSM.name.ToLower().StartsWith("action"))
            {
                // If an "action..." state machine sits in a state other than this id's prefix,
                // this action disables itself and creates the action for the current state
                // instead, skipping OnInit, the init event and GotoTarget. Ids starting with
                // "actionleave" are exempt from the check.
                if (currentFSM.ActiveStateName != aData.id.Split(new char[] { '_' })[0] && 
                    !aData.id.ToLower().StartsWith("actionleave"))
                {
                    enabled = false;
                    Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance[currentFSM.ActiveStateName], gameObject);
                    return;
                }
            }
        }

        OnInit();
        if (OnActionInitEv != null)
            OnActionInitEv(this, _hash);

        GotoTarget();
    }

    public virtual void OnInit()
    {
        Satisfaction sat = GetComponent<Satisfaction>();

        // A level below 1 counts as unset. The start is (3 − difficulty) × 20, so difficulty 0
        // gives 60 and 1 gives 40; without a profile the start is 40.
        if (sat != null && sat.SatisfactionLevel < 1)
        {
            // Initial satisfaction setup if it wasn't set earlier
            if (PlayerProfile.Data != null)
                sat.SatisfactionLevel = (3 - PlayerProfile.Data.difficulty) * 20;
            else
                sat.SatisfactionLevel = 40;
        }
    }

    /// <summary>
    /// Tried in order: with no Character it fires at once. An idle non-playable character already
    /// on an active node whose tag, or whose usable's tag, equals the target also fires. Otherwise
    /// it walks to an offset node, the target usable or the named target. Failing all that, it
    /// checks the next disabled sibling action.
    /// </summary>
    public virtual void GotoTarget()
    {
        Character chara = GetComponent<Character>();
        if (chara == null)
        {
            Fire();
            return;
        }

        if (chara.characterType != Character.CharacterType.playable &&
            !chara.IsMoving)
        {
            Node curNode = chara.GetCurrentNode();

            Usable usable = null;
            if (curNode is NodeUsable) usable = (curNode as NodeUsable).usable;

            if (curNode && curNode.gameObject.activeInHierarchy)
            {
                if ((usable != null && usable.tag == aData.target) || (curNode.tag == aData.target))
                {
                    Fire();
                    return;
                }
                
            }
        }

        if (!string.IsNullOrEmpty(aData.offset))
        {
            _tempNode = new GameObject();
            Node temp_node = _tempNode.AddComponent<Node>();
            string[] key = aData.offset.Split(new char[] { ' ', ':', '_', '?' });

            // The offset string holds two numbers separated by a space, colon, underscore or
            // question mark, each divided by 50; "100:50" gives (2, 1, 0).
            Vector3 offset = new Vector3(key[0].ToFloat() / 50, key[1].ToFloat() / 50);

            if (aData.target != string.Empty)
            {
                GameObject go = GameObject.Find(aData.target);
                _tempNode.transform.position = go.transform.position + offset;
            }
            else
            {
                // With no target, the offset is measured from a fixed point 13.8 units below the
                // world origin.
                _tempNode.transform.position = offset + Vector3.down * 13.8f;
            }

            chara.MoveToNode(temp_node);
            
            return;
        }

        if (targetUsable)
        {
            chara.MoveToTarget(targetUsable);
            return;
        }
        else if (aData.target != string.Empty)
        {
            chara.MoveToTarget(aData.target);
            return;
        }

        // Only another Action on this object that is currently disabled counts as the next action.
        var nextAction = GetComponents<Action>()
                                .Where(a => a != this && !a.enabled)
                                .FirstOrDefault();            
        if (nextAction != null)
        {
            // A character that already has a target node fires now; otherwise it heads for the
            // next action's target without firing.
            if (chara.GetTargetNode() != null && chara.GetTargetNode() != default(Node))
            {
                Fire();
            }
            else chara.MoveToTarget(nextAction.aData.target);            
        }
        else
        {
            Fire();
        }
    }

    public virtual void Fire()
    {
        // The timer restarts here, so Update measures from Fire, not from Init, and the duration
        // is recomputed with the current modifiers.
        _timelapse = 0;
        _duration = CalculateActionDuration();
        _isFired = true;

        Character chara = GetComponent<Character>();

        if (chara && 
            chara.characterType != Character.CharacterType.playable && 
            !chara.isFollower)
        {
            if (GetComponent<Satisfaction>() == null)
            {
                // Non-playable characters that aren't followers get a Satisfaction component on
                // their first fire, with its meter created disabled.
                chara._satisfactionMetter = gameObject.AddComponent<Satisfaction>().AddMetter(chara);
                chara._satisfactionMetter.IsEnabled = false;
            }
        }

        Satisfaction sat = GetComponent<Satisfaction>();
        if (sat)
        {
            sat.currentAction = this;
            sat.ShowMeter();

            // Only bar for these actions
            if (!string.IsNullOrEmpty(aData.usessatisfaction))
                sat.Init((int)CalculateActionDuration());
        }
       
        OnFireEvent();
        
        // Added after OnFireEvent has refilled the hash, so fire listeners get both actor_mood and
        // mood.
        if(chara)
            _hash.Add("mood", chara.GetCurrentMood());
        if (OnActionFireEv != null)
        {
            OnActionFireEv(this, _hash);
        }

        if (OnActionEv != null )
            OnActionEv(this, _hash);

        Usable u = GetActionUsable();
        if (u)
        {
            u.Blink(false);
        }

        if (u != null)
            u.OnActionFire(this);
    }
  
    protected virtual void OnFireEvent()
    {
        _hash.Clear();
        
        _hash.Add("actor", gameObject.name);
        Character chara = GetComponent<Character>();
        if (chara != null )
        {
            _hash.Add("actor_mood", gameObject.GetComponent<Character>().GetCurrentMood());
            if (chara.characterType == Character.CharacterType.playable)
            {
                _hash.Add("inventorycount", GetComponent<Inventory>().items.Count);
            }
        }
        _hash.Add("event", "OnFire");
    }

    public virtual float CalculateBonusDuration()
    {
        return 0;
    }

    /// <summary>
    /// The base duration is multiplied by two per-character config factors: one keyed "#mul_" plus
    /// the action id, and one keyed "#mul_" plus the runtime type name; an empty entry leaves the
    /// value unchanged. A positive bonus then multiplies the result, while zero or less is ignored.
    /// For example, duration 10, id factor 1.5, no type factor and bonus 2 give 30.
    /// </summary>
    public virtual float CalculateActionDuration()
    {
        Character chara = GetComponent<Character>();

        float result = aData.duration.ToFloat();
        float bonus = CalculateBonusDuration();
        if(chara != null)
        {
            string durationModifF1 = chara.characterData.cfg["#mul_" + aData.id];
            string durationModifT = chara.characterData.cfg["#mul_" + GetType().FullName];

            if(durationModifF1 != string.Empty)
            {
                result *= durationModifF1.ToFloat();
            }

            if(durationModifT != string.Empty)
            {
                result *= durationModifT.ToFloat();
            }
        }
        if (bonus <= 0)
        {
            return result;
        }

        return (result * bonus);
    }
    #endregion

    #region Public Getters
    public bool IsActionFired()
    {
        return _isFired;
    }
    
    public ActionData GetActionData()
    {
        return aData;
    }

    public Usable GetActionUsable()
    {
        Usable result = null;

        Character character = GetComponent<Character>();
        if (character)
        {
            if (character.characterType == Character.CharacterType.playable)
            {
                result = targetUsable;
            }
            else
            {
                result = character.GetTargetUsable();
            }
        }

        return result;
    }
    #endregion

    #region Events Listeners
    public virtual void Update()
    {
        if (_isTimerStopped)
            return;

        if (_isFired)
        {
            // A zero or negative duration goes straight to the else branch on the first fired
            // frame.
            if (_duration > 0 && _timelapse < _duration)
            {
                _timelapse += Time.deltaTime;
            }
            else
            {
                // Satisfaction-bar actions never time out here; they stay at the end of their time
                // until Service ends them.
                if (!string.IsNullOrEmpty(aData.usessatisfaction))
                    return;
                
                Timeout();
            }
        }
    }

    public virtual void OnNodeReach(Node node)
    {

    }

    public virtual void OnNodeReachBackground(Node node)
    {

    }

    public virtual void OnMove()
    {

    }
    
    /// <summary>
    /// Resets satisfaction to 40, but only for satisfaction-bar actions.
    /// </summary>
    public void DropSatisfaction()
    {
        if (aData.usessatisfaction == String.Empty)
            return;

        var satisfaction = GetComponent<Satisfaction>();
        if(!_isEntertained && satisfaction != null)
            satisfaction.SatisfactionLevel = 40;
    }

    public bool IsQuick()
    {
        // Quick means the elapsed seconds are below the "#time" entry of the "Quick" row of the
        // score bonus sheet.
        if(_timelapse < Singleton<BalanceSheet>.Instance.scoreBonusSheet["Quick"]["#time"].ToFloat())
        {
            return true;
        }
        return false;
    }

    public virtual void OnDestroy()
    {
        if(_tempNode)
            Destroy(_tempNode);
        DestroyBubble();

        Satisfaction sat = GetComponent<Satisfaction>();
        // Cleared only if it still points here, so a newer action that has taken over the meter
        // keeps it.
        if (sat && sat.currentAction == this)
            sat.currentAction = null;

        if (OnActionDestroyEv != null)
        {
            OnActionDestroyEv(this, new Hashtable());
        }

    }
    #endregion

    #region Bubble
    public virtual void DestroyBubble()
    {
        if (bubble != null)
        {
            bubble.bubble.TryDestroyCurrentBubble(true);
        }
    }
    #endregion
    #region Tutorial
    public virtual void OnFireTutorial()
    {
        // Tutorial hooks just forward this action to the Tutorial singleton.
        Tutorial.Instance.OnActionFire(this);
    }

    public virtual void OnServiceTutorial()
    {
        Tutorial.Instance.OnActionService(this);
    }
    #endregion
  
}
