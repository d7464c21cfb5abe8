/*
 * Sends an entertainer to a table. Start creates an Entertainer component if none exists, taking
 * the table from the object named aData.text, the items from aData.item and the home tag from
 * aData.target. Update times out once the day has ended and the table has no leader. When the
 * leader has a free follower seat, Update assigns that seat and services the action.
 */
using UnityEngine;


public class ActionEntertainer : Action
{
    private Entertainer _entertainer;

    private void Start()
    {
        _entertainer = GetComponent<Entertainer>();
        if(!_entertainer)
        {
            _entertainer = gameObject.AddComponent<Entertainer>();
            _entertainer.myTable = UnityEngine.GameObject.Find(aData.text).GetComponent<Usable>();
            _entertainer.requiredItems = aData.item.Trim().Split();
			_entertainer.homeTag = aData.target;
        }
    }

    public override void Fire()
    {
        base.Fire();

        Destroy(GetComponent<Satisfaction>());
    }

    public override void Update()
    {
        base.Update();
        // Update reads _entertainer unconditionally, so Start must have run first.
        if(!_entertainer.myTable || !_entertainer.myTable.nodeNPC.Character)
        {
            if(Singleton<TMLevel>.Instance.hasDayEnded)
            {
                Timeout();
                return;
            }
        }
        Usable table = _entertainer.myTable;
        if(table && table.nodeNPC.Character)
        {
            int numSeats = table.nodeNPC.followerNodes.Length;
            int numFollowers = table.nodeNPC.Character.GetComponent<CharacterLeader>().followers.Count;

            if(numSeats == numFollowers)
            {
                return;
            }

            // The follower count picks the next seat; e.g. 3 seats and 1 follower choose seat 1.
            _entertainer.currentSeat = table.nodeNPC.followerNodes[numFollowers];
            Service();
        }
    }
}
