/*
 * Make-up artist action. On Fire it hands itself to the object tagged TableMakeUp and disables the
 * character's collider. Each frame it then mirrors the table's state in its animation. When
 * forceLeave is set and the table is in tableRequireClient with a free NPC node, it asks the
 * ActionManager for an ActionDestroy toward Exit.
 */
using UnityEngine;

public class ActionMakeUpArtist : Action
{
    #region implemented abstract members of Action

    private Usable _makeUpTable;

    private bool _startedWorking;

    /// <summary>
    /// Set by ActionLeaveAfter.
    /// </summary>
    public bool forceLeave;

    public override void Fire()
    {
        base.Fire();
        _makeUpTable = GameObject.FindWithTag("TableMakeUp").GetComponent<Usable>();
        if (_makeUpTable != null)
        {
            _makeUpTable.OnActionFire(this);
        }
        GetComponent<Character>().collider.enabled = false;
    }

    public override void Update()
    {
        base.Update();
        if (_isFired)
        {
            // _startedWorking latches the state, so the emot changes only when the table enters or
            // leaves makeUp.
            if (!_startedWorking && _makeUpTable.GetCurrentState().id == "makeUp")
            {
                _startedWorking = true;
                aData.emot = "makeup";
            }
            if (_startedWorking && _makeUpTable.GetCurrentState().id != "makeUp")
            {
                _startedWorking = false;
                aData.emot = "make_up_sit";
            }
            if (_makeUpTable.GetCurrentState().id == "tableRequireClient" && _makeUpTable.nodeNPC.Free && forceLeave)
            {
                var ad = new ActionData();
                ad.actor = this.gameObject.name;
                ad.id = "ActionLeave";
                ad.type = "ActionDestroy";
                ad.target = "Exit";
                Singleton<ActionManager>.Instance.CreateAction(ad);
            }
        }
    }

    #endregion
}
