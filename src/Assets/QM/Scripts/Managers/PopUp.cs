/*
 * Turns level events into pop-up panels and sounds. Start subscribes three handlers to static
 * events on TMLevel and hides the panels. Each handler then plays a sound and calls the matching
 * panel's Pop with an animation name, a text and an integer. OnChapterIntro and OnStreamingIntro
 * are not subscribed here and run only when called directly. OnDestroy removes the same three
 * subscriptions.
 */
using UnityEngine;

public class PopUp : MonoBehaviour
{
    [SerializeField]
    private BasePopUp _dayEndPopUp;
    [SerializeField]
    private BasePopUp _chapterIntroPopUp;
    [SerializeField]
    private TextPopUp _starReachedPopUp;
    [SerializeField]
    private StreamingPopUp _streamingPopUp;

    private void Start()
    {
        // The events are static and outlive this component, so each handler added here is removed
        // again in OnDestroy.
        TMLevel.OnStarAcquired += OnStarAchieved;
        TMLevel.OnDayEnd += OnDayEnd;
        TMLevel.OnIntroSkip += IntroPopUpClose;

        if (_dayEndPopUp != null)
        {
            _dayEndPopUp.gameObject.SetActive(false);
        }

        if (_chapterIntroPopUp != null)
        {
            _chapterIntroPopUp.gameObject.SetActive(false);
        }

        if (_starReachedPopUp != null)
        {
            _starReachedPopUp.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Challenge levels always show one fixed message with the value 1. Otherwise starNo 1 uses the
    /// singular text key and any other number uses the plural key. The sound name appends the
    /// number, so starNo 3 plays "OnStarAchieved3".
    /// </summary>
    public void OnStarAchieved(int starNo)
    {
        if (Singleton<TMLevel>.Instance.isChallenge)
        {
            _starReachedPopUp.Pop("ShowTextPopUp", Singleton<LangManager>.Instance["popUp_challengeStarReached"], 1);
        }
        else if (starNo == 1)
        {
            _starReachedPopUp.Pop("ShowTextPopUp", Singleton<LangManager>.Instance["popUp_starReached"], starNo);
        }
        else
        {
            _starReachedPopUp.Pop("ShowTextPopUp", Singleton<LangManager>.Instance["popUp_starsReached"], starNo);
        }

        Singleton<SoundManager>.Instance.TryPlaySound("OnStarAchieved" + starNo, 0);
    }

    public void OnDayEnd()
    {
        Singleton<SoundManager>.Instance.TryPlaySound("OnDayEnd", 0);
        // An empty text and 0 are passed because the day-end animation uses neither.
        _dayEndPopUp.Pop("DayEndAnim", string.Empty, 0);
    }

    public void OnChapterIntro(int chapterNo)
    {
        Singleton<SoundManager>.Instance.TryPlaySound("ActionSplash", 0);
        _chapterIntroPopUp.Pop("ChapterIntroAnim", string.Empty, chapterNo);
    }

    public void OnStreamingIntro(string name, float duration)
    {
        Singleton<SoundManager>.Instance.TryPlaySound("ActionSplash", 0);
        _streamingPopUp.Pop("Pop", name, 0, duration);
    }

    /// <summary>
    /// Runs when the intro is skipped and hides both intro panels, skipping any that are
    /// unassigned.
    /// </summary>
    public void IntroPopUpClose()
    {
        if (_streamingPopUp != null)
        {
            _streamingPopUp.gameObject.SetActive(false);
        }

        if (_chapterIntroPopUp != null)
        {
            _chapterIntroPopUp.gameObject.SetActive(false);
        }
    }

    public void OnDestroy()
    {
        TMLevel.OnStarAcquired -= OnStarAchieved;
        TMLevel.OnDayEnd -= OnDayEnd;
        TMLevel.OnIntroSkip -= IntroPopUpClose;
    }
}
