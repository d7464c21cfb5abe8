/*
 * Sends a group leader toward a brawl that is already under way. When Fire runs on a character
 * that has a CharacterLeader, it plays the brawl tutorial after half a second and reports itself
 * to its usable. StartBrawl then picks the nearest eligible ActionRequireItemBrawl on another
 * character and moves this character to the NodeBrawl that serves that enemy's target. After the
 * move, this component removes itself.
 */
using System.Linq;
using UnityEngine;

public class ActionBrawl : Action
{
    private CharacterLeader _leader;

    public override void Fire ()
    {
        base.Fire ();
        _leader = GetComponent<CharacterLeader>();
        if(_leader)
        {
            Utils.DelayedCall(this, .5f, () => TMInGameTutorialManager.Instance.TryPlayTutorial("Tutorial_BrawlOngoing"), false);
            var leaderUsable = GetActionUsable();
            if (leaderUsable)
            {
                leaderUsable.OnActionBrawl(this);
            }
        }
    }

    /// <summary>
    /// Returns the nearest brawl by straight-line distance. A brawl counts only if its action has
    /// fired, its threshold still allows brawling, it is on a different character and its usable is
    /// not destroyed. When none qualifies, it returns false and leaves closest null.
    /// </summary>
    bool SeekBrawl(out ActionRequireItemBrawl closest)
    {
        closest = null;
        var minDist = float.MaxValue;
        var brawls = FindObjectsOfType<ActionRequireItemBrawl>();
        foreach (var brawl in brawls)
        {
            if(!brawl.IsActionFired())
            {
                continue;
            }
            if(! brawl.CanBrawl())
            {
                continue;
            }
            if(brawl.GetComponent<Character>() == GetComponent<Character>())
            {
                continue;
            }
            if(brawl.GetActionUsable().GetComponent<StateDestroyed>())
            {
                // If parent is destroyed, it may be removed from consideration.
                continue;
            }
            var dist = Vector3.Distance(brawl.transform.position, transform.position);
            if(dist < minDist)
            {
                closest = brawl;
                minDist = dist;
            }
        }
        if (closest)
        {
            return true;
        }
        else
        {
            return false;
        }
    }


    public override void Timeout ()
    {
        base.Timeout ();
    }

    public void StartBrawl()
    {
        ActionRequireItemBrawl brawl = null;
        if (! SeekBrawl(out brawl))
        {
            // When no brawl is found, the component stays in place, so StartBrawl can be called
            // again.
            return;
        }
        {
            // Stops any pending Invoke of this method, so it does not run again after the move.
            CancelInvoke("StartBrawl");
            var target = GetComponent<Character>();
            var enemy = brawl.GetComponent<Character>();
            // FirstOrDefault returns null when no NodeBrawl matches the enemy's target node.
            var node = FindObjectsOfType<NodeBrawl>().FirstOrDefault(n => n.nodeUsable == enemy.GetTargetNode());
            target.MoveToNode(node);
        }
        Destroy(this);
    }

    public override void OnDestroy()
    {
        CancelInvoke("StartBrawl");
        base.OnDestroy();
    }
}
