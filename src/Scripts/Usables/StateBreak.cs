/*
 * Runs the pause between movie scenes on a usable. Setting Enabled loads the scene delay and
 * checks whether a director NPC occupies the usable's node. Update then counts time once, and
 * either ends the break automatically when there is a director, or raises an exclamation bubble
 * for the player to click. Separately, once the day has ended, it closes the bubble and disables
 * the collider. A repeating check then sends the director backstage. Servicing an ActionDirect
 * removes the bubble and sends OnTimeout.
 */
using System;
using UnityEngine;


public class StateBreak : UsableState
{
	private Usable _usable;
	private Character _director;
	private Bubble _bubble;
	private bool _isBubble;
	private bool _isGameFinished;

	private bool _manualMode;

	private MovieSetController _controller;

	private float _timeLapse;
	private float _scnesDelay;

	private bool _isEnabled;

	public bool Enabled
	{
		get
		{
			return _isEnabled;
		}
		set
		{
			if (value)
			{
				// The delay is reread on each enable and clamped to at least 10 s. For example, a
				// configured 4 becomes 10, while 15 stays 15.
				_scnesDelay = Singleton<TMLevel>.Instance.ScenesDelay;
				if (_scnesDelay < 10f)
				{
					_scnesDelay = 10f;
				}
			}
			_isEnabled = value;
			CheckDirector();
		}
	}

	/// <summary>
	/// Chooses manual mode when the node is empty. In that case _director keeps whatever value it
	/// had before.
	/// </summary>
	private void CheckDirector()
	{
		if (_usable.nodeNPC.Character != null)
		{
			_director = _usable.nodeNPC.Character;
			_manualMode = false;
		}
		else
		{
			_manualMode = true;
		}
	}

	private void Awake()
	{
		_timeLapse = 0.0f;
		_usable = GetComponent<Usable>();
		_controller = GetComponent<MovieSetController>();
		if (_controller != null)
		{
			_controller.MovieSetState = this;
			_controller.EnableHelpers(false);
			// If the day has already ended when the component wakes, a director on the node is
			// told to leave 2 s later.
			if (Singleton<TMLevel>.Instance.hasDayEnded)
			{
				CheckDirector();
				if (_director)
				{
					Utils.DelayedCall(this, 2f, delegate
					{
						_director.ForceLeave("Backstage");
					});
				}
			}
		}
		// Starts after 1 s and repeats every 2 s. Each call made after the day has ended schedules
		// another ForceLeave.
		InvokeRepeating("TryDirectorLeave", 1f, 2f);
	}

	private void Update()
	{
		// The _isGameFinished flag makes this day-end shutdown run only once.
		if (!_isGameFinished && Singleton<TMLevel>.Instance.hasDayEnded)
		{
			_isGameFinished = true;
			Usable usable = GetComponent<Usable>();
			if ((bool)usable.imageBubble)
			{
				usable.imageBubble.CloseBubble(false);
			}
			usable.GetComponent<Collider2D>().enabled = false;
		}
		if (!_isEnabled)
		{
			return;
		}
		_timeLapse += Time.deltaTime;
		// After acting, the timer is reset and _isEnabled is cleared, so each enable produces
		// exactly one bubble or break end.
		if (_timeLapse >= _scnesDelay)
		{
			if (_manualMode)
			{
				ShowBubble();
			}
			else
			{
				EndBreak();
				// Any failure while playing the tutorial is swallowed, so it cannot interrupt the
				// break that has already ended.
				try
				{
					TMInGameTutorialManager.Instance.TryPlayTutorial("Tutorial_MovieSetDirector");
				}
				catch
				{
				}
			}
			_timeLapse = 0f;
			_isEnabled = false;
		}
	}

	private void TryDirectorLeave()
	{
		if (Singleton<TMLevel>.Instance.hasDayEnded)
		{
			CheckDirector();
			if ((bool)_director)
			{
				Utils.DelayedCall(this, 2f, delegate
				{
					_director.ForceLeave("Backstage");
				});
			}
		}
	}

	private void EndBreak()
	{
		if (_usable.nodeNPC.Character != null)
		{
			ActionDirectorWait component = _usable.nodeNPC.Character.GetComponent<ActionDirectorWait>();
			if (component != null)
			{
				component.ForceTimeout();
			}
		}
		// OnTimeout is sent even when no director or ActionDirectorWait is present.
		_usable.SendFSMEvent("OnTimeout");
	}

	private void ShowBubble()
	{
		// A repeat call only hides the satisfaction meter and leaves the existing bubble in place.
		if (_isBubble)
		{
			if ((bool)_usable.imageBubble)
			{
				_usable.imageBubble.satisfactionMeter.gameObject.SetActive(false);
				_usable.imageBubble.satisfactionMeter.enabled = false;
			}
			return;
		}
		_bubble = GetComponent<Bubble>();
		if ((bool)_usable.imageBubble)
		{
			_usable.imageBubble.CallBubble(this, "exclamation");
			Utils.DelayedCall(this, 0.5f, delegate
			{
                TMInGameTutorialManager.Instance.TryPlayTutorial("Tutorial_MovieSet");
            });
        }
		else
		{
			// When the usable has no image bubble, a Bubble component is reused or added to show
			// the exclamation.
			if (_bubble == null)
			{
				_bubble = gameObject.AddComponent<Bubble>();
			}
			_bubble.AddImageBubble("exclamation");
		}
		_isBubble = true;
	}

	private void KillBubble()
	{
		_isBubble = false;
		try
		{
			_usable.imageBubble.CloseBubble();
		}
		catch
		{
		}
		Destroy(GetComponent<Bubble>());
	}

	public override void OnActionService(Action action)
	{
		if (!(action is ActionDirect))
		{
			return;
		}
		// Both the Bubble component and the image bubble are cleared before the FSM leaves this
		// state.
		if (_bubble != null)
		{
			_bubble.TryDestroyCurrentBubble();
		}
		_bubble = null;
		KillBubble();
		_usable.SendFSMEvent("OnTimeout");
	}

	public override void OnActionTimeout(Action action)
	{
	}

	public override void OnMouseUp()
	{
		// Without a bubble, a click requests the empty action. With one, only manual mode uses the
		// sheet's #onClickAction for this state id.
		if (!_isBubble)
		{
			reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
			base.OnMouseUp();
		}
		else
		{
			if (!_manualMode || !_isBubble)
			{
				return;
			}
			reActionData = Singleton<ActionManager>.Instance[Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#onClickAction"]];
			base.OnMouseUp();
		}
	}
}
