/*
 * Fire marks the character's target usable busy. On completion, the object's name gets a clothes
 * id appended: the text before the first underscore of a random group item for inventory item 0.
 */
using UnityEngine;

public class ActionChangeClothes : ActionSimple
{
	public override float CalculateBonusDuration()
	{
		return 1 - GetActionUsable().GetUpgradeBonusValue ();
	}

    public override void Fire()
    {
        base.Fire();

        GetComponent<Character>().GetTargetUsable().isBusy = true;
    }

    public override void OnComplete()
    {
        string _clothesId = Singleton<TMLevel>.Instance.RandomGroupItem(GetComponent<Inventory>().items[0]).Split('_')[0];
        gameObject.name += _clothesId;

        base.OnComplete();
    }
}
