/*
 * Asks whether to play the tutorial: the timeline stays stopped from Init until completion, and
 * Fire shows a yes/no choice bubble whose answers start the tutorial or jump the level to the item
 * and raise OnTutorialSkip.
 */
using UnityEngine;
using System;

public class ActionTutorialStart : Action
{
	Dialogbox _dialogBox;
	
	public ActionTutorialStart()
	{
	}

	public static event System.Action OnTutorialSkip;

	public override void Init(ActionData aData)
	{
		base.Init(aData);
		Singleton<TMLevel>.Instance.TimelineStop();
	}

	public override void OnComplete()
	{
		Singleton<TMLevel>.Instance.TimelinePlay();
		base.OnComplete();
	}

	override public void Fire()
	{
		Singleton<TMLevel>.Instance.AttachSkipButtonIfNull(false);
		base.Fire();

		// disabled satisfaction to avoid callbacks
		try
		{
			// Disabling the meter is best effort; any exception here is ignored.
			if (gameObject.GetComponent<Character>()._satisfactionMetter != null)
				gameObject.GetComponent<Character>()._satisfactionMetter.IsEnabled = false;
		}
		catch { }

		if (aData.text != string.Empty && GetComponent<Bubble>() != null)
		{
			Singleton<SoundManager>.Instance.TryPlaySound("SpeechBubbleStory", 0);
			string s = Singleton<LangManager>.Instance[aData.text];
			// When the looked-up text begins with '!', the raw text key is shown instead.
			if (s[0] == '!') s = aData.text;

			bubble = GetComponent<Bubble>().AddChoiceBubble(s );
			_dialogBox = Dialogbox.Instance();
			_dialogBox.Choice(string.Empty, OnYes, OnNo, null, false);
			_dialogBox.overrideClose = true;
		}
	}

	//Start tutorial
	public void OnYes()
	{
		// we dont need to go on anymore 
		Service();
		Tutorial.Init();
	}

	//Don't start tutorial
	public void OnNo()
	{
		Service();
		Singleton<TMLevel>.Instance.JumpTo(aData.item);

		if (OnTutorialSkip != null)
			OnTutorialSkip();
	}
}
