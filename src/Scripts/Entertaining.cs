/*
 * Moves the entertainer to its assigned seat and adds score on arrival. It times out back to its
 * home seat when the table loses its leader. Init reads currentSeat, which ActionEntertainer sets
 * before servicing.
 */
using UnityEngine;


class ActionEntertaining : ActionSimple
{
    private bool _isEntertaining;
    private Entertainer _entertainer;
    private Character _character;

    public override void Init(ActionData aData)
    {
        base.Init(aData);
        _entertainer = GetComponent<Entertainer>();
		Object.Destroy(GetComponent<Satisfaction>());
        _character = GetComponent<Character>();
        _character.MoveToNode(_entertainer.currentSeat);
    }

    public override void Update()
    {
        base.Update();
        // Arrival is the first frame the character is not moving. The flag set below then keeps
        // the award from repeating.
        if(!_character.IsMoving && !_isEntertaining)
        {
            // The award is the Entertainer value from the score bonus sheet. It is both shown as a
            // bonus message and added to the level score.
            int points = Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["Entertainer"]["#value"]);
			Singleton<BonusManagerV2>.Instance.VisualizeBonus(_character, BonusManagerV2.BonusType.Message, 
			                                             points, "Entertainer");
            Singleton<TMLevel>.Instance.Score += points;
            if(!_entertainer.myTable.nodeNPC.Character)
            {
                Timeout();
                return;
            }
            if(!_isEntertaining)
            {
                _isEntertaining = true;
            }
        }
        if(_isEntertaining && !_entertainer.myTable.nodeNPC.Character)
        {
	        Timeout();
        }
    }

    public override void Timeout()
    {
        // The home seat is the "Slots/Node" child of the first object tagged with homeTag. The
        // move is ordered before the base Timeout runs.
        GameObject _homeSeat =
            GameObject.FindGameObjectWithTag(this._entertainer.homeTag).transform.Find("Slots/Node").gameObject;
        _character.MoveToNode(_homeSeat.GetComponent<Node>());
        base.Timeout();
    }
}
