/*
 * Entering phase of a theater usable: the door opens on Start, and each LetIn awards score for one
 * more audience member and restarts a three-second window. When the window runs out with no LetIn,
 * the door closes and the usable's FSM gets OnTimeout.
 */
using UnityEngine;

public class StateTheaterEntering : UsableState {
	private const float _maxTimer = 3;
	int _audienceCount;
	public StateTheaterEntering() {}
    private float _internalCounter = _maxTimer;

    private Usable _usable;

	public void LetIn() {
		// Any failure, such as a node without a character, is swallowed, and the steps after it,
		// including the timer reset, are skipped.
		try{
			var audienceAction = _usable.nodeNPC.Character.GetComponent<ActionTheaterLine>();

			// Points grow with the audience already let in: with #value 10 and #offset 5, the
			// first guest earns 10, the second 15 and the third 20.
			int visualizeValue = Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["Theater"]["#value"]) + _audienceCount * Utils.ToInt(Singleton<BalanceSheet>.Instance.scoreBonusSheet["Theater"]["#offset"]);
			Singleton<BonusManagerV2>.Instance.VisualizeBonus(_usable.nodeNPC.Character, BonusManagerV2.BonusType.Points, visualizeValue, 0);

            audienceAction.Service();
			_audienceCount += 1;

            Singleton<TMLevel>.Instance.Score += visualizeValue;

            _internalCounter = _maxTimer;
		}catch{
			
		}
	}

	public override void Start() {
		base.Start();
        OpenTheDoor();
        _usable = GetComponent<Usable>();
	}

    private void Update()
    {
        if (_internalCounter > 0f)
        {
            _internalCounter -= Time.deltaTime;
        }
        else
        {
            // Timeout does not reset the counter, so it repeats on every later frame while this
            // state keeps updating.
            Timeout();
        }
    }

    private void Timeout()
    {
        CloseTheDoor();
        var usable = GetComponent<Usable>();
        usable.SendFSMEvent("OnTimeout");
    }

    public override void OnActionComplete(Action action) {
	}

	public override void OnActionFire(Action action) {
	}

	public override void OnActionService(Action action) {
	}

	public override void OnActionTimeout(Action action) {
	}

    private void OpenTheDoor()
    {
        try
        {
            var usable = GetComponent<Usable>();
            usable.animator.Play("door_open");
        }
        catch (System.Exception)
        {
            Debug.LogWarning("Animator not attached to theater usable");
        }
    }
    
    private void CloseTheDoor()
    {
        try
        {
            var usable = GetComponent<Usable>();
            usable.animator.Play("door_closed");
        }
        catch (System.Exception)
        {
            Debug.LogWarning("Animator not attached to theater usable");
        }
    }

    private void HoldTheDoor()
    {
        
    }
}
