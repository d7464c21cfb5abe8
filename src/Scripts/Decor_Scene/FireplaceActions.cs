/*
 * The duration and completion depend on fireplace states found in the scene. Duration is tripled
 * while an unlit state exists and doubled when the ready state's id is "fireplaceWeak". Completion
 * lights an unlit fire and resets the ready state.
 */
using UnityEngine;

public class ActionFireplace : Action
{
    public override float CalculateActionDuration()
    {
        int timeMult = 1;
        if(FindObjectOfType<StateFirePlaceUnLit>())
        {
            timeMult = 3;
        }
        StateFirePlaceReady _readyState = FindObjectOfType<StateFirePlaceReady>();
        // This check runs last, so if both states exist the multiplier is 2, not 3; e.g. a base of
        // 10 gives 20.
        if(_readyState && _readyState.id == "fireplaceWeak")
	    {
            timeMult = 2;
	    }
        return base.CalculateActionDuration() * timeMult;
    }

    public override void OnComplete()
    {
        StateFirePlaceUnLit _unlit = FindObjectOfType<StateFirePlaceUnLit>();
        StateFirePlaceReady _readyState = FindObjectOfType<StateFirePlaceReady>();
        if(_unlit)
        {
            _unlit.LightTheFire();
        }
        if(_readyState)
        {
            _readyState.Reset();
        }
        base.OnComplete();
    }
}
