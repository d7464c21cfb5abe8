/*
 * Sends a character away and destroys it. Init releases its nodes, removes every other Action and
 * any child PlayMakerFSM object, hides the satisfaction meter and walks to the target. A leader
 * makes its followers leave one frame later. Fire destroys the object next frame, or after 5
 * seconds for a leader. OnComplete destroys it at once.
 */
using System;
using UnityEngine;

public class ActionDestroy : Action
{
    public override void Init(ActionData aData)
    {
        Character npc = GetComponent<Character>();
        npc.ReleaseNodes();

        // Only this Action is kept, so none of the others run again.
        foreach (Action _act in GetComponents<Action>())
        {
            if(_act != this)
                Destroy(_act);
        }

        PlayMakerFSM _fsm = GetComponentInChildren<PlayMakerFSM>();
        if(_fsm)
        {
            Destroy(_fsm.gameObject);
        }

        base.Init(aData);
        if(GetComponent<CharacterLeader>() != null)
        {
            Utils.WaitFrame(this, () =>
                {
                    GetComponent<CharacterLeader>().ForceFollowersLeave();
                });
        }
        Satisfaction satisfaction = GetComponent<Satisfaction>();
        if(satisfaction != null)
        {
            satisfaction.HideMeter();
        }
        this.enabled = true;
        GotoTarget();
    }

    public override void Fire()
    {
        if(GetComponent<CharacterLeader>() == null)
        {
            Utils.WaitFrame(this, () =>
                    {
                        Destroy(gameObject);
                    });
        }
        else
        {
            Utils.DelayedCall(this, 5f, () =>
                {
                    Destroy(gameObject);
                });
        }

        base.Fire();
    }
    /// <summary>
    /// The empty override skips the base OnInit behaviour.
    /// </summary>
    public override void OnInit()
    {
        // do nothing
    }
    public override void OnComplete()
    {
        Destroy(gameObject);
    }
}
