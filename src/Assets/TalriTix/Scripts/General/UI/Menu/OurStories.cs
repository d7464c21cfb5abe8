/*
 * Carousel of story entries with three slots, previous, current and next, each bound to an
 * OurStoriesData that loads a sprite, localized texts and a link for one index. Change and GoTo
 * tween the container toward one neighbour slot. OnChangeComplete then rebinds all three slots
 * around the new index and snaps the container back to the position recorded in OnStart.
 * _isChanging blocks new moves while a tween or the initial 0.75 s delay is running. Horizontal
 * swipes drive Change, while Escape or the back button leave the screen, and the loaded sprites
 * are disposed when the hide finishes.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

public class OurStories : TMBaseMenu
{
    public class OurStoriesData
    {
        public readonly int id;
        public readonly Sprite sprite;
        public readonly string link;
        public readonly string text;
        public readonly string header;
        public readonly string subHeader;

        public OurStoriesData(int id)
        {
            this.id = id;
            // Ids are 1-based and two digits in resource paths and language keys: id 0 gives "01"
            // and id 9 gives "10".
            string strId = (id + 1).ToString().PadLeft(2, '0');

            // Reads the Games array of the first OurStories found in the scene, so one must exist
            // and Games must hold an entry at id.
            link = new GHLinkGenerator(UnityEngine.Object.FindObjectOfType<OurStories>().Games[id]).ToString();
            sprite = Resources.Load<Sprite>("Prefabs/OurStories/" + strId);

            text = Singleton<LangManager>.Instance["gui_ourStoriesDesc" + strId];
            header = Singleton<LangManager>.Instance["gui_ourStoriesHeader" + strId];
            subHeader = Singleton<LangManager>.Instance["gui_ourStoriesSub" + strId];
        }

        public void Dispose()
        {
            Resources.UnloadAsset(sprite);
        }
    }

    [Serializable]
    public class OnChangeEvent : UnityEvent<int> { };

    [SerializeField]
    private GameObject _container;

    private OurStoriesData _currentData;
    private OurStoriesData _previousData;
    private OurStoriesData _nextData;

    [SerializeField]
    private OurStoriesContent _currentContent;
    
    [SerializeField]
    private OurStoriesContent _previousContent;
    
    [SerializeField]
    private OurStoriesContent _nextContent;

    [SerializeField]
    private int _count = 10;
    private int _currentIndex;
    private int CurrentIndex
    {
        get
        {
            return _currentIndex;
        }
        set
        {
            // OnIndexChange fires with the new value only when it differs from the stored index.
            if (OnIndexChange != null && _currentIndex != value)
            {
                OnIndexChange.Invoke(value);
            }

            _currentIndex = value;
        }
    }

    [SerializeField]
    public OnChangeEvent OnIndexChange;

	public GHLinkData[] Games;
	public GameObject[] DownloadButtons;
    
    private Vector3 _startPosition;
    private float _movementValue;
    private bool _isChanging;
    public static bool fromLevel;

    public override void OnStart()
    {
        base.OnStart();

        // Moves stay blocked until _startPosition is recorded, because OnChangeComplete snaps the
        // container back to it.
        _isChanging = true;
        Utils.DelayedCall(this, 0.75f, () =>
        {
            _startPosition = _container.transform.position;
            _movementValue = Vector3.Distance(_currentContent.transform.position, _nextContent.transform.position);
            _isChanging = false;
        }, true);

        Show(0.1f);
    }

    public override void OnShowStart()
    {
        CurrentIndex = 0;

        _currentData = new OurStoriesData(0);
        // The previous slot starts on index _count, the same value Wrap returns for -1.
        _previousData = new OurStoriesData(_count);
        _nextData = new OurStoriesData(1);

        _currentContent.Bind(_currentData);
        _previousContent.Bind(_previousData);
        _nextContent.Bind(_nextData);
    }

    public void Change(int value)
    {
        if (_isChanging)
        {
            return;
        }

        CurrentIndex += value;
        // Wrap keeps indices within 0.._count inclusive: with _count 10, 11 becomes 0 and -1
        // becomes 10.
        CurrentIndex = Wrap(CurrentIndex);

        _isChanging = true;
        // Advancing slides toward the previous slot's position and going back slides toward the
        // next slot's, over 0.5 s regardless of time scale.
        iTween.MoveTo(_container, iTween.Hash(
            "position", value > 0 ? _previousContent.transform.position : _nextContent.transform.position, 
            "time", 0.5f,
            "oncomplete", "OnChangeComplete",
            "oncompletetarget", gameObject,
            "ignoretimescale", true));
    }

    public void GoTo(int value)
    {
        if (_isChanging)
        {
            return;
        }
        
        int delta = -1;
        if (value == CurrentIndex)
        {
            return;
        }
        if (value > CurrentIndex)
        {
            delta = 1;
        }
        CurrentIndex = value;

        var content = delta == 1 ? _nextContent : _previousContent;
        _isChanging = true;
        // The arriving slot is rebound to the target first, so a jump of several items still shows
        // the target during the slide; value is not wrapped here.
        content.Bind(new OurStoriesData(CurrentIndex));
        iTween.MoveTo(_container, iTween.Hash(
            "position", delta > 0 ? _previousContent.transform.position : _nextContent.transform.position, 
            "time", 0.5f,
            "oncomplete", "OnChangeComplete",
            "oncompletetarget", gameObject,
            "ignoretimescale", true));
    }

    void OnChangeComplete()
    {
        _currentData = new OurStoriesData(CurrentIndex);
        _previousData = new OurStoriesData(Wrap(CurrentIndex - 1));
        _nextData = new OurStoriesData(Wrap(CurrentIndex + 1));

        _currentContent.Bind(_currentData);
        _previousContent.Bind(_previousData);
        _nextContent.Bind(_nextData);

        _container.transform.position = _startPosition;
        _isChanging = false;

        // Lets sprites held only by the replaced data objects be released.
        Resources.UnloadUnusedAssets();
    }

    private int Wrap(int value)
    {
        if (value < 0)
        {
            return _count;
        }

        if (value > _count)
        {
            return 0;
        }

        return value;
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.touches[0];
            if (touch.phase == TouchPhase.Moved)
            {
                // A touch moving more than 10 pixels horizontally in one frame counts as a swipe:
                // leftward advances and rightward goes back.
                if (Mathf.Abs(touch.deltaPosition.x) > 10f)
                {
                    Change(touch.deltaPosition.x < 0f ? 1 : -1);
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape) && !BaseMenu._changingState)
        {
			OnExitButton();
        }
    }

    public void OnBackButton()
    {
        if (BaseMenu._changingState) return;

        Hide(0.1f);
        
        if (fromLevel)
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnBackToGame");
        }
        else
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
    }

    public override void OnHideComplete()
    {
        // Assumes OnShowStart has already created all three data objects.
        _currentData.Dispose();
        _nextData.Dispose();
        _previousData.Dispose();

        Resources.UnloadUnusedAssets();
        
        base.OnHideComplete();
    }

    public override void OnExitButton()
    {
        OnBackButton();
    }

    public void DownloadGame()
	{
		WWW www = new WWW(_currentData.link);
		StartCoroutine(GHLinkData.GetResponse(www));
	}
}
