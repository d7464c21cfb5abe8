/*
 * Tracks a run of same-type actions on a character: each repeat within the balance-sheet time
 * window adds combo points to the score and shows a bonus, while expiry or a different current
 * action removes the component and raises ComboInArowEndEv.
 */
using UnityEngine;
using System.Collections;

public class ComboInARow : MonoBehaviour
{
	public float duration;
	public int comboCount = 1;
	public System.Type currentType;

	public static event ActionEvHandler ComboInArowEv;

	public static event ActionEvHandler ComboInArowEndEv;

	public void Init(Action a)
	{
		currentType = a.GetType();
		RefreshCombo();
		// Init restarts the run at one, so the first action of a type scores nothing.
		comboCount = 1;
	}

	void Update()
	{
		duration -= Time.deltaTime;
		if (duration < 0)
			Destroy(this);
		Action a = GetComponent<Action>();
		if (a && a.GetType() != currentType)
			Destroy(this);
	}

	public void AddToCombo(Action a)
	{
		// Empty actions neither extend nor break the combo.
		if (a.GetType() == typeof(ActionEmpty))
			return;

		if (a.GetType() != currentType)
		{
			Init(a);
			return;
		}
		RefreshCombo();
		comboCount++;
		Singleton<TMLevel>.Instance.Score += CalculateCombo();
		VisualizeBonus();
	}

	void RefreshCombo()
	{
		duration = Utils.ToFloat(Singleton<BalanceSheet>.Instance.scoreBonusSheet["XInARow"]["#time"]);
	}

	void VisualizeBonus()
	{
		if (ComboInArowEv != null)
		{
			Hashtable args = new Hashtable();
			args.Add("count", comboCount);
			ComboInArowEv(this, args);
		}
		Singleton<BonusManagerV2>.Instance.VisualizeBonus(GetComponent<Character>(), BonusManagerV2.BonusType.XInARow, CalculateCombo(), comboCount);
	}

	int CalculateCombo()
	{
		// Points grow linearly: offset 10, value 5 and a count of 3 give 10 + 2 × 5 = 20.
		int points = Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["XInARow"]["#offset"]) + (comboCount - 1) * Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["XInARow"]["#value"]);
		return points;
	}

	void OnDestroy()
	{
		if (ComboInArowEndEv != null)
		{
			Hashtable args = new Hashtable();
			ComboInArowEndEv(this, args);
		}
	}
}
