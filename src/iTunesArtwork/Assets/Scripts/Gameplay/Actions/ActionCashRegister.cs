/*
 * Cash register action that, when it completes, settles every customer whose "actionPay" action is
 * currently fired. It first adds the upgrade tip bonuses, then for each payer, in order of usable
 * name, it scores satisfaction points and item tips, shows popups and counts the customer. A combo
 * bonus is added when two or more paid, followed by the register sound or the empty sound. Payers
 * are serviced 0.1 seconds apart, and the base completion runs after the last one. The totals go
 * into the completion payload.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

public class ActionCashRegister : Action
{
    private int _customersServed;
    /// <summary>
    /// Sum of upgrade tip bonuses and satisfaction points, used for the "tip" payload entry and
    /// zeroed once that entry is built.
    /// </summary>
    private int _cahsGained;
    private int _bonusTip;
    /// <summary>
    /// Grows by one bonus interval for each popup shown, so the register sound waits until the
    /// popups have played.
    /// </summary>
    private float _soundDelay = 0f;

    public override void Fire()
    {
        base.Fire();
        if (targetUsable.animator)
        {
            targetUsable.animator.Play("CashRegisterPlay");
        }
    }

    public override void OnComplete()
    {
        int order = 0;

        _bonusTip = 0;
        var tipsBonus = FindObjectsOfType<UpgradeBonusTips>();
        foreach(var b in tipsBonus)
        {
            _bonusTip += (int)b.GetBonus();
        }

        // Upgrade tip bonuses count toward both the score and _cahsGained, even when no customer
        // pays.
        _cahsGained += _bonusTip;

        Singleton<TMLevel>.Instance.Score += _bonusTip;

        List<Character> tipClients = new List<Character>();

        // Only pay actions that have already fired and have a usable are settled; sorting by
        // usable name fixes the order of popups and servicing.
        List<Action> payActions = FindObjectsOfType<Action>()
                                        .Where(a => a.aData.id == "actionPay" && a.GetActionUsable() != null && a.IsActionFired())
                                        .OrderBy(d => d.GetActionUsable().name)
                                        .ToList();

        foreach (Action action in payActions)
        {
            Character chara = action.GetComponent<Character>();
            Satisfaction sat = action.GetComponent<Satisfaction>();

            //Block if side objective is not completed
            if (  Singleton<TMLevel>.Instance.sideObjective.BlockActioon(GetType().FullName, sat.SatisfactionLevel.ToString()) )
                continue;

            // Calculating points
            int points = sat.GetPoints();
            Singleton<TMLevel>.Instance.Score += points;
            _cahsGained += points;
            
            // Calculaing tips
            int tips = 0;
            foreach (var i in chara.GetComponent<Inventory>().items)
            {
                if (Singleton<TMLevel>.Instance.GetTip(i))
                {
                    // Each inventory item that GetTip accepts adds the character's "#tip" value,
                    // so two such items at 5 give 10. Item tips raise the score but not
                    // _cahsGained.
                    tips += Utils.ToInt(Singleton<BalanceSheet>.Instance.characterSheet[chara.gameObject.name]["#tip"]);
                }
            }
            Singleton<TMLevel>.Instance.Score += tips;

            // Visual bonus - only if points bigger than 0
            VisualizeTip(chara, tips);
            VisualizePoints(chara, points);

            _customersServed++;
            Singleton<AchievementManager>.Instance.UpdateAchievementProgress("achi_serve_customer", 1);
            tipClients.Add(chara);
        }   

        // Cash combo
        if (tipClients.Count > 1)
        {
            // Each paying customer after the first earns one CashCombo value; three customers at
            // value 10 give 20.
            int bonus = (tipClients.Count - 1) * Singleton<BalanceSheet>.Instance.scoreBonusSheet["CashCombo"]["#value"].ToInt();
            Singleton<TMLevel>.Instance.Score += bonus;
            VisualizeCashCombo(bonus, tipClients.Count);
        }

        if (tipClients.Count >= 3)
        {
            Singleton<AchievementManager>.Instance.UpdateAchievementProgress("achi_cash_three", 1);
        }
             
        if (tipClients.Count != 0)
        {
            Singleton<BonusManagerV2>.Instance.ResetCascade();
            Usable usable = GetActionUsable();

            if (usable != null)
            {
                // The delay is the sum of the popup intervals added by the Visualize methods.
                Utils.DelayedCall(usable, _soundDelay, () =>
                {
                    usable.PlaySound("cashRegister");
                }, false);
            }
            
        }
        else
        {
            Singleton<SoundManager>.Instance.TryPlaySound("CashEmpty");
        }

        // Payers are serviced at 0, 0.1, 0.2 s and so on, and each is rechecked when its turn
        // comes, since its action may have ended in the meantime.
        while (payActions.Count != 0)
        {
            Action currentAction = payActions.First();
            payActions.RemoveAt(0);
            Utils.DelayedCall(this, 0.1f * order, () => {
                if (currentAction.IsActionFired())
                {
                    currentAction.GetComponent<Character>().ReleaseNodes();
                    currentAction.Service();
                }
            }, false);
            order++;
        }

        // The base completion, which destroys this component, is scheduled after the last payer;
        // with three payers it runs at 0.3 s.
        Utils.DelayedCall(this, 0.1f * order, () =>
        {
            base.OnComplete();            
        }, false);    
    }

    void VisualizePoints(Character c, int points)
    {
        _soundDelay += Singleton<BonusManagerV2>.Instance.bonusInterval;
        Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.Points, points);
    }

    void VisualizeTip(Character c, int points)
    {
        if (points > 0)
        {
            _soundDelay += Singleton<BonusManagerV2>.Instance.bonusInterval;
            Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.Tip, points);
        }
    }

    void VisualizeCashCombo(int points, int cCount)
    {
        _soundDelay += Singleton<BonusManagerV2>.Instance.bonusInterval;
        Singleton<BonusManagerV2>.Instance.VisualizeBonus(GetComponent<Character>(), BonusManagerV2.BonusType.CashCombo, points, cCount);
        Singleton<SoundManager>.Instance.TryPlaySound("CashCombo");
    }

    protected override void OnCompleteEvent()
    {
        base.OnCompleteEvent();
        _hash.Add("customersserved", _customersServed);
        int t = 0;
        // The reported tip is the cash above 30: 45 gives 15, and 30 or less gives 0.
        if(_cahsGained > 30)
        {
            t = _cahsGained - 30;
        }
        _hash.Add("tip", t);
        _cahsGained = 0;
    }

}
