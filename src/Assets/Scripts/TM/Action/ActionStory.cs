using UnityEngine;
using System.Collections.Generic;
using Engine.TM.UI;

/**
 * @class 		ActionStory
 * @description Overrides the update method of Action to accomodate the timeline
 * 				and common click behaviour in the story.
 * @usage		Inherited by every story-based actions.
 */
public class ActionStory : Action
{
	private float _skipCooldown = 0.200f; // This is a hack for alpha phase because double-clicks are goofing the storyboard.
	private bool _tapCDelapsed = false;
	private float _tapCD = 3.0f;
	private bool _firstBubble = true;
	private bool _bubblePending = false;

	private Queue<string> _queue;

	public override void Init (ActionData aData)
	{
		base.Init (aData);
		Singleton<TMLevel>.Instance.TimelineStop();
	}

	public override void Update()
	{
		// While paused, the skip cooldown goes back to its full 0.2 s, so a click made during the
		// pause cannot skip once play resumes.
		if (Time.timeScale == 0)
		{
			_skipCooldown = 0.200f;
			return;
		}
		
		// This is a hack for alpha phase because double-clicks are goofing the storyboard.
		if (_skipCooldown > 0 && IsActionFired())
			_skipCooldown -= Time.deltaTime;

		// After 3 s without a skip, the tap-to-continue prompt is shown once. DelayedSkip re-arms
		// this timer for each new bubble.
		if (!_tapCDelapsed)
		{
			if (_tapCD > 0)
				_tapCD -= Time.deltaTime;
			else
			{
				_tapCDelapsed = true;
				Engine.TM.UI.HUD.Instance.ShowTapToContinue();
			}
		}

		if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space) || IsTouch())
		{
			// Camera actions never skip on click. The cooldown must have run out first, and it
			// only counts down after the action has fired.
			if (!(this is ActionCamera) && _skipCooldown <= 0)
			{
				ClickHandler();
			}
		}

		base.Update();
	}

	public override void OnComplete()
    {
		Engine.TM.UI.HUD.Instance.HideTapToContinue();
		Singleton<TMLevel>.Instance.TimelinePlay();
		base.OnComplete();
    }

	public override void Fire()
	{
        try
        {
            if (gameObject.GetComponent<Character>()._satisfactionMetter != null)
                gameObject.GetComponent<Character>()._satisfactionMetter.IsEnabled = false;
        }
		catch (System.Exception)
		{
		}
		base.Fire();

		if (!GetComponent<Bubble>())
		{
			gameObject.AddComponent<Bubble>();
		}

		string text = aData.text;

		// Use split dialogue.
		if (text.StartsWith("STORY_"))
			text = Singleton<LangManager>.Instance[text];

		// A text such as "A|B|C" becomes three bubbles, one per click. An empty text leaves the
		// queue null, so the first click goes straight to Service.
		if (!string.IsNullOrEmpty(text))
		{
			_queue = new Queue<string>();

			// Split dialogues.
			string[] texts = text.Split('|');
			foreach (string t in texts)
			{
				_queue.Enqueue(t);
			}
		}

		TryShowBubble();
	}

	private bool TryShowBubble()
	{
		if (_queue == null)
			return false;

		if (_bubblePending)
			return true;

		if (_queue.Count == 0)
			return false;

		// Need this to reset text, font size, etc.
		if (!_firstBubble)
		{
			DestroyBubble();
			_bubblePending = true;
			Utils.DelayedCall(this, 0.5f, delegate()
			{
				_bubblePending = false;
				Singleton<SoundManager>.Instance.TryPlaySound("SpeechBubbleStory");
				bubble = GetComponent<Bubble>().AddTextBubble(_queue.Dequeue());
			});
		}
		else
		{
			Singleton<SoundManager>.Instance.TryPlaySound("SpeechBubbleStory");
			bubble = GetComponent<Bubble>().AddTextBubble(_queue.Dequeue());
			_firstBubble = false;
		}
		return true;
	}

	bool IsTouch()
	{
		foreach (Touch t in Input.touches)
		{
			if (t.phase == TouchPhase.Began)
			{
				return true;
			}
		}
		return false;
	}

	public override void OnDestroy()
	{
		if(_tempNode)
		{ Destroy(_tempNode);}
		base.OnDestroy();
    }

	private void ClickHandler()
	{
		Utils.DelayedCall(this, 0.100f, DelayedSkip, true);
	}

	private void DelayedSkip()
	{
		if (Time.timeScale == 0)
			return;

		// Service runs only once the queue is empty. Otherwise the prompt and both timers restart
		// for the new bubble.
		if (!TryShowBubble())
		{
			Service();
		}
		else
		{
			Engine.TM.UI.HUD.Instance.HideTapToContinue();
			_tapCDelapsed = false;
			_skipCooldown = 0.200f;
			_tapCD = 3.0f;
		}		
	}
}
