/*
 * Adapts the require-item action for an entertainer. Before the base Fire runs, Fire removes the
 * Satisfaction component, empties the inventory, copies the entertainer's required items and tries
 * to play the entertainer tutorial. Update times out the action when the table's NPC node is empty
 * but its first follower node holds a character.
 */
using System.Linq;
using UnityEngine;

class ActionEntertainerRequireItem : ActionRequireItem
{
    private Entertainer _entertainer;
    private Usable _table;

    public override void Fire()
    {
        _entertainer = GetComponent<Entertainer>();
        Destroy(GetComponent<Satisfaction>());
        _table = _entertainer ? _entertainer.myTable : null;
        Inventory _inventory = GetComponent<Inventory>();
        if(_inventory)
        {
            _inventory.items = new System.Collections.Generic.List<string>();
        }
        if(_entertainer)
        {
            originalRequireItemList = _entertainer.requiredItems.ToList();
        }

        TMInGameTutorialManager.Instance.TryPlayTutorial("Tutorial_Entertainer");
        base.Fire();
    }

    public override void Update()
    {
        base.Update();
        if(! _entertainer)
        {
            return;
        }
        if(_table 
            && ! _table.nodeNPC.Character
            && _table.nodeNPC.followerNodes[0].Character)
        {
			Timeout();
        }
    }

    public override void Service()
    {
        base.Service();
    }
}
