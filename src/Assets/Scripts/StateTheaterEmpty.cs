/*
 * Theater state that on start plays the closed-door animation and shows the Timer meter. It
 * services a ticket check only when the NPC node is occupied, first adding the cinema tutorial
 * hint to the player data.
 */
using UnityEngine;
using System;

public class StateTheaterEmpty : UsableState
{
    public override void OnActionFire(Action action)
    {
        if (!(action is ActionCheckTicket))
        {
            return;
        }

        Usable usable = GetComponent<Usable>();
        // A ticket check with no NPC waiting does nothing.
        if (usable.nodeNPC.Empty)
        {
            return;
        }

        (PlayerProfile.Data as TMPlayerData).Hints.Add("Tutorial_cinema");
        OnActionService(action);
    }

    public override void Start()
    {
        base.Start();

        CloseTheDoor ();

        InitMeter();
    }

    private void InitMeter()
    {
        CutoutCounter counter = Utils.FindChildIncludingDeactivated(transform, "Timer").GetComponent<CutoutCounter>();
        counter.gameObject.SetActive(true);
    }

	private void CloseTheDoor()
	{
		// Any failure to play the animation only logs a warning.
		try
		{
			Usable usable = GetComponent<Usable>();
		    usable.animator.Play("door_closed");
		}
		catch (Exception)
		{
			Debug.LogWarning("Animator not attached to theater usable");
		}
	}

    public void ShowTutorialHint()
    {
        try
        {
            TMInGameTutorialManager.Instance.TryPlayTutorial("Tutorial_cinema");
        }
        catch
        {

        }
    }
}
