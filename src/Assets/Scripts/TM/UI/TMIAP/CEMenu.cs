/*
 * Picks a timeline for a chosen level button and moves the UI state machine on, sending the player
 * to the purchase screen when chapter "7" is not among the purchased chapters.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Engine.TM.UI;

public abstract class CEMenu : TMBaseMenu
{
	public static bool fromLevel;

	protected static CEMenu _instance;

	public static CEMenu Instance
	{
		get
		{
			return CEMenu._instance;
		}
	}

	protected CEMenu()
	{
	}

	public virtual void OnLevelBtn(GameObject level)
	{
		if (!IAPManager.PurchasedChapters.Contains("7"))
		{
			TMUIManager.Instance.ChangeFSMState("OnIAP");
		}
		if (!level.GetComponent<Button>().IsInteractable())
		{
			return;
		}
		TMInitManager.currentLevel = level.name;
		// The level name must have a number after its first underscore: a level named "Level_12"
		// gives 12 and the Intro timeline, while "Level_13" gives Gameplay.
		if (Utils.ToInt(level.name.Split(new char[] { '_' })[1]) <= 12)
		{
			TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;
		}
		else
		{
			TMInitManager.choosenTimeline = TMLevel.TimelineType.Gameplay;
		}
		if (IAPManager.PurchasedChapters.Contains("7"))
		{
			TMUIManager.Instance.ChangeFSMState("OnLevelBtn");
		}
	}
}
