/*
 * Handles a customer order that can turn into a brawl. Satisfaction is counted in hearts of 20
 * points, and _brawlThreshold is the number of hearts at or below which the customer fights. Fire
 * builds or reuses a TMOrder, shows it, clamps the threshold against the current satisfaction and
 * listens for satisfaction changes. Once the value falls to the brawl line, StartBrawl hands
 * control to the child PlayMaker FSM and removes this action. While the customer waits in a queue,
 * reaching the same line instead makes the queue leader, if it is at the pay step, leave its group
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActionRequireItemBrawl : ActionRequireItem
{
    /// <summary>
    /// Fire replaces this default with the character's #brawlHearts setting.
    /// </summary>
    protected int _brawlThreshold = 3;

    protected Satisfaction _satisfaction;
    protected SatisfactionMeterTavern _meter;
    protected TMOrder _order;
    protected bool _inQueue;
    protected bool _gotAngry;
    protected Usable _queueUsable;
    protected Character _queueLeader;

    List<string> _deliveredItems = new List<string>();

    public override List<string> RecentRequireItemList { get { return _order.Items; } }

    public override List<string> OriginalRequireItemList { get { return _order.Original; } }

    /// <summary>
    /// Called when the action is done in OnServiceEvent
    /// </summary>
    public override void Fire()
    {
        _inQueue = false;
        _brawlThreshold = GetComponent<Character>().characterData.cfg["#brawlHearts"].ToInt();
        _satisfaction = GetComponent<Satisfaction>();
        MakeOrder();
        // Keeps the customer one heart above the brawl line when they would otherwise start at or
        // under it. For example, with threshold 3 (60 points) and satisfaction 50, the threshold
        // becomes 50/20-1 = 1 and satisfaction is set to 40. With satisfaction 10, the threshold
        // becomes -1, so CanBrawl is false.
        if(_satisfaction.SatisfactionLevel <= _brawlThreshold * 20)
        {
            _brawlThreshold = _satisfaction.SatisfactionLevel / 20 - 1;
            _satisfaction.SetSatisfaction((_brawlThreshold + 1) * 20);
        }

        if (CanBrawl() && PlayerProfile.Data.tutorial && !PlayerProfile.Data.WasHintSeen("Tutorial_Brawl"))
        {
            Utils.DelayedCall(this, 1f, () => TMInGameTutorialManager.Instance.TryPlayTutorial("Tutorial_Brawl"));   
        }
        // Subscribes only after the clamp above, so setting satisfaction there cannot call
        // OnSatisfactionChange.
        _satisfaction.OnValueChanged += OnSatisfactionChange;
        _meter = GetActionUsable().imageBubble.satisfactionMeter as SatisfactionMeterTavern;
        _meter.SetAlternateImages(_brawlThreshold);
    }

    protected void MakeOrder()
    {
        // Reuses an order already on the object. Otherwise each whitespace-separated group in
        // aData.item is resolved to one item, and the items picked so far are passed along.
        _order = GetComponent<TMOrder>();

        var character = GetComponent<Character>();
        if (character._satisfactionMetter)
        {
            character._satisfactionMetter.IsEnabled = true;
        }

        SoundManager.Instance.TryPlaySound("actionRequireItem");
        if(_order == null)
        {
            var list = new List<string>();
            foreach(var item in aData.item.Trim().Split())
            {
                list.Add(TMLevel.Instance.RandomGroupItem(item, list));
            }
            _order = gameObject.AddComponent<TMOrder>().Init(list);
        }
        if (!_order.IsEmpty)
        {
            _imageBubble = GetComponent<Character>().GetTargetUsable().imageBubble;
            if (_imageBubble)
            {
                _imageBubble.CallBubble(this, _order.Items);
            }
            else if (GetComponent<Bubble>() != null)
            {
                bubble = GetComponent<Bubble>().AddGroupBubble(_order.Items);
            }
        }
        try
        {
            if(!PlayerProfile.Data.Achievements.FirstOrDefault(a => a.id == "achi_mind_reader").completed)
            {
                CheckMindReaderAchievement();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning (e.Message + " Something wrong happened with Achievement mind reader" +  e.StackTrace);
        }

        BaseFire();
        OnActionFire();
    }

    public override void OnNodeReachBackground(Node node)
    {
        // Reaching a NodeUsable node is ignored; any other background node is treated as a place
        // in the queue.
        if(node is NodeUsable)
        {
            return;
        }

        if (PlayerProfile.Data.tutorial && !PlayerProfile.Data.WasHintSeen("Tutorial_Brawl"))
        {
            return; //Do not activate satisfaction yet
        }

        _queueUsable = node.GetComponentInParent<Usable>();
        _inQueue = true;
        try
        {
            // The queue leader is the leader of the character in the first follower node of the
            // usable's NPC node. If any link in that chain is missing, the exception is swallowed
            // and _queueLeader keeps its value.
            _queueLeader = _queueUsable.nodeNPC.followerNodes[0].Character.GetComponent<Character>().leader;
        }
        catch
        {

        }
        // A character without a Satisfaction component gets one here, with its meter created but
        // disabled.
        if (GetComponent<Satisfaction>() == null)
        {
            var character = GetComponent<Character>();
            character._satisfactionMetter = gameObject.AddComponent<Satisfaction>().AddMetter(character);
            character._satisfactionMetter.IsEnabled = false;
        }
        _satisfaction = GetComponent<Satisfaction>();
        if (_satisfaction)
        {
            _satisfaction.currentAction = this;
            _satisfaction.ShowMeter();

            _satisfaction.OnValueChanged += OnSatisfactionChangeQueue;

            if (!string.IsNullOrEmpty(aData.usessatisfaction))
            {
                _satisfaction.Init((int) CalculateActionDuration(), false);
            }
        }
    }

    public void StartBrawl()
    {
        // When there is no child FSM, nothing happens and this action stays.
        var childFSM = GetComponentInChildren<PlayMakerFSM>();
        if(childFSM != null)
        {
            childFSM.SendEvent("onBrawl");
            var stateName = childFSM.ActiveStateName;
            bool stateFound = false;
            var actions = GetComponents<Action>();
            foreach (var anAction in actions)
            {
                // Enables only the actions whose aData.id, up to the first underscore, equals the
                // FSM's new state name, and sends each of them to its target. All other actions
                // are disabled.
                anAction.enabled = anAction.aData.id.Split('_')[0] == stateName;
                if(anAction.enabled)
                {
                    stateFound = true;
                    anAction.GotoTarget();
                }
            }
            if(!stateFound)
            {
                // When no existing action matches, a new one is created from the ActionManager
                // entry named by the state.
                ActionManager.Instance.CreateAction(ActionManager.Instance[stateName], gameObject);
            }
            Destroy(this);
        }
    }

    public override void OnDestroy()
    {
        if (_satisfaction)
        {
            _satisfaction.OnValueChanged -= OnSatisfactionChange;
            _satisfaction.OnValueChanged -= OnSatisfactionChangeQueue;
        }
        if (_meter)
        {
            _meter.SetAlternateImages(0);
        }
        if (GetActionUsable())
        {
            GetActionUsable().imageBubble.CloseBubble();
        }
        base.OnDestroy();
    }

    void OnSatisfactionChange(int value)
    {
        // For example, threshold 2 starts a brawl once satisfaction reaches 40 or less.
        if(value <= _brawlThreshold * 20)
        {
            StartBrawl();
        }
    }

    void OnSatisfactionChangeQueue(int value)
    {
        // _gotAngry limits this to a single time, and it also requires the leader's active action
        // to be actionPay. The leader then goes solo and loses one heart (20 points).
        if(value <= _brawlThreshold * 20 && _inQueue && !_gotAngry && _queueLeader && _queueLeader.GetActiveComponent<Action>().aData.id == "actionPay")
        {
            _gotAngry = true;
            _queueLeader.GetComponent<CharacterLeader>().GoSolo();
            _queueLeader.GetComponent<Satisfaction>().SatisfactionLevel -= 20;
        }
    }

    public bool CanBrawl()
    {
        return _brawlThreshold > 0;
    }

    public override int DeliverRequireItem(string itemId)
    {
        if(_order.TryRemoveItem(itemId))
        {
            // A delivered item lifts satisfaction to at least 14 points into its current heart.
            // For example, 47 becomes 20*2+14 = 54, while 58 stays 58.
            _satisfaction.SetSatisfaction(Mathf.Max(_satisfaction.SatisfactionLevel, 20 * Mathf.FloorToInt(_satisfaction.SatisfactionLevel / 20) + 14));
        }
        return _order.Count;
    }
    
    public override bool CanService()
    {
        return _order.IsEmpty;
    }

    public override void UpdateBubble()
    {
        if(_order.IsEmpty)
        {
            _imageBubble.CloseBubble();
        }
        else
        {
            _imageBubble.CallBubble(this, _order.Items, string.IsNullOrEmpty(aData.usessatisfaction));
        }
    }

    public override void OnServiceEvent()
    {
        base.OnServiceEvent();
        // Copies the itemID list set by the base handler and then appends the original order
        // items, so the stored list is a new one.
        var newParams = new List<string>(_hash["itemID"] as List<string>);
        newParams.AddRange(OriginalRequireItemList);
        _hash["itemID"] = newParams;
    }
}
