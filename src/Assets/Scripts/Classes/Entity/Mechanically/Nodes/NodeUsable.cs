/*
 * Front slot of a line that sits at a usable. It extends NodeQueue by registering and
 * unregistering its occupant with the usable, and it treats a busy usable as occupied. Walking
 * previousNode from here gives the line length, the tail slot and the last character, which
 * Node.Find and FindForeigner use to balance lines. After the line moves, or when the node is
 * enabled, every incoming character on all lines for usables of the same tag is told to retry.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



/// <summary>
/// node in front of usable
/// </summary>
public class NodeUsable : NodeQueue
{
	public Usable usable = null;

    /// <summary>
    /// When set, Register accepts anyone without occupying the slot.
    /// </summary>
    [SerializeField] 
    bool _isExit = false;

    public int QueueLength
    {
        get
        {
            int length = 0;

            // Counts occupied slots from the front and stops at the first empty one. For example,
            // front and second occupied, third empty and fourth occupied gives 2. A busy usable
            // makes the front count as occupied.
            for (NodeQueue node = this; node && !node.Empty; node = node.previousNode)
            {
                length++;
            }

            return length;

        }
    }


    public NodeQueue LastNode
    {
        get
        {
            NodeQueue lastNode = this;

            // Walks back to the first empty slot. If every slot is occupied, it stops on the tail
            // instead of running off to null. An occupied front with an empty second slot returns
            // the second; an empty front returns the front.
            for (; lastNode && !lastNode.Empty; lastNode = lastNode.previousNode)
            {
                if (!lastNode.previousNode)
                {
                    break;
                }     
            }

            return lastNode;

        }
    }

    public Character LastCharacter
    {
        get
        {
            NodeQueue lastNode = this;
            Character lastCharacter = lastNode.Character;

            // Follows occupied slots back from the front and returns the last occupant before a
            // slot with no character. The result is null when the front has no one.
            while (lastNode.previousNode && lastNode.previousNode.Character)
            {

                lastNode = lastNode.previousNode;
                lastCharacter = lastNode.Character;
            }

            return lastCharacter;

        }
    }




    /// <summary>
    /// A busy usable makes the slot neither Empty nor Free, even with nobody in it.
    /// </summary>
    public override bool Empty
    {
		get { return usable.isBusy == false && base.Empty; }
    }

	public override bool Free
	{
		get { return usable.isBusy == false && base.Free; }
	}





	public override bool Clear(Character character)
    {
		if (_current != character)
		{
			return false;
		}

        // The usable is released before MoveQueue can send the next character here.
        usable.UnregisterCharacter(character);
        _current = null;
        MoveQueue();

        return true;
    }



    public override bool Register(Character character)
    {
        //ignore registration when node is the exit. You don't need to wait at the exit. 
        if (_isExit)
        {
            return true;
        }

        // Unlike the base class, a taken front slot never evicts its occupant; the newcomer always
        // retries.
        if (_current != null)
        {
            character.MoveRetry();
            return false;
        }

        _current = character;
        _incoming.Remove(_current);

        // The usable learns of its occupant before the others are sent to retry.
        usable.RegisterCharacter(_current);
         var retryQueue = new Queue<Character>(_incoming);
        _incoming.Clear();

        while (retryQueue.Count > 0)
        {
            Character retryChar = retryQueue.Dequeue();
            retryChar.MoveRetry();
        }

        return true;
    }

    public override void OnFollowerClear()
    {
        base.OnFollowerClear();
        // MoveQueue is handed to Utils.WaitFrame rather than run inside the follower's Clear.
        Utils.WaitFrame(this, MoveQueue);
    }





    //init indexes
    public override void Awake()
    {
        base.Awake();

        int i = 0;
        // Numbers the chain from the front: this slot is 0, the one behind is 1, and so on, giving
        // each NodeQueue its index.
        for (NodeQueue node = this; node != null; node = node.previousNode)
        {
            node.index = i;
            i++;
        }
    }



    public override void MoveQueue()
    {
        // Inactive nodes neither pull characters forward nor wake incoming ones.
        if (gameObject.activeInHierarchy == false){
            return;
        }
        base.MoveQueue();
        // After the line moves, reservations on all lines for usables with the same tag are
        // released so those characters choose again.
        NotifyAllIncoming();
    }

    void OnEnable()
    {
        // Enabling the node sends the same notification through Utils.WaitFrame, so characters
        // reconsider now that this line is active.
        Utils.WaitFrame(this, NotifyAllIncoming);
    }

    void NotifyAllIncoming()
    {
        // Matches by usable tag, so every line of that kind of usable is reset, this one included.
        var nodeUsables = FindObjectsOfType<NodeUsable>().Where(n => n != null && n.usable != null && n.usable.tag == this.usable.tag);

        foreach (NodeUsable nu in nodeUsables)
        {
            //RetryIncoming on all nodes of the usable
            for (NodeQueue nq = nu; nq; nq = nq.previousNode)
            {
                nq.RetryIncoming();
            }
        }
    }

}
