/*
 * When this action completes, it scores each distinct character that owns an ActionAct in the
 * scene. For each one, the tips are added to TMLevel.Score first and then the satisfaction points,
 * and both are shown as bonuses.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ActionDirectorCash : Action {

    #region implemented abstract members of Action

    public override void OnComplete()
    {
        var chars = new List<Character>();
        // Sorting by action data id fixes the order in which characters are scored and shown. The
        // Contains check keeps a character with several acts from being scored twice.
        var acts = GameObject.FindObjectsOfType<ActionAct>().OrderBy(a => a.aData.id).ToList();
        foreach (var act in acts)
        {
            var c = act.GetComponent<Character>();
            if (!chars.Contains(c))
            {
                chars.Add(c);
            }
        }
        foreach (var c in chars)
        {
            var s = c.GetComponent<Satisfaction>();
            int points = s.GetPoints();
            int tips = 0;
            // Each inventory item that GetTip accepts adds the character's "#tip" value from the
            // balance sheet. For example, two tip items with a tip value of 5 give 10.
            foreach (string item in c.GetComponent<Inventory>().items)
            {
                if (Singleton<TMLevel>.Instance.GetTip(item))
                {
                    tips += Utils.ToInt(Singleton<BalanceSheet>.Instance.characterSheet[c.gameObject.name]["#tip"]);
                }
            }
            Singleton<TMLevel>.Instance.Score += tips;
            VisualizeTip(c, tips);
            Singleton<TMLevel>.Instance.Score += points;
            VisualizePoints(c, points);
        }
        base.OnComplete();
    }

    private void VisualizePoints(Character c, int points)
    {
        Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.Points, points, 0);
    }
    /// <summary>
    /// Tip bonuses are shown only when they are positive, while points are always shown, even when
    /// they are zero.
    /// </summary>
    private void VisualizeTip(Character c, int points)
    {
        if (points > 0)
        {
            Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.Tip, points, 0);
        }
    }
    #endregion
}
