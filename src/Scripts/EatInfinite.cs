/*
 * Times out when the level's day ends. It subscribes on Start and unsubscribes on destroy.
 */
using UnityEngine;


class ActionEatInfinite : ActionSimple
{
    private void Start()
    {
		TMLevel.OnDayEnd += new TMLevelGenericEvHandler(Timeout);
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
		TMLevel.OnDayEnd -= new TMLevelGenericEvHandler(Timeout);
    }
}
