/*
 * Runs a horizontal strip of photo elements that wraps around. Each frame, if the last element is
 * visible on screen, the first is moved after it; otherwise, if the first is visible, the last is
 * moved before it. OnStart lays the elements out one width apart. On the first run it also builds
 * the element list, and on later runs it shifts the strip toward currentlyChosenOption. It then
 * computes the screen-centre target and starts turn, which scrolls the chosen element to it.
 * animationWait is counted down here and set by elements when they play hide animations.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

#pragma warning disable 0618

//Backend for second infinite scroll
public class ScrollingMenuInfinite : BaseMenu
{
    public Button backBtn;
    public GameObject goPhotos;

    public Camera mainCamera;

    public GameObject currentlyChosenOption;

    public string hiddenAnimation = string.Empty;
    public string shownAnimation = string.Empty;
    public string hideAnimation = string.Empty;
    public string showAnimation = string.Empty;

    public float animationWait;

    /// <summary>
    /// Speed in ScrollRect velocity units that turn uses to push the strip toward _destination.
    /// </summary>
    private float _scrollVelocity = 1500f;

    [SerializeField]
    private GameObject _mouseInputBlocker;

    private ScrollRect _scroll;
    private Transform _photos;
    /// <summary>
    /// Kept in on-screen order: SwapFirst and SwapLast rotate it so index 0 is the leftmost element
    /// and the last index the rightmost.
    /// </summary>
    protected List<RectTransform> _elements;

    /// <summary>
    /// World x at which turn stops the chosen element. It is set in OnStart.
    /// </summary>
    private float _destination;
    private bool _initialized;
    private float _elementWidth = 100;


    private void Start()
    {
    }


    /// <summary>
    /// Nothing runs until one frame after the first OnStart, when the WaitFrame callback sets
    /// _initialized.
    /// </summary>
    private void Update()
    {
        if (!_initialized)
            return;

        // animationWait drops by frame time and is held at 0, never below.
        if (animationWait > 0)
            animationWait -= Time.deltaTime;
        if (animationWait < 0)
            animationWait = 0;

        if (Input.GetKeyDown(KeyCode.Escape) && !_changingState)
            BackButtonHandler();

        // At most one element moves per frame, and SwapFirst is tried only when SwapLast moved
        // nothing.
        if (!SwapLast())
            SwapFirst();
    }

    private bool SwapFirst()
    {
        // Visibility comes from a SpriteRenderer, so every element needs one; isVisible is true
        // while any camera renders it.
        if (_elements.First().GetComponent<SpriteRenderer>().isVisible) //check if fist object is visible on the screen
        {
            RectTransform lastElement = _elements.Last();

            _elements.Remove(_elements.Last());
            _elements.Insert(0, lastElement);

            // Example: width 200 with the new second element at x 0 places the moved element at x
            // -200.
            _elements.First().localPosition = _elements[1].localPosition - new Vector3(_elementWidth, 0, 0);

            return true;
        }

        return false;
    }

    private bool SwapLast()
    {
        //check if last object is visible on the screen
        if (_elements.Last().GetComponent<SpriteRenderer>().isVisible)
        {
            _elements.Add(_elements.First());
            _elements.Remove(_elements.First());

            _elements.Last().localPosition = _elements[_elements.Count - 2].localPosition + new Vector3(_elementWidth, 0, 0);

            return true;
        }

        return false;
    }

    public override void OnStart()
    {
        if (!_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(true);

        if (!_initialized)
        {
            Utils.WaitFrame(this, () => { _initialized = true; });

            _scroll = goPhotos.GetComponent<ScrollRect>();
            _elements = new List<RectTransform>();

            foreach (RectTransform element in goPhotos.transform)
            {
                _elements.Add(element);
                // Each child starts at its own width times its sibling index, so width-200
                // children sit at 0, 200, 400 and so on. _elementWidth then comes from the first
                // child only, so equal widths are assumed.
                element.localPosition = new Vector3(element.rect.width * element.GetSiblingIndex(), 0, 0);
            }

            _elementWidth = _elements.First().rect.width;
        }
        else
        {
            int offset = 0;

            for (int i = 0; i < _elements.Count; i++)
            {
                _elements[i].localPosition = new Vector3(i * _elementWidth, 0, 0);

                if (currentlyChosenOption == _elements[i].gameObject)
                    offset = i;
            }

            // Example: 5 elements of width 200 with the chosen one at index 1 put the strip at x =
            // -200 × (5 − 1) / 2 = -400.
            goPhotos.transform.localPosition = new Vector3(-_elementWidth * (_elements.Count - offset)/2, goPhotos.transform.localPosition.y, 0);
        }

        //Convert screen coorditates to world coordinates, than calculate the offset from screen center to element
        float min = mainCamera.ScreenToWorldPoint(Vector3.zero).x;
        float max = mainCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x;

        // Example: screen edges at world x -10 and 10 give -10 + 10 − 40 = -40.
        _destination = min + (max - min) / 2 - 40; //40 is slight offset to center

        Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);

        ScrollingMenuInfiniteElement element2 =
        currentlyChosenOption.GetComponent<ScrollingMenuInfiniteElement>();

        // The preview is found by the name "Preview" plus the chosen element's name. PreviewShow
        // is played once per child of it, so a preview with no children plays nothing.
        GameObject preview =
        GameObject.Find("Preview" + currentlyChosenOption.name);

        foreach (Transform child in preview.transform)
        {
            preview.GetComponent<Animator>()
                .Play("PreviewShow");
        }

        // The coroutine runs on the chosen element and is stored there, so
        // ScrollingMenuInfiniteDrag or a later click can stop it.
        element2.movementCoroutine =
            element2.StartCoroutine(turn(currentlyChosenOption.transform));

        Show(0.1f);
    }
    public override void OnHideComplete()
    {
        base.OnHideComplete();

        OnComplete();
    }
    public override void OnComplete()
    {
        Debug.Log("On complete Scroll");
        Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
    }

    public virtual void BackButtonHandler()
    {
        Hide(0.1f);

        ScrollingMenuInfiniteElement element =
        currentlyChosenOption.GetComponent<ScrollingMenuInfiniteElement>();

        GameObject preview =
        GameObject.Find("Preview" + currentlyChosenOption.name);

        foreach (Transform child in preview.transform)
        {
            preview.GetComponent<Animator>()
                .Play("PreviewHide");
        }

        if (_mouseInputBlocker.activeSelf)
            _mouseInputBlocker.SetActive(false);
    }

    //Turn the strip, so it is centered at (max - min)/2
    public IEnumerator turn(Transform middle)
    {
        // Unrestricted movement lets the strip travel past its content bounds while it turns.
        _scroll.movementType = ScrollRect.MovementType.Unrestricted;

        float distanceToDestination = middle.position.x - _destination;

        bool sign = Mathf.Sign(distanceToDestination) == 1;

        // Velocity keeps pushing against the remaining distance until that distance reaches zero
        // or changes sign. Then the strip stops and elastic movement is restored.
        while (sign ? distanceToDestination > 0 : distanceToDestination < 0)
        {
            _scroll.velocity = new Vector2(-_scrollVelocity * Mathf.Sign(distanceToDestination), 0);

            yield return null;

            distanceToDestination = middle.position.x - _destination;
        }

        _scroll.velocity = Vector2.zero;
        _scroll.movementType = ScrollRect.MovementType.Elastic;
    }

    public override void OnExitButton()
    {
        BackButtonHandler();
    }
};
