/*
 * Runs a scrolling panel of text and images, such as credits, that the user can scroll, that can
 * scroll itself at a set speed, or that can be held within bounds. OnStart measures the content,
 * can resize it from its children's preferred heights, and then marks the menu initialized. Only
 * after that does Update handle escape, bound clamping and auto-scroll each frame. Leaving by
 * escape, the back or exit button, or the end of auto-scroll all goes through BackButtonHandler.
 * It stops Update, unloads the "Credits" level once the overlay shows, and sends the UI state
 * machine to the game or on, depending on the static fromLevel flag.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ScrollingMenu : BaseMenu
{
    public Button backBtn;

    [Header("Gameobject, that has children with text or images")]
    public GameObject content;
    [Header("Invisible stretched element used to scroll properly")]
    public RectTransform scrollingElement;

    [Header("Menu moves itself with set speed")]
    public bool autoScroll;
    [Header("100 is default speed, negative is up")]
    public float autoScrollSpeed = 100;

    [Header("No scrolling beyond size")]
    public bool hasBounds;
    [Header("Requires LayoutElement in each content element")]
    public bool sizeScaleWithContent;

    [SerializeField]
    private GameObject _mouseInputBlocker;
    public bool blockInput = true;

    private RectTransform _contentRect;
    private RectTransform _maskRect;
    private ScrollRect _scrollRect;
    private ScrollRect _contentScrollRect;

    private bool _isInitialized;
    private bool _firstUpdate;
    /// <summary>
    /// Static, so every ScrollingMenu shares it and it is set from outside. When true, leaving
    /// sends the state machine "OnBackToGame" instead of "OnComplete".
    /// </summary>
    public static bool fromLevel = false;

    /// <summary>
    /// Sum of the direct children's rect heights, measured in OnStart. Auto-scroll ends once the
    /// last child's local y passes it.
    /// </summary>
    private float _height;
    private RectTransform _lastElement;

    public override void OnStart()
    {
        if (blockInput && !_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(true);

        Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);

        // The Mask is looked for on content first, then on its parent. If neither has one,
        // _maskRect stays null and the hasBounds clamping in Update has no mask size to use.
        Mask mask = content.GetComponent<Mask>();
        
        if (!mask)
            mask = content.transform.parent.GetComponent<Mask>();


        if (mask)
            _maskRect = mask.GetComponent<RectTransform>();


        _contentRect = content.GetComponent<RectTransform>();
        _scrollRect = _contentRect.GetComponent<ScrollRect>();

        if (!_scrollRect)
            _scrollRect = GetComponent<ScrollRect>();

        _contentScrollRect = content.GetComponent<ScrollRect>();

        if (_contentScrollRect == null)
            _contentScrollRect = content.GetComponentInParent<ScrollRect>();

        _height = 0;

        // Example: children of height 200, 300 and 100 give _height 600.
        foreach (Transform child in content.transform)
            _height += child.GetComponent<RectTransform>().rect.height;

        Debug.Log("height " + _height);

        // Content must have at least one child; the last one is tracked to detect the end of
        // auto-scroll.
        _lastElement = content.transform.GetChild(content.transform.childCount - 1).GetComponent<RectTransform>();

        _lastElement.transform.localPosition = Vector3.zero;

        if (sizeScaleWithContent)
        {
            var scaleContent = new System.Collections.Generic.List<Transform>();

            scaleContent.AddRange(content.GetComponentsInChildren<Image>().Select(child => child.transform));
            scaleContent.AddRange(content.GetComponentsInChildren<Text>().Select(child => child.transform));
            
            float heightOfContent = 0;

            // Every Image or Text under content, at any depth, gets its preferred height copied
            // into LayoutElement.minHeight, so each needs a LayoutElement. Example: heights 40, 60
            // and 80 under 4 direct children with spacing 10 give 180 + 3 × 10 = 210.
            foreach (Transform child in scaleContent)
            {
                float preferedHeight = child.GetComponent<ILayoutElement>().preferredHeight;
                child.GetComponent<LayoutElement>().minHeight = preferedHeight;
                heightOfContent += preferedHeight;
            }

            heightOfContent += (content.transform.childCount - 1) * content.GetComponent<VerticalLayoutGroup>().spacing;

            _contentRect.sizeDelta = new Vector2(_contentRect.sizeDelta.x, heightOfContent);
        }

        // Content starts at its origin after any resize, before scrolling begins.
        _contentRect.localPosition = Vector3.zero;

        _isInitialized = true;
        _firstUpdate = false;

        //Make movable space full size of mask
        Utils.WaitFrame(this, () =>
        {
            // This runs a frame later through Utils.WaitFrame. Anchors of 0 and 1 with zero
            // offsets make scrollingElement fill its parent.
            if (scrollingElement)
            {
                scrollingElement.anchorMax = Vector2.one;
                scrollingElement.anchorMin = Vector2.zero;

                scrollingElement.offsetMin = Vector2.zero;
                scrollingElement.offsetMax = Vector2.zero;
            }
        });

        backBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the base Update with new. Nothing runs until OnStart sets _isInitialized, and
    /// BackButtonHandler clears it, which freezes the menu while it leaves.
    /// </summary>
    public new void Update()
    {
        if (!_isInitialized)
            return;

        if (Input.GetKeyDown(KeyCode.Escape) && !_changingState)
            BackButtonHandler();

        // On the first initialized frame, leftover velocity of the content ScrollRect is cleared,
        // so scrolling starts from rest.
        if (!_firstUpdate)
        {
            _contentScrollRect.velocity = Vector2.zero;
            _firstUpdate = true;
        }

        Vector3 pos = _contentRect.localPosition;

        // Content y is held between half the mask height and the content height minus half the
        // mask height, pushed 15 units further out, and velocity heading past the bound is zeroed.
        // Example: a mask of 400 and content of 1000 give the range 200..800; y below 200 becomes
        // 185, and y above 800 becomes 815.
        if (hasBounds)
        {
            if (pos.y < _maskRect.rect.height / 2)
            {
                _contentRect.localPosition = new Vector3(pos.x, _maskRect.rect.height / 2 - 15, pos.z);

                if (_contentScrollRect.velocity.y < 0)
                    _contentScrollRect.velocity = Vector2.zero;
            }
            else
            {
                float height = _contentRect.rect.height - _maskRect.rect.height / 2;

                if (pos.y > height)
                {
                    _contentRect.localPosition = new Vector3(pos.x, height + 15, pos.z);

                    if (_contentScrollRect.velocity.y > 0)
                        _contentScrollRect.velocity = Vector2.zero;
                }
            }
        }

        if (autoScroll)
        {
            if (_lastElement.localPosition.y > _height)
            {
                OnAutoScrollEnd();
                Debug.Log(_lastElement.localPosition.y + _height);
            }

            // Velocity is reassigned on any frame it differs, so drags or deceleration can't
            // change the auto-scroll speed.
            if (_scrollRect.velocity.y != autoScrollSpeed)
                _scrollRect.velocity = new Vector2(0, autoScrollSpeed);
        }
    }

    public virtual void OnAutoScrollEnd()
    {
        BackButtonHandler();
    }

    public virtual void BackButtonHandler()
    {
        // This is cleared before the _changingState check, so Update stops even when the call then
        // returns early.
        _isInitialized = false;

        if (_changingState)
            return;

        backBtn.gameObject.SetActive(false);

        // The Credits level is unloaded in a callback that runs once the overlay is shown.
        Singleton<BaseUIManager>.Instance.OnOverlayShow(() =>
        {
            Singleton<BaseSceneManager>.Instance.UnloadLevel("Credits");
        });

        if (fromLevel)
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnBackToGame");
        }
        else
        {
            Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
            // The input blocker is turned off only on the "OnComplete" path; returning to the game
            // leaves it as it was.
            if (blockInput && _mouseInputBlocker.activeSelf)
                _mouseInputBlocker.SetActive(false);
        }
    }

    public override void OnExitButton()
    {
        BackButtonHandler();
    }
}
