/*
 * Leaving phase of the theater: on Start it drains the Timer meter over three seconds, shows the
 * ExitRoom child, opens the door and sends every queued audience member away fully satisfied. Each
 * departure restarts a three-second window. When the window finally runs out, the door closes,
 * ExitRoom hides and the usable's FSM gets OnTimeout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StateTheaterLeaving : UsableState {

    private Usable _theaterInside;
    private GameObject _exitRoom;
    private float _internalCounter = 3f;

	public StateTheaterLeaving() {}

	public override void Start() {
		base.Start();
        StartCoroutine(ResetMeter());
        try {
            _exitRoom = Utils.FindChildIncludingDeactivated(transform, "ExitRoom").gameObject;
            _exitRoom.SetActive(true);
        } catch {

        }
		// The audience queue hangs off the usable tagged TheaterInside, whose node is the last in
		// line.
		_theaterInside = GameObject.FindGameObjectWithTag("TheaterInside").GetComponent<Usable>();
        OpenTheDoor();

		var lastNode = _theaterInside.nodeNPC;
		var reverseList = new List<NodeQueue>();
		var currentNode = lastNode.previousNode;
		// Walks previousNode links back from the inside node and inserts each at the front, so for
		// A and B before C the list ends as A, B, with the front of the line first.
		while (currentNode) {
			reverseList.Insert(0, currentNode);
            currentNode = currentNode.previousNode;
        }

        foreach (var node in reverseList) {
            var character = node.Character;
            if (character) {
                // Each character is released through Utils.WaitFrame, and each release restarts
                // the leave window.
                Utils.WaitFrame(this, () => {
                    var satisfaction = character.GetComponent<Satisfaction>();
                    if (satisfaction) {
                        satisfaction.SatisfactionLevel = 100;
                    }
                    character.GetComponent<Action>().Timeout();
                    _internalCounter = 3f;
                });                
            }
		}

		// The inside node's own character is released at once, outside the delayed loop.
		lastNode.Character.GetComponent<Satisfaction>().SatisfactionLevel = 100;
		lastNode.Character.GetComponent<Action>().Timeout();
	}

    private void Update()
    {
        if (_internalCounter > 0f)
        {
            _internalCounter -= Time.deltaTime;
        }
        else
        {
            Timeout();
        }
    }

    private IEnumerator ResetMeter() {
		var _counter = Utils.FindChildIncludingDeactivated(transform, "Timer").GetComponent<CutoutCounter>();
		float value = _counter.Value;
		while (value > 0) {
			// Lowers the value by one unit per three seconds from wherever it stands, so it goes
			// from 1 to 0.5 after 1.5 seconds; the last write may fall slightly below zero.
			value -= Time.deltaTime / 3f;
			_counter.Value = value;
			yield return null;
		}
	}

    private void Timeout()
    {
        CloseTheDoor();
        try
        {
            // Unity's bool test is false for a missing or destroyed object, so the child is looked
            // up again.
            if (_exitRoom == false)
            {
                _exitRoom = Utils.FindChildIncludingDeactivated(transform, "ExitRoom").gameObject;
            }
            _exitRoom.SetActive(false);
        }
        catch
        {

        }
        var usable = GetComponent<Usable>();
        usable.SendFSMEvent("OnTimeout");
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
