/*
 * On completion, services every fired action in the scene whose data id is "actionRequirePhoto",
 * then completes itself. OnActionFire does nothing, and the Visualize helpers only log.
 */
using UnityEngine;
using System.Linq;

public class ActionTakePhoto : Action
{
    public override void OnActionFire()
    {
        
    }
    public override void OnComplete()
    {
        foreach(Action _act in Object.FindObjectsOfType<Action>().Where(a => a.aData.id == "actionRequirePhoto"))
            {
                if(_act.IsActionFired())
                {
                    _act.Service();
                }
            }
        base.OnComplete();
    }
	private void VisualizePoints(int points)
    {
        Debug.Log("Got "+points+" Points");
    }
    
    private void VisualizeCombo(int cCount)
    {
        // The combo bonus is the count minus one times the CashCombo sheet value; e.g. 3 with a
        // value of 50 logs 100 points.
        Debug.Log("Combo "+cCount+"x "+((cCount - 1) * Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["CashCombo"]["#value"]))+" Points");
    }
    
    private void VisualizeChoiceBonus(int points)
    {
        Debug.Log("Choice Bonus +"+points);
    }
}
