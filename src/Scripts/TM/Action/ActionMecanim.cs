using System;
using UnityEngine;

/**
 * @class 		ActionMecanim
 * @description  Play animation using Mecanim.
 * @usage		Story, update();
 */
public class ActionMecanim : Action
{


    public override void Fire()
    {
        var anim = gameObject.GetComponent<Animator>();
        anim.Play(aData.emot);
        OnComplete();
        
    }
}
