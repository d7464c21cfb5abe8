/*
 * Starts as achieved and blocks the configured action when the value passed in is below param.
 */
using UnityEngine;

public class SideObjectivePointsByMood : SideObjective
{

    public SideObjectivePointsByMood() : base()
    {
        
    }

    public override void Start()
    {
        base.Start();
        sideObjectiveInfo.sideObjectiveCompleted = true;
    }


    public override bool BlockActioon(string action, string param)
    {
        // With param 5, a value of 3 is blocked and 5 is allowed.
        if (action == sideObjectiveInfo.action && Utils.ToInt(param) < Utils.ToInt(sideObjectiveInfo.param))
            return true;

        return false;      
    }
}
