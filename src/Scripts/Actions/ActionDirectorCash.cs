using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ActionDirectorCash : Action {

    #region implemented abstract members of Action

    public override void OnComplete()
    {
        var chars = new List<Character>();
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
            int num = s.GetPoints();
            int num2 = 0;
            foreach (string text3 in c.GetComponent<Inventory>().items)
            {
                if (Singleton<TMLevel>.Instance.GetTip(text3))
                {
                    num2 += Utils.ToInt(Singleton<BalanceSheet>.Instance.characterSheet[c.gameObject.name]["#tip"]);
                }
            }
            int v = num2;
            Singleton<TMLevel>.Instance.Score += v;
            VisualizeTip(c, v);
            Singleton<TMLevel>.Instance.Score += num;
            VisualizePoints(c, num);
        }
        base.OnComplete();
    }

    private void VisualizePoints(Character c, int points)
    {
        Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.Points, points, 0);
    }
    private void VisualizeTip(Character c, int points)
    {
        if (points > 0)
        {
            Singleton<BonusManagerV2>.Instance.VisualizeBonus(c, BonusManagerV2.BonusType.Tip, points, 0);
        }
    }
    #endregion
}
