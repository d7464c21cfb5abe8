/*
 * Runs a scripted tutorial on top of a level. Init creates the component, blocks every Usable in
 * the scene, switches the timeline to Gameplay and loads the rows of the level's "Tutorial" sheet
 * as ordered messages. The OnActionFire overloads pick a Resolver by action type. Each resolver
 * unblocks one Usable at a time, points a hint arrow at it and listens to
 * Controllable.OnActionChainAddEv. When a resolver finishes, it plays the next message and resumes
 * the timeline. PlayNextMessage shows messages in order as story-background actions, at most one
 * per frame. OnDestroy unblocks the usables and sets the timeline back to Intro.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
    /// <summary>
    /// Set in Start, not in Init, so it is still null on the frame Init returns; resolvers call
    /// Instance.PlayNextMessage and depend on it being set.
    /// </summary>
    public static Tutorial Instance = null;

    /// <summary>
    /// Only the ActionRequireItem overload assigns this.
    /// </summary>
    private Action _currentActionToServe;
    /// <summary>
    /// Holds the most recently created resolver. A resolver also stays reachable through its
    /// subscription to the static Controllable event until its End unsubscribes.
    /// </summary>
    private Resolver _resolver;
    /// <summary>
    /// Filled and blocked by Init; OnDestroy unblocks the same set.
    /// </summary>
    private Usable[] _disabledUsables;
    /// <summary>
    /// Keyed 0..n-1 in load order, not by sheet id, so _id can walk it by incrementing.
    /// </summary>
    private Dictionary<int, TutorialMessage> _messages = new Dictionary<int, TutorialMessage>();
    private int _id = 0;
    /// <summary>
    /// Guard for PlayNextMessage, cleared every LateUpdate.
    /// </summary>
    private bool _wasMasageThisFrame = false;

    public static event System.Action OnTutorialStart;
    public static event System.Action OnTutorialFinish;

    private void SubscribeToEvents()
    {
        Action.OnActionFireEv += OnActionFireHandler;
        Action.OnActionServiceEv += OnActionServiceHandler;
    }

    private void UnsubscribeFromEvents()
    {
        Action.OnActionFireEv -= OnActionFireHandler;
        Action.OnActionServiceEv -= OnActionServiceHandler;
    }

    /// <summary>
    /// Hands the fired action back to its own OnFireTutorial; a sender that is not an Action is
    /// ignored.
    /// </summary>
    private void OnActionFireHandler(object sender, Hashtable args)
    {
        var currentAction = sender as Action;
        if (currentAction)
        {
            currentAction.OnFireTutorial();
        }
    }

    private void OnActionServiceHandler(object sender, Hashtable args)
    {
        var currentAction = sender as Action;
        if (currentAction)
        {
            currentAction.OnServiceTutorial();
        }
    }

    /// <summary>
    /// The overload is chosen by the argument's compile-time type; a plain Action needs no
    /// resolver.
    /// </summary>
    public void OnActionFire(Action action)
    {

    }

    public void OnActionFire(ActionRequireItem action)
    {
        _currentActionToServe = action;
        _resolver = new ActionRequireItemResolver(action);
    }

    public void OnActionFire(ActionSimple action)
    {
        // Other ActionSimple ids leave _resolver unchanged.
        if (action.aData.id == "actionPay")
        {
            _resolver = new ActionPayResolver(action);
        }
    }

    public void OnActionFire(ActionForceStock action)
    {
        _resolver = new ActionForceStockResolver(action);
    }

    public void OnActionService(Action action)
    {

    }

    public void OnActionService(ActionRequireItem action)
    {

    }

    /// <summary>
    /// Makes the newest Tutorial the singleton and destroys every other one. Their OnDestroy then
    /// skips the usable restore because Instance is no longer them, but still raises
    /// OnTutorialFinish.
    /// </summary>
    void Start()
    {
        Instance = this;
        var objs = FindObjectsOfType<Tutorial>();
        foreach (var t in objs)
        {
            if (t != Instance)
            {
                Destroy(t.gameObject);
            }
        }
        SubscribeToEvents();
        TMLevel.Instance.AttachSkipButtonIfNull(false);

        if (OnTutorialStart != null)
        {
            OnTutorialStart();
        }
    }

    /// <summary>
    /// Only the live instance restores the timeline and unblocks usables. OnTutorialFinish is
    /// raised for every destroyed Tutorial.
    /// </summary>
    void OnDestroy()
    {
        UnsubscribeFromEvents();
        if (Instance == this)
        {
            TMLevel.Instance.currentTimelineType = TMLevel.TimelineType.Intro;
            Instance = null;
            foreach (var u in _disabledUsables)
            {
                u.isBlocked = false;
            }
        }

        if (OnTutorialFinish != null)
        {
            OnTutorialFinish();
        }
    }

    /// <summary>
    /// Row fields are read with the key turned into an int and back, so each row is fetched by the
    /// formatted number rather than by the raw key. The #text value is used as a LangManager lookup
    /// key, not shown directly.
    /// </summary>
    public static Tutorial Init()
    {
        GameObject tutorial_go = new GameObject();
        tutorial_go.name = "Tutorial";
        Tutorial tutorial = tutorial_go.AddComponent<Tutorial>();
        TMLevel.Instance.currentTimelineType = TMLevel.TimelineType.Gameplay;
        // Every Usable present now is blocked; objects created later are not in this list.
        tutorial._disabledUsables = FindObjectsOfType<Usable>();
        foreach (var u in tutorial._disabledUsables)
        {
            u.isBlocked = true;
        }
        Sheet sheet = TMLevel.Instance["Tutorial"];
        foreach (string k in sheet.Keys)
        {
            int id = Utils.ToInt(k);
            string actor = TMLevel.Instance["Tutorial"][id.ToString()]["#actor"].ToString();
            string text = LangManager.Instance[TMLevel.Instance["Tutorial"][id.ToString()]["#text"].ToString()];
            string target = TMLevel.Instance["Tutorial"][id.ToString()]["#target"].ToString();
            string emot = TMLevel.Instance["Tutorial"][id.ToString()]["#emot"].ToString();
            float delay = Utils.ToFloat(TMLevel.Instance["Tutorial"][id.ToString()]["#delay"]);
            // Uses the current Count as the key, so if the keys enumerate as "5","2" they become
            // messages 0 and 1 in that order.
            tutorial._messages.Add(tutorial._messages.Count, new TutorialMessage(actor, text, target, emot, delay));
        }
        return tutorial;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so all PlayNextMessage calls within one frame collapse
    /// into a single message.
    /// </summary>
    void LateUpdate()
    {
        _wasMasageThisFrame = false;
    }

    /// <summary>
    /// Reads the delay of _messages[_id] when called, but the message itself is chosen when the
    /// delayed callback runs. For example, with _id 0, calls on two consecutive frames both wait
    /// message 0's delay. The first callback shows message 0 and the second shows message 1.
    /// </summary>
    public void PlayNextMessage()
    {
        if (_wasMasageThisFrame)
        {
            return;
        }
        try
        {
            if (_id >= _messages.Count)
            {
                return;
            }
            var delay = _messages[_id].delay;
            Utils.DelayedCall(this, delay, () =>
            {
                var actor = _messages[_id].actor;
                var text = _messages[_id].text;
                var target = _messages[_id].target;
                var emot = _messages[_id].emot;
                // Advances before the actor check, so a row with an empty actor is used up without
                // showing anything.
                _id++;
                if (string.IsNullOrEmpty(actor))
                {
                    return;
                }
                var go = GameObject.Find(actor);
                var aData = new ActionData();
                aData.id = "actionStoryBackGround";
                aData.type = "ActionStoryBackground";
                aData.actor = actor;
                aData.target = target;
                aData.emot = emot;
                aData.text = text;
                // Each message is shown as a story action lasting "5", passed as a string field.
                aData.duration = "5";
                // The null is cast so that the call resolves to the Usable overload.
                ActionManager.Instance.CreateAction(aData, go, (Usable)null);
            }, false);
            _wasMasageThisFrame = true;
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + e.StackTrace);
        }
    }

    /// <summary>
    /// Base completion: plays the next message and restarts the timeline that the resolvers stop.
    /// Subclasses unsubscribe their handler first, then call this.
    /// </summary>
    private class Resolver
    {
        public virtual void End()
        {
            Instance.PlayNextMessage();
            TMLevel.Instance.TimelinePlay();
        }
    }

    /// <summary>
    /// Guides the player through each required item in turn and then to the action's own usable.
    /// </summary>
    private class ActionRequireItemResolver : Resolver
    {
        public ActionRequireItem actionToResolve;

        private List<string> requiredItems = new List<string>();
        private Usable _currentUsable;
        private Usable _hintUsable;
        private bool _lastStep = false;
        private UsableState _timer;

        public ActionRequireItemResolver(ActionRequireItem action)
        {
            actionToResolve = action;
            foreach (var r in action.RecentRequireItemList)
            {
                // Each entry can name several items joined by underscores, for example "a_b" gives
                // two steps, "a" then "b".
                requiredItems.AddRange(r.Split(new char[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
            // Subscribes before Step so the first interaction with the highlighted usable is
            // caught. The timeline stays stopped until End.
            Controllable.OnActionChainAddEv += OnActionInitHandler;
            Instance.PlayNextMessage();
            TMLevel.Instance.TimelineStop();
            Step();
        }

        public override void End()
        {
            Controllable.OnActionChainAddEv -= OnActionInitHandler;
            base.End();
        }

        /// <summary>
        /// Pops the next item id and unblocks the usable holding that slot item, throwing if none
        /// exists. With no items left, it moves on to the final target.
        /// </summary>
        private void Step()
        {
            if (requiredItems.Count == 0)
            {
                EndStep();
                return;
            }
            var itemId = requiredItems.First();
            requiredItems.RemoveAt(0);
            _currentUsable = FindObjectsOfType<Usable>().Where(u => u.GetUsableSlotItem() && u.GetUsableSlotItem().itemId == itemId).FirstOrDefault();
            if (!_currentUsable)
            {
                throw new ArgumentNullException();
            }
            _currentUsable.isBlocked = false;
            var arrow = FindObjectOfType<HintArrow>();
            if (arrow)
            {
                // Deactivating matters because Destroy only takes effect at the end of the frame,
                // and FindObjectOfType skips inactive objects. The lookup after the spawn then
                // finds the new arrow.
                arrow.gameObject.SetActive(false);
                Destroy(arrow.gameObject);
            }
            TMHintManager.Instance.SpawnHintArrow(itemId, 0, false);
            _hintUsable = FindObjectOfType<HintArrow>().GetComponentInParent<Usable>();
            // If the arrow landed on a different usable, that one becomes the target and the first
            // match is blocked again.
            if (_hintUsable && _hintUsable != _currentUsable)
            {
                _hintUsable.isBlocked = false;
                _currentUsable.isBlocked = true;
                _currentUsable = _hintUsable;
            }
        }

        /// <summary>
        /// Reacts only to a StateTimerOfferItem starting. It unsubscribes after the first match,
        /// unblocks and highlights that state's usable, and then waits for a click on it.
        /// </summary>
        private void UsableState_OnStateStartEv(object sender, Hashtable args)
        {
            if (!(sender is StateTimerOfferItem))
            {
                return;
            }
            _timer = sender as UsableState;
            UsableState.OnStateStartEv -= UsableState_OnStateStartEv;
            (sender as UsableState).GetComponent<Usable>().isBlocked = false;
            TMHintManager.Instance.SpawnHintArrow((sender as UsableState).name, 0, false);
            UsableState.OnUsableClick += UsableState_OnUsableClick;
        }

        private void UsableState_OnUsableClick(UsableState sender)
        {
            // While a timer is remembered, clicks from other states are ignored.
            if (_timer != null && sender != _timer)
            {
                return;
            }
            // Re-blocking the timer's usable is deferred one frame, after which the field is
            // cleared.
            Utils.WaitFrame(Tutorial.Instance, () =>
            {
                _timer.GetComponent<Usable>().isBlocked = true;
                _timer = null;
            });
            Step();
            UsableState.OnUsableClick -= UsableState_OnUsableClick;
        }

        /// <summary>
        /// The last target is the usable of the action being resolved. _lastStep makes the next
        /// chain add on it finish the resolver.
        /// </summary>
        private void EndStep()
        {
            Instance.PlayNextMessage();
            _currentUsable = actionToResolve.GetActionUsable();
            _currentUsable.isBlocked = false;
            var arrow = FindObjectOfType<HintArrow>();
            if (arrow)
            {
                Destroy(arrow.gameObject);
            }
            TMHintManager.Instance.SpawnHintArrow(_currentUsable.name, 0, false);
            _lastStep = true;
        }

        private void OnActionInitHandler(Usable targetUsable, ActionData aData)
        {
            try
            {
                // Chain adds on any usable other than the highlighted one are ignored.
                if (targetUsable != _currentUsable)
                {
                    return;
                }
                if (_lastStep)
                {
                    _currentUsable.isBlocked = true;
                    _currentUsable = null;
                    if (_hintUsable)
                    {
                        _hintUsable.isBlocked = true;
                    }
                    _hintUsable = null;
                    End();
                    return;
                }
                SlotItem si = targetUsable.GetUsableSlotItem();
                _currentUsable.isBlocked = true;
                if (_hintUsable)
                {
                    _hintUsable.isBlocked = true;
                }
                // If a RequireSlotItem targets this slot item, the player is routed to that usable
                // and its timer state first. Step resumes from the timer click handler instead of
                // here.
                if (si && FindObjectsOfType<RequireSlotItem>().FirstOrDefault(r => r.targetSlotItem == si) != null)
                {
                    UsableState.OnStateStartEv += UsableState_OnStateStartEv;
                    var state = FindObjectsOfType<RequireSlotItem>().FirstOrDefault(r => r.targetSlotItem == si).GetComponent<Usable>();
                    state.isBlocked = false;
                    TMHintManager.Instance.SpawnHintArrow(state.name, 0, false);
                    return;
                }
                Step();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Leads the player to the object tagged CashRegister, then to each table in
    /// StateTableRequireCleaning in turn.
    /// </summary>
    private class ActionPayResolver : Resolver
    {
        public ActionSimple actionToResolve;

        private Usable _currentUsable;

        public ActionPayResolver(ActionSimple action)
        {
            actionToResolve = action;
            _currentUsable = FindObjectsOfType<Usable>().Where(u => u.tag == "CashRegister").FirstOrDefault();
            if (!_currentUsable)
            {
                throw new ArgumentNullException();
            }
            _currentUsable.isBlocked = false;
            Instance.PlayNextMessage();
            TMHintManager.Instance.SpawnHintArrow(_currentUsable.name, 0, false);
            Controllable.OnActionChainAddEv += OnActionInitHandler;
            TMLevel.Instance.TimelineStop();
        }

        public override void End()
        {
            Controllable.OnActionChainAddEv -= OnActionInitHandler;
            base.End();
        }

        /// <summary>
        /// Ends when no table needs cleaning, or when the found table is the one just used.
        /// Otherwise it retargets to that table and shows its arrow after 1.5 seconds.
        /// </summary>
        public void Step()
        {
            var ss = FindObjectOfType<StateTableRequireCleaning>();
            if (ss)
            {
                var u = ss.GetComponent<Usable>();
                if (u == _currentUsable)
                {
                    End();
                    return;
                }
                _currentUsable = u;
                _currentUsable.isBlocked = false;
                Instance.PlayNextMessage();
                var arrow = FindObjectOfType<HintArrow>();
                if (arrow)
                {
                    Destroy(arrow.gameObject);
                }
                Utils.DelayedCall(Instance, 1.5f, () =>
                {
                    TMHintManager.Instance.SpawnHintArrow(_currentUsable.name, 0, false);
                }, false);
            }
            else
            {
                End();
            }
        }

        private void OnActionInitHandler(Usable targetUsable, ActionData aData)
        {
            try
            {
                // Only the highlighted usable advances the sequence; it is blocked again before
                // moving on.
                if (targetUsable != _currentUsable)
                {
                    return;
                }
                _currentUsable.isBlocked = true;
                Step();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Highlights the usable whose name equals the action's item. Any chain add, on any usable,
    /// ends it; the handler does not check targetUsable.
    /// </summary>
    private class ActionForceStockResolver : Resolver
    {
        private Usable _currentUsable;

        public ActionForceStockResolver(ActionForceStock action)
        {
            _currentUsable = FindObjectsOfType<Usable>().FirstOrDefault(u => u.name == action.aData.item);
            _currentUsable.isBlocked = false;
            TMHintManager.Instance.SpawnHintArrow(_currentUsable.name, 0, false);
            Controllable.OnActionChainAddEv += Controllable_OnActionChainAddEv;
            Instance.PlayNextMessage();
        }

        private void Controllable_OnActionChainAddEv(Usable targetUsable, ActionData aData)
        {
            _currentUsable.isBlocked = true;
            End();
        }

        public override void End()
        {
            Controllable.OnActionChainAddEv -= Controllable_OnActionChainAddEv;
            base.End();
        }
    }

    /// <summary>
    /// One sheet row: speaking actor, translated text, target, emotion and the delay before it is
    /// shown.
    /// </summary>
    private class TutorialMessage
    {
        public string actor = string.Empty;
        public string text = string.Empty;
        public string target = string.Empty;
        public string emot = string.Empty;
        public float delay;

        public TutorialMessage(string actor, string text, string target, string emot, float delay)
        {
            this.actor = actor;
            this.text = text;
            this.target = target;
            this.emot = emot;
            this.delay = delay;
        }
    }
}
