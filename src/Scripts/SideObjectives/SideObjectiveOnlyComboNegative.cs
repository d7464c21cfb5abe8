/*
 * Starts as achieved and fails when a table-cleaning or item-delivery combo ends with a count of
 * exactly one.
 */
using UnityEngine;
using System.Collections;

public class SideObjectiveOnlyComboNegative : SideObjective 
{

    public SideObjectiveOnlyComboNegative()
        : base()
    {

    }

    public override void Start()
    {
        base.Start();
        sideObjectiveInfo.sideObjectiveCompleted = true;
    }

    protected override void Init()
    {
        if (_isInit)
            return;

        base.Init();
        ComboInARow.ComboInArowEndEv += ComboInARow_ComboInArowEndEv;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        ComboInARow.ComboInArowEndEv -= ComboInARow_ComboInArowEndEv;
    }

    void ComboInARow_ComboInArowEndEv(object sender, Hashtable args)
    {
        ComboInARow combo = sender as ComboInARow;
        // Combos of any other action type are ignored.
        if (combo.currentType == typeof(ActionCleanTable) || combo.currentType == typeof(ActionDeliverItem))
        {
            if (combo.comboCount == 1)
                Fail();
        }
    }
}
