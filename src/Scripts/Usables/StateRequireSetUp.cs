/*
 * Acts as a usable state whose Start picks the reaction by whether the usable's NPC node has a
 * character: with none, it shows an exclamation bubble and uses "actionDirect"; otherwise it uses
 * "controllableDeliverItem". A serviced director action turns the movie set helpers off and sends
 * OnService. A serviced direct action removes the bubble, adds each acting character's points and
 * tips to the level score, then sends OnService. A timed-out director action tears down the
 * controller's actors and fail events before sending OnTimeout.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class StateRequireSetUp : UsableState
{
    /// <summary>
    /// Set in Start; OnMouseUp does nothing while it is null.
    /// </summary>
    private Usable _usable;
    private MovieSetController _controller;
    private Bubble _bubble;
    /// <summary>
    /// True once ShowBubble has shown a bubble; KillBubble clears it.
    /// </summary>
    private bool _isBubble;

    public override void Start()
    {
        base.Start();
        _usable = GetComponent<Usable>();
        _controller = GetComponent<MovieSetController>();
        if (_usable != null && _usable.nodeNPC.Character == null)
        {
            ShowBubble();
            reActionData = Singleton<ActionManager>.Instance["actionDirect"];
        }
        else
        {
            reActionData = Singleton<ActionManager>.Instance["controllableDeliverItem"];
        }
    }

    public override void OnActionService(Action action)
    {
        if (action is ActionDirector)
        {
            if (_controller != null)
            {
                _controller.EnableHelpers(false);
            }
            _usable.SendFSMEvent("OnService");
        }
        if (action is ActionDirect)
        {
            if (_bubble != null)
            {
                _bubble.TryDestroyCurrentBubble();
            }
            _bubble = null;
            KillBubble();
            // Score is added before the FSM event moves the state on.
            CashPoints();
            _usable.SendFSMEvent("OnService");
        }
    }

    public override void OnActionTimeout(Action action)
    {
        if (action is ActionDirector)
        {
            if (_controller != null)
            {
                _controller.EnableHelpers(false);
                // The actor is unregistered and dismissed before fail events fire, and the FSM
                // hears of the timeout last.
                _controller.UnregisterActor(action);
                _controller.DismissActors(action);
                _controller.InvokeFailEvents();
            }
            _usable.SendFSMEvent("OnTimeout");
        }
    }

    public override void OnMouseUp()
    {
        if (_usable == null)
        {
            return;
        }
        base.OnMouseUp();
    }

    private void CashPoints()
    {
        List<Character> list = new List<Character>();
        // Acts are ordered by their data id, and the list keeps each character once, so a
        // character carrying acts with ids 1 and 3 is scored only once.
        var acts = FindObjectsOfType<ActionAct>().OrderBy((ActionAct a) => a.aData.id).ToList();
        foreach (ActionAct item in acts)
        {
            Character c = item.GetComponent<Character>();
            if (!list.Contains(c))
            {
                list.Add(c);
            }
        }
        foreach (Character character in list)
        {
            Satisfaction satisfaction = character.GetComponent<Satisfaction>();
            int points = satisfaction.GetPoints();
            int tips = 0;
            foreach (string item in character.GetComponent<Inventory>().items)
            {
                if (Singleton<TMLevel>.Instance.GetTip(item))
                {
                    // Each inventory item that counts as a tip adds the character's "#tip" sheet
                    // value, so two such items with a value of 5 give 10 tips.
                    tips += Utils.ToInt(Singleton<BalanceSheet>.Instance.characterSheet[character.gameObject.name]["#tip"]);
                }
            }
            Singleton<TMLevel>.Instance.Score += tips;
            // Zero tips are not shown, while points are always shown, even when zero.
            VisualizeTip(character, tips);
            Singleton<TMLevel>.Instance.Score += points;
            VisualizePoints(character, points);
        }
    }

    private void VisualizePoints(Character c, int points)
    {
        Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.Points, points);
    }

    private void VisualizeTip(Character c, int points)
    {
        if (points > 0)
        {
            Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.Tip, points);
        }
    }

    private void ShowBubble()
    {
        // A repeat call only hides and disables the satisfaction meter.
        if (_isBubble)
        {
            if ((bool)_usable.imageBubble)
            {
                _usable.imageBubble.satisfactionMeter.gameObject.SetActive(false);
                _usable.imageBubble.satisfactionMeter.enabled = false;
            }
            return;
        }
        _bubble = GetComponent<Bubble>();
        if ((bool)_usable.imageBubble)
        {
            _usable.imageBubble.CallBubble(this, "exclamation");
        }
        else
        {
            if (_bubble == null)
            {
                _bubble = gameObject.AddComponent<Bubble>();
            }
            _bubble.AddImageBubble("exclamation");
        }
        _isBubble = true;
    }

    private void KillBubble()
    {
        _isBubble = false;
        // Any exception from closing the image bubble is swallowed, so the Bubble component is
        // still destroyed.
        try
        {
            _usable.imageBubble.CloseBubble();
        }
        catch
        {
        }
        Destroy(GetComponent<Bubble>());
    }
}
