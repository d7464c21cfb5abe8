/*
 * Shows a wrapping, paged tutorial as a three-panel carousel: previous, current and next
 * HowToPlayContent panels sit in one container, and each page's sprite and localized text are
 * loaded into a HowToPlayData. Change (swipe or button) and GoTo update the index and tween the
 * container sideways. OnChangeComplete then rebinds all three panels around the new index and
 * snaps the container back to its start position. _isChanging blocks new moves from OnStart until
 * that start position is recorded, and during each tween.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class HowToPlay : TMBaseMenu {
    /// <summary>
    /// Holds one page's assets; ids are zero-based, but asset and key suffixes are one-based and
    /// two digits, so id 0 reads "01" and id 10 reads "11".
    /// </summary>
    public class HowToPlayData
    {
        public readonly int id;
        public readonly Sprite sprite;
        public readonly string text;
        public HowToPlayData(int id)
        {
            this.id = id;
            string i = (id + 1).ToString().PadLeft(2, '0');
            this.sprite = Resources.Load<Sprite>("Prefabs/HowToPlay/" + i);
            this.text = Singleton<LangManager>.Instance["gui_howToPlay" + i];
        }
        public void Dispose()
        {
            Resources.UnloadAsset(sprite);
        }
    }
    [Serializable]
    public class OnChangeEvent : UnityEvent<int>
    {
    }
    private HowToPlay.HowToPlayData _currentData;
    private HowToPlay.HowToPlayData _previousData;
    private HowToPlay.HowToPlayData _nextData;
    [SerializeField]
    private HowToPlayContent _currentContent;
    [SerializeField]
    private HowToPlayContent _previousContent;
    [SerializeField]
    private HowToPlayContent _nextContent;
    /// <summary>
    /// Ranges from 0 to _count inclusive (see Wrap), so the default _count of 10 gives 11 pages.
    /// </summary>
    private int _currentIndex;
    [SerializeField]
    private int _count = 10;
    [SerializeField]
    private GameObject _container;
    [SerializeField]
    public OnChangeEvent OnIndexChange;
    private Vector3 _startPosition;
    private float _movementValue;
    private bool _isChanging;
    private int CurrentIndex
    {
        get
        {
            return this._currentIndex;
        }
        set
        {
            if (this.OnIndexChange != null && this._currentIndex != value)
            {
                this.OnIndexChange.Invoke(value);
            }
            this._currentIndex = value;
        }
    }
    public static bool fromLevel = false;
    public override void OnStart()
    {
        base.OnStart();
        // Blocks Change and GoTo until the delayed call stores the container's resting position,
        // which OnChangeComplete restores after each slide.
        this._isChanging = true;
        Utils.DelayedCall(this, 0.75f, delegate
        {
            this._startPosition = this._container.transform.position;
            this._movementValue = Vector3.Distance(this._currentContent.transform.position, this._nextContent.transform.position);
            this._isChanging = false;
        }, true);
        this.Show(0.1f);
    }
    public override void OnShowStart()
    {
        this.CurrentIndex = 0;
        this._currentData = new HowToPlay.HowToPlayData(0);
        // The previous panel starts on the last page, _count, matching Wrap(-1).
        this._previousData = new HowToPlay.HowToPlayData(this._count);
        this._nextData = new HowToPlay.HowToPlayData(1);
        this._currentContent.Bind(this._currentData);
        this._previousContent.Bind(this._previousData);
        this._nextContent.Bind(this._nextData);
    }
    public void Change(int value)
    {
        if (this._isChanging)
        {
            return;
        }
        // No panel is rebound because the neighbours already hold pages index-1 and index+1; a
        // forward step (value > 0) slides the container to the previous panel's position, a
        // backward step to the next panel's.
        this.CurrentIndex += value;
        this.CurrentIndex = this.Wrap(this.CurrentIndex);
        this._isChanging = true;
        // "oncomplete" calls OnChangeComplete by name on this GameObject; ignoretimescale keeps
        // the slide running while the game's time scale is zero.
        iTween.MoveTo(_container, iTween.Hash(new object[]
                      {
                           "position", value > 0 ? _previousContent.transform.position : _nextContent.transform.position
                         , "time"              , 0.5f
                         , "oncomplete"        , "OnChangeComplete"
                         , "oncompletetarget"  , gameObject
                         , "ignoretimescale"   , true
        }));
        
    }
    public void GoTo(int value)
    {
        if (this._isChanging)
        {
            return;
        }
        // Direction defaults to backward; any target above the current index slides forward, even
        // when wrapping the other way would be shorter.
        int i = -1;
        if (value == this.CurrentIndex)
        {
            return;
        }
        if (value > this.CurrentIndex)
        {
            i = 1;
        }
        this.CurrentIndex = value;
        // GoTo can skip pages, so the panel on the side of travel is rebound with the target page
        // before the slide reveals it.
        HowToPlayContent targetContent = (i == 1) ? this._nextContent : this._previousContent;
        this._isChanging = true;
        targetContent.Bind(new HowToPlay.HowToPlayData(this.CurrentIndex));
        iTween.MoveTo(_container, iTween.Hash(new object[]
                      {
                           "position"          , i > 0 ? _previousContent.transform.position : _nextContent.transform.position
                         , "time"              , 0.5f
                         , "oncomplete"        , "OnChangeComplete"
                         , "oncompletetarget"  , gameObject
                         , "ignoretimescale"   , true
        }));
    }
    private void OnChangeComplete()
    {
        // Rebuilds the page and both neighbours, e.g. index 10 with _count 10 gives 9, 10 and 0;
        // snapping the container back afterwards hides the jump.
        this._currentData = new HowToPlay.HowToPlayData(this.CurrentIndex);
        this._previousData = new HowToPlay.HowToPlayData(this.Wrap(this.CurrentIndex - 1));
        this._nextData = new HowToPlay.HowToPlayData(this.Wrap(this.CurrentIndex + 1));
        this._currentContent.Bind(this._currentData);
        this._previousContent.Bind(this._previousData);
        this._nextContent.Bind(this._nextData);
        this._container.transform.position = this._startPosition;
        this._isChanging = false;
        Resources.UnloadUnusedAssets();
    }
    private int Wrap(int value)
    {
        // Any negative value maps to _count and any value above _count to 0.
        if (value < 0)
        {
            return this._count;
        }
        if (value > this._count)
        {
            return 0;
        }
        return value;
    }
    private void Update()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.touches[0];
            // A horizontal move over 10 pixels in one frame counts as a swipe, and moving left
            // goes forward; frames during a slide are dropped by Change.
            if (touch.phase == TouchPhase.Moved && Mathf.Abs(touch.deltaPosition.x) > 10f)
            {
                this.Change((touch.deltaPosition.x < 0f) ? 1 : -1);
            }
        }
        if (Input.GetKeyDown(KeyCode.Escape) && !BaseMenu._changingState)
        {
            this.OnExitButton();
        }
    }
    public void OnBackButton()
    {
        if (BaseMenu._changingState)
        {
            return;
        }
        Hide(0.1f);
        // "OnBackToGame" returns to a level that opened this menu; otherwise "OnComplete" is sent.
        if (fromLevel)
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnBackToGame");
        }
        else
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
        }
    }
    public override void OnHideComplete()
    {
        // Unloads the sprites of the three pages bound last by OnShowStart or OnChangeComplete.
        this._currentData.Dispose();
        this._nextData.Dispose();
        this._previousData.Dispose();
        Resources.UnloadUnusedAssets();
        base.OnHideComplete();
    }
    public override void OnExitButton()
    {
        this.OnBackButton();
    }
}
