/*
 * Plays the intro menu. It shows itself, enables the skip button after buttonEnableDelay seconds,
 * and on its end or on a skip it fades out and unloads the Intro scene. The normal path is
 * OnShowComplete, then OnIntroEnd, then Fade, then Hide, then OnHideComplete, then ExitIntro.
 * ExitIntro restores the sleep timeout, clears input blocking, fires the static events and unloads
 * the scene. A skip before the show completes only sets _exitInstantly, and OnShowComplete then
 * hides at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public delegate void IntroEvent();
internal class Intro : BaseMenu
{
    /// <summary>
    /// These statics outlive the scene, so other code can read whether the intro was seen and
    /// subscribe to its end.
    /// </summary>
    public static bool WasIntroWatched;
    public static bool overlayAtStart = true;
    public static IntroEvent OnIntroWatchedEvent;
    public static IntroEvent OnIntroEndEvent;

    private Image           overlay;
    public float            buttonEnableDelay   = 6f;
    private float           buttonEnableCounter = 0f;

    private float           camSize;
    
    private bool _skipEnabled;
    private bool _notYetShown = true;
    
    public GameObject skipBtn;
    public GameObject stripeD;
    public GameObject stripeU;
    public List<GameObject> animators;
    public GameObject spriteContainer;
    public GameObject background;
    
    private bool _exitInstantly;
    private bool _exiting;
    private bool _introEnded;
    private Coroutine coroutine;

    private void Start()
    {
        overlay = GameObject.Find("blackOverlay").GetComponent<Image>();

        Singleton<LangManager>.Instance.TranslateTextObjects();

        // overlayAtStart picks a 2 second show or an instant one; the screen is kept awake until
        // ExitIntro.
        Show(overlayAtStart ? 2f : 0f);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void Update()
    {
        // Once exiting, the skip timer and Escape are no longer handled.
        if (_exiting)
            return;

        if (!_skipEnabled)
        {
            // Example: with the default 6 s delay, the button and its label become enabled on the
            // first frame after 6 s of summed deltaTime.
            if (buttonEnableCounter < buttonEnableDelay)
            {
                buttonEnableCounter += Time.deltaTime;
            }
            else
            {
                skipBtn.GetComponent<Button>().enabled = true;
                skipBtn.GetComponentInChildren<Text>().enabled = true;
                _skipEnabled = true;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SkipIntro();
        }
    }

    private void SkipIntro()
    {
        _exiting = true;
        if (coroutine != null)
            StopCoroutine(coroutine);
        
        // Before the show completes, the exit is deferred to OnShowComplete. That path never calls
        // OnIntroEnd, so the profile's introWatched flag is not set there.
        if (_notYetShown)
        {
            _exitInstantly = true;
            return;
        }
        
        OnIntroEnd();
    }

    /// <summary>
    /// Waits one frame, then hides over one second when toBlack is set; with toBlack false it only
    /// waits.
    /// </summary>
    private IEnumerator Fade(bool toBlack, float time)
    {
        Debug.Log("INTRO FADE");
        yield return null;

        if (toBlack)
            Hide(1f);
    }

    public void OnIntroEnd()
    {
        // Makes the end run once, even when both an animation event and a skip call it.
        if (_introEnded)
            return;

        WasIntroWatched = true;

        // When no profile data is loaded, only the static flag records the watch.
        if (PlayerProfile.Data != null)
        {
            PlayerProfile.Data.introWatched = true;
        }
        
        _introEnded = true;
        _skipEnabled = true;
        StartCoroutine(Fade(true, 1f));
    }

    public override void OnHideComplete()
    {
        Debug.Log("INTRO OnHideComplete");
        base.OnHideComplete();
        ExitIntro();
    }

    public override void OnShowComplete()
    {
        base.OnShowComplete();
        if (_exitInstantly)
        {
            Hide(1f);
        }
        else
        {
            _notYetShown = false;
            coroutine = StartCoroutine(Fade(false, 1f));
        }
    }

    public override void Hide(float time = 0.0f)
    {
        Debug.Log("INTRO Hide");
        base.Hide(time);
    }

    private void ExitIntro(bool wasWatched = true)
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        WasIntroWatched = wasWatched;
        
        ClearInputBlockList();

        if (OnIntroWatchedEvent != null)
        {
            OnIntroWatchedEvent();
        }

        if (OnIntroEndEvent != null)
        {
            OnIntroEndEvent();
        }

        Debug.Log("INTRO Unlaod");
        Singleton<BaseSceneManager>.Instance.UnloadLevel("Intro");
    }

    public override void OnExitButton()
    {
        Debug.Log("INTRO OnExitButton");
        SkipIntro();
    }

    protected override void OnDisable()
    {
        Debug.Log("INTRO OnDisable");
        base.OnDisable();
    }

    /// <summary>
    /// Overridden with an empty body, so calls here do nothing for the intro.
    /// </summary>
    public override void UserInputBlocker(float time = 0.25f, bool isHide = false)
    {
    }
}
