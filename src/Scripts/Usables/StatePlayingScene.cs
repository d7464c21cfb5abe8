/*
 * Plays the level's current movie scene. Start counts the scene as played and hides the
 * spotlights; if a director is present, it also shows a shout bubble for 2 s. After 0.2 s, Update
 * advances a clock and hands each due timeline event to the ActionAct whose object name matches.
 * When the events run out it waits 7 s, then either ends the scene automatically with a director
 * or shows a bubble the player must click. A timed-out director quote fails the scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StatePlayingScene : StateWorking
{
	private Usable _usable;
	private MovieSetController _controller;
	private Character _director;

	private MovieScene _movieScene;
	private bool _isPlaying;
	private float _timeLapse;
	private MovieSceneData _currentTimelineEvent;
	private List<ActionAct> _actors;
	private Bubble _bubble;
	private bool _isBubble;
	private bool _manualMode;

    public override void Start()
    {
        base.Start();
        // Achievement progress is counted each time this state starts.
        Singleton<AchievementManager>.Instance.UpdateAchievementProgress("achi_movie_scenes");
        _usable = GetComponent<Usable>();
        _controller = GetComponent<MovieSetController>();
        CheckDirector();

        _movieScene = Singleton<TMLevel>.Instance.MovieSet.CurrentScene;
        _currentTimelineEvent = _movieScene.NextTimelineEvent;
        // Actors are captured once here, so ActionAct objects that appear later never receive
        // lines.
        _actors = new List<ActionAct>(FindObjectsOfType<ActionAct>());

        TryStartingScene(0.2f);

        if (_controller != null)
        {
            _controller.HideSpotlights();
        }

        if (_director != null)
        {
            string currDirAnim = string.Empty;
            // One frame later, the director's current emote is saved and replaced with "shout",
            // then restored after 2 s.
            Utils.WaitFrame(this, delegate
            {
                Action dirAction = Utils.GetActiveComponent<Action>(_director);
                if (dirAction != null)
                {
                    currDirAnim = dirAction.aData.emot;
                    dirAction.aData.emot = "shout";
                }
                // The bubble is looked up on this object first, and is added to the director only
                // if that lookup finds none.
                Bubble bubble = GetComponent<Bubble>();
                if (!bubble)
                {
                    bubble = _director.gameObject.AddComponent<Bubble>();
                }
                bubble.AddTextBubble(Singleton<LangManager>.Instance["scene_directorAction"]);
                Utils.DelayedCall(this, 2f, delegate
                {
                    if (dirAction != null)
                    {
                        dirAction.aData.emot = currDirAnim;
                    }
                    if (!bubble)
                        bubble = _director.gameObject.AddComponent<Bubble>();
                    bubble.TryDestroyCurrentBubble(true);
                });
            });
        }
    }

    private void TryStartingScene(float delay = 0.2f)
    {
        Utils.DelayedCall(this, delay, delegate
        {
            _isPlaying = true;
            _timeLapse = 0f;
            if (_controller != null)
            {
                _controller.InvokeDirectorEvent();
            }
        });
        // ScenesPlayed is incremented at once, before the delayed start, so the score at scene end
        // already counts this scene.
        if (_controller != null)
        {
            _controller.ScenesPlayed++;
        }
    }

    private void TryEndScene()
	{
		OnCompleteEvent();
		if (_director != null)
		{
			ActionDirectorWait component = _director.GetComponent<ActionDirectorWait>();
			if ((bool)_controller)
			{
				// On the third scene, for example, ScenesPlayed is 3, so the score rises by 30.
				// The message key is "scenesPlayed_3", or "scenesPlayed_Final" when 3 equals
				// ScenesToPlay.
				Singleton<TMLevel>.Instance.Score += _controller.ScenesPlayed * 10;
				if (_controller.ScenesPlayed == _controller.ScenesToPlay)
				{
					Singleton<BonusManagerV2>.Instance.VisualizeBonus(gameObject, BonusManagerV2.BonusType.Message, _controller.ScenesPlayed * 10, "scenesPlayed_Final");
				}
				else
				{
					Singleton<BonusManagerV2>.Instance.VisualizeBonus(gameObject, BonusManagerV2.BonusType.Message, _controller.ScenesPlayed * 10, "scenesPlayed_" + _controller.ScenesPlayed);
				}
			}
			// With a director, no FSM event is sent here; only the director's ActionDirectorWait
			// is forced to time out.
			if (component != null)
			{
				component.ForceTimeout();
			}
		}
		else
		{
			// Without a director, fail events fire and actors are dismissed, yet the scene score
			// is still added before OnTimeout.
			if (_controller != null)
			{
				_controller.InvokeFailEvents();
				_controller.DismissActors();
				Singleton<TMLevel>.Instance.Score += _controller.ScenesPlayed * 10;
				if (_controller.ScenesPlayed == _controller.ScenesToPlay)
				{
					Singleton<BonusManagerV2>.Instance.VisualizeBonus(gameObject, BonusManagerV2.BonusType.Message, _controller.ScenesPlayed * 10, "scenesPlayed_Final");
				}
				else
				{
					Singleton<BonusManagerV2>.Instance.VisualizeBonus(gameObject, BonusManagerV2.BonusType.Message, _controller.ScenesPlayed * 10, "scenesPlayed_" + _controller.ScenesPlayed);
				}
			}
			_usable.SendFSMEvent("OnTimeout");
		}
	}

	private void Update()
	{
		if (!_isPlaying)
		{
			return;
		}
		if (_currentTimelineEvent == null)
		{
			// _isPlaying is cleared first, so the 7 s end-of-scene call is scheduled only once.
			_isPlaying = false;
            Utils.DelayedCall(this, 7f, delegate
			{
				if (_manualMode)
				{
					ShowBubble();
				}
				else
				{
					foreach (ActionAct actor in _actors)
					{
						actor.CloseBubble();
					}

                    TryEndScene();
                }
            });
			return;
		}
		_timeLapse += Time.deltaTime;
		// At most one event is handled per frame, even when several time stamps have passed.
		if (_timeLapse >= _currentTimelineEvent.TimeStamp)
		{
			HandleTimelineEvent();
		}
	}

	private void HandleTimelineEvent()
	{
        foreach (ActionAct actor2 in _actors)
        {
            actor2.CloseBubble();
        }
        // Character is split on '%'. The first part is the name, and the optional second part
        // names a group whose random item, cut at '_', is appended. For example, "A%G" with item
        // "x_1" gives "Ax".
        string[] array = _currentTimelineEvent.Character.Split(new char[1] { '%' }, System.StringSplitOptions.RemoveEmptyEntries);
		string actorName = string.Empty;
		actorName += array[0];
		try
		{
			// Without a second part the indexing throws, and the catch leaves only the first part
			// as the name.
			actorName += Singleton<TMLevel>.Instance.RandomGroupItem(array[1]).Split(new char[1] { '_' })[0];
		}
		catch
		{
		}
        // If no actor matches, the line is skipped, but the timeline still advances.
        ActionAct actor = _actors.Where((ActionAct a) => a.gameObject.name == actorName)?.FirstOrDefault();

        if (actor)
        {
            actor.PlayLine(_currentTimelineEvent);
        }
        _currentTimelineEvent = _movieScene.NextTimelineEvent;
	}

	private void ShowBubble()
	{
		foreach (ActionAct actor in _actors)
		{
			actor.CloseBubble();
		}
		// A repeat call only hides the satisfaction meter.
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
		}
		else
		{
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

    public override void OnMouseUp()
    {
        // Only in manual mode with a bubble showing does a click take the sheet's #onClickAction
        // for this state id.
        if (!_manualMode || !_isBubble)
        {
            reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
            base.OnMouseUp();
            return;
        }

        string actionId = Singleton<BalanceSheet>.Instance.usableStateSheet[id]["#onClickAction"];
        reActionData = Singleton<ActionManager>.Instance[actionId];
        base.OnMouseUp();
    }

    public override void OnActionService(Action action)
	{
		// Servicing the director action clears both bubbles, then ends the scene through the same
		// path used by the automatic ending.
		if (action is ActionDirect)
		{
            if (_bubble != null)
			{
				_bubble.TryDestroyCurrentBubble();
			}
			_bubble = null;
			KillBubble();
			TryEndScene();
		}
	}

	public override void OnActionTimeout(Action action)
	{
		// The bool check also rejects a destroyed action component. A quote timeout dismisses the
		// actors and leaves without adding score.
		if (action is ActionDirectorQuote && (bool)action)
		{
			if (_controller != null)
			{
				_controller.InvokeFailEvents();
				_controller.DismissActors();
			}
			_usable.SendFSMEvent("OnTimeout");
		}
	}
}
