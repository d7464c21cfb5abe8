using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//Each ScrollingMenuInfiniteElement points towards
//other object, that is being animated when user clicks on this
//Each element has an image, that is enabled while the element is chosen
internal class ScrollingMenuInfiniteElement : MonoBehaviour
{
    /*
     * - linkedObject is being animated on click and toggled when element is considered current
     * - disablable is enabled on click and disabled when another element is chosen
     * - movementCoroutine is being dontrolled by ScrollingMenuInfiniteDrag script
     */
    ScrollingMenuInfinite _smi;

    public List<Coroutine> fadeCoroutines;

    [Header("Object being animated when clicked on this")]
    public GameObject linkedObject;

    [Header("Image enabled, when above is active")]
    public Image disablable;
    public Coroutine movementCoroutine;

    public bool IsCE = false;

    private void Start()
    {
        _smi = transform.parent.parent.GetComponent<ScrollingMenuInfinite>();

        if (fadeCoroutines == null)
        {
            fadeCoroutines = new List<Coroutine>();
        }
    }

    public void OnClick()
    {
        //Ignore clicks on the already chosen element
        if (_smi.currentlyChosenOption != null &&
            _smi.currentlyChosenOption == gameObject)
            return;

        if (_smi.currentlyChosenOption != null)
        {
            // Remove the previously chosen object as center
            GameObject previouslyCurrentlyChosenOption = _smi.currentlyChosenOption;

            ScrollingMenuInfiniteElement smi = previouslyCurrentlyChosenOption
                    .GetComponent<ScrollingMenuInfiniteElement>();

            if (smi.movementCoroutine != null)
                smi.StopCoroutine(smi.movementCoroutine);

            foreach (Coroutine fade in smi.fadeCoroutines)
            {
                if (fade != null)
                {
                    smi.StopCoroutine(fade);
                }
            }

            smi.fadeCoroutines.Clear();

            GameObject prev =
                previouslyCurrentlyChosenOption
                    .GetComponent<ScrollingMenuInfiniteElement>()
                    .linkedObject;
            //Hide scroll object from previous selection
            Animator animator = prev.GetComponent<Animator>();

            if (!animator.GetCurrentAnimatorStateInfo(0).IsName(_smi.hiddenAnimation))
            {
                animator.Play(_smi.hideAnimation);

                _smi.animationWait =
                    Utils.GetAnimationClipDuration(animator, _smi.showAnimation);

                Utils.DelayedCall(this, _smi.animationWait,
                    () => prev.SetActive(false), true);
            }

            previouslyCurrentlyChosenOption.GetComponent<ScrollingMenuInfiniteElement>().disablable.enabled =
                false;
        }

        //set this element as chosen
        _smi.currentlyChosenOption = gameObject;

        disablable.enabled = true;

        //play animation after the previous one has been hidden
        Utils.DelayedCall(this, 
            _smi.animationWait, () =>
        {
            if (_smi.currentlyChosenOption.GetComponent<ScrollingMenuInfiniteElement>() == this)
            {
                linkedObject.SetActive(true);
                linkedObject.GetComponent<Animator>().Play(_smi.showAnimation);
            }
        }, false);

        //move the menu towards selected element
        movementCoroutine = StartCoroutine(_smi.turn(transform));
    }
};
