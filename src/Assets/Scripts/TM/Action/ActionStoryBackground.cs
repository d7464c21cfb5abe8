/*
 * Shows a story line as a speech bubble on the actor without stopping the timeline or taking
 * clicks, since it derives from Action rather than ActionStory. Init clears any bubble left by an
 * earlier action before the base setup. Fire hides the actor's satisfaction meter, plays the
 * bubble sound, adds the new bubble and then fires the base action.
 */
using UnityEngine;

/**
 * @class 		ActionStoryBackground
 * @description Shows a speech bubble for a story line without taking over the
 * 				timeline or the click behaviour.
 */
public class ActionStoryBackground : Action
{
    public override void Init(ActionData aData)
    {
        // Clearing the old bubble first keeps a new line from stacking on top of one still shown.
        Bubble bubb = GetComponent<Bubble>();
        if(bubb)
        {
            bubb.TryDestroyCurrentBubble(false);            
        }
        base.Init(aData);
    }

    public override void Fire()
    {
        if(Tutorial.Instance)
        {
            // While a tutorial is running, the bubble work waits one frame, but base.Fire below
            // still runs in this frame.
            Utils.WaitFrame(this, () =>
            {
                if (gameObject.GetComponent<Character>() && gameObject.GetComponent<Character>()._satisfactionMetter != null)
                    gameObject.GetComponent<Character>()._satisfactionMetter.IsEnabled = false;
                // An empty or null text, or an actor without a Bubble component, shows nothing but
                // still fires.
                if (!string.IsNullOrEmpty(aData.text) && GetComponent<Bubble>() != null)
                {
                    Singleton<SoundManager>.Instance.TryPlaySound("SpeechBubbleStory");
                    bubble = GetComponent<Bubble>().AddTextBubble(aData.text);
                }
            });
        }
        else
        {
            if (gameObject.GetComponent<Character>() && gameObject.GetComponent<Character>()._satisfactionMetter != null)
                gameObject.GetComponent<Character>()._satisfactionMetter.IsEnabled = false;
            if (!string.IsNullOrEmpty(aData.text) && GetComponent<Bubble>() != null)
            {
                Singleton<SoundManager>.Instance.TryPlaySound("SpeechBubbleStory");
                bubble = GetComponent<Bubble>().AddTextBubble(aData.text);
            }
        }
        base.Fire();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
