/*
 * Queue node that lets one challenger pick a fight with the character at the paired usable node.
 * Register turns the newcomer away with ForceLeave in three cases: the slot is taken, nobody
 * stands at the usable node, or that character has no active ActionRequireItemBrawl. Otherwise the
 * challenger becomes that character's follower and the brawl starts. ForceLeave undoes the link
 * and sends the challenger off.
 */
using UnityEngine;

public class NodeBrawl : NodeQueue
{
    public NodeUsable nodeUsable;

    public override bool Register(Character character)
    {
        if (_current)
        {
            character.ForceLeave();
            return false;
        }

        if (nodeUsable.Character == null)
        {
            character.ForceLeave();
            return false;
        }

        var actionBrawl = Utils.GetActiveComponent<ActionRequireItemBrawl>(nodeUsable.Character);

        if (actionBrawl == null)
        {
            character.ForceLeave();
            return false;
        }

        var charLeader = nodeUsable.Character.GetComponent<CharacterLeader>();
        if (!charLeader)
        {
            // A CharacterLeader is added on demand so the challenger can be attached as a
            // follower.
            charLeader = nodeUsable.Character.gameObject.AddComponent<CharacterLeader>();
        }
        charLeader.followers.Add(character);
        character.isFollower = true;
        character.leader = nodeUsable.Character;

        actionBrawl.StartBrawl();

        _current = character;
        return true;
    }

    public void ForceLeave()
    {
        // This does nothing when nobody is registered, so calling it twice has no further effect.
        if (_current)
        {
            var charLeader = nodeUsable.Character.GetComponent<CharacterLeader>();
            charLeader.followers.Remove(_current);
            _current.leader = null;
            _current.isFollower = false;
            _current.ForceLeave();
            _current = null;
        }
    }
}
