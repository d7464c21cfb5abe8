/*
 * Models one slot in a waiting line. Slots link backward through previousNode, each holds at most
 * one character in _current, and each keeps a list of characters walking toward it. Register
 * claims the slot and sends every other incoming character back to retry. Clear frees the slot and
 * calls MoveQueue, which pulls the next character forward from the slot behind, from that slot's
 * incoming list, or from the longest line of another usable with the same tag. Follower slots
 * report back through OnFollowerClear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// should be extended for usables and for trashcans
/// </summary>
[ExecuteInEditMode]
public class NodeQueue : Node
{
    /// <summary>
    /// Position counted from the front of the line, 0 at the usable. NodeUsable.Awake fills it in,
    /// and FindForeigner uses it to decide whether taking a character from another line shortens
    /// things.
    /// </summary>
    [HideInInspector] 
    public int index = 0;


    /// <summary>
    /// Next slot further back in the line; null marks the tail.
    /// </summary>
    public NodeQueue  previousNode = null;
    public NodeFollower[] followerNodes = null;

    protected Character _current = null;

    /// <summary>
    /// Characters that reserved this slot through Incoming but have not yet registered.
    /// </summary>
    protected List<Character> _incoming = new List<Character>();

    public int IncomingCount
    {
        get { return _incoming.Count; }
    }



    public virtual  void Awake()
    {
        // Links each follower back to this slot so that its Clear can call OnFollowerClear here.
        if (followerNodes != null)
        {
            foreach (NodeFollower n in followerNodes)
            {
                n.parentNode = this;
            }
        }
    }


	public override  bool Free
	{
		// Free also counts reservations, so a slot someone is walking to is not offered to a
		// second character; Empty below ignores them.
		get { return _current == null && followerNodes.Where(n=>n.Character).FirstOrDefault()==null && _incoming.Count == 0; }
	}



	public override bool Empty
	{
		get { return _current == null && followerNodes.Where (n => n.Character).FirstOrDefault ()==null; }
	}

    public Character Character
    {
        get
        {
            return _current;
        }
    }


    public override bool Clear(Character character)
    {
        // Only the occupant can clear the slot; any other character gets false and nothing
        // changes.
        if (_current != character)
        {
            return false;
        }


        _current = null;


        // Freeing a slot at once tries to pull someone forward into the gap.
        MoveQueue();

        return true;
    }

    public override bool Register(Character character)
    {
        // When the slot is taken and a previousNode exists, the newcomer is turned away to retry.
        // Only the tail slot evicts its occupant toward the Exit and admits the newcomer.
        if (_current != null)
        {
            if (previousNode)
            {
                character.MoveRetry();
                return false;
            }

            _current.ForceLeave("Exit");
        }


        _current = character;
        // The newcomer's own reservation is dropped first. Every remaining reservation is then
        // released and those characters retry, since this slot is no longer open to them.
        _incoming.Remove(_current);
        var retryQueue = new Queue<Character>(_incoming);
        _incoming.Clear();
        

        while (retryQueue.Count > 0)
        {
            Character retryChar = retryQueue.Dequeue();
            retryChar.MoveRetry();
        }

        return true;
    }


    public virtual void MoveQueue()
    {
        // Acts only when nothing occupies this slot or its followers and a slot behind exists.
        if (Empty && previousNode)
        {
            if (previousNode.Character)
            {
                previousNode.Character.MoveToNode(this);
            } else if (previousNode._incoming.Count > 0)
            {
                //see if there are incoming split between nodes who want us
                var charray = previousNode._incoming.ToArray();

                // The array copy keeps the loop intact if a MoveToNode call alters that list.
                // Every incoming character of the slot behind is sent here, not just one.
                foreach (var c in charray)
                {
                 c.MoveToNode(this);   
                }





            }

            else
            {
                //get some guy who's in a longer queue
                Character longQueueCharacter = FindForeigner(index);
                // Only when the slot behind has neither an occupant nor reservations does this
                // slot try to take the last character from a longer line, passing its own index as
                // the length to beat.
                if (longQueueCharacter)
                {
                  longQueueCharacter.MoveToNode(this);  
                }
              

            }

        }
    }

    /// <summary>
    /// Finds the longest line among NodeUsables whose usable tag matches this object's parent
    /// Usable. It returns that line's last character only when ql exceeds both 1 and lenght + 1.
    /// For example, index 0 accepts a line of 2, while index 2 needs 4. Errors are logged and give
    /// null.
    /// </summary>
    Character FindForeigner(int lenght)
    {
        Character nextCharacter = null;

        try
        {
            NodeUsable longestQueue =
                FindObjectsOfType<NodeUsable>()
                    .Where(n => n.usable.tag == GetComponentInParent<Usable>().tag && n != this)
                    .OrderByDescending(n => n.QueueLength)
                    .FirstOrDefault();

            if (longestQueue == null)
            {
                return null;
            }

            int ql = longestQueue.QueueLength;


            if (ql > 1 && ql > lenght + 1)
            {
                nextCharacter = longestQueue.LastCharacter;
            }

        }
        catch (System.Exception e)
        {

            Debug.LogWarning(e.Message + e.StackTrace);
        }

    
        return nextCharacter;

    }




    /// <summary>
    /// Reserve space in front of node for given character. Feature that may be abandoned. 
    /// </summary>
    /// <param name="character"></param>
    public void Incoming(Character character)
    {
        // Duplicates are allowed: adding the same character twice leaves two entries, and Remove
        // drops only one.
        _incoming.Add(character);
    }

    /// <summary>
    /// called when destintaion is changed when someone has not yet realized that this node is his anymore
    /// </summary>
    /// <param name="character"></param>
    public void IncomingCancel(Character character)
    {
        _incoming.Remove(character);
    }

    /// <summary>
    /// Drops the character's reservation from every NodeQueue in the scene.
    /// </summary>
    public static void GlobalIncomingCancel(Character character)
    {
        var nodequeues = FindObjectsOfType<NodeQueue>();

        foreach (var n in nodequeues)
        {
            n._incoming.Remove(character);
        }
    }

    /// <summary>
    /// all incoming have to retry because something has happened. 
    /// </summary>
	public void RetryIncoming()
	{
		// Copying before clearing means a character whose MoveRetry reserves a slot again lands in
		// the fresh list, not in the one being drained.
		var retryQueue = new Queue<Character>(_incoming);
		_incoming.Clear();


		while (retryQueue.Count > 0)
		{
			Character retryChar = retryQueue.Dequeue();
			retryChar.MoveRetry();
		}

	}


    /// <summary>
    /// Returns whether the character actually held a reservation here.
    /// </summary>
    public override bool ClearIncoming(Character character)
    {
        return _incoming.Remove(character);
    }


    /// <summary>
    /// Empty hook; NodeUsable overrides it to refill the line after a follower leaves.
    /// </summary>
    public virtual void OnFollowerClear()
    {
        
    }
}
