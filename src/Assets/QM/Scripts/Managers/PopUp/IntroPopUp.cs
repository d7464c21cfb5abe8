/*
 * A pop-up variant that first loads three sprites asynchronously: a title and a number keyed by
 * the integer, plus a fixed chapter image. It shows and animates itself only after all three loads
 * have finished. Each load callback sets its own flag and calls AfterLoad, which returns early
 * until every flag is set, so the callbacks can complete in any order.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroPopUp : BasePopUp
{
    [SerializeField]
    private Image _tergetNameImage;
    [SerializeField]
    private Image _tergetNoumberImage;
    [SerializeField]
    private Image _chapterImage;

    private bool _isNumberLoaded;
    private bool _isTitleLoaded;
    private bool _isChapterLoaded;

    private const string _NAMEPREFIX = "i18n/Title_";
    private const string _NUMBERPREFIX = "i18n/";
    private const string _CHAPTERNAME = "i18n/chapter";

    public override void Pop(string animationName, string text, int param)
    {
      // Flags are cleared first so each call waits for its own three loads.
      _isNumberLoaded = false;
      _isTitleLoaded = false;
      _isChapterLoaded = false;

      // With param 3 this requests "i18n/Title_3", and the number image below requests "i18n/3".
      Singleton<IconManager>.Instance.LoadSprite(_tergetNameImage, _NAMEPREFIX + param, () => { 
                _isTitleLoaded = true;
                _tergetNameImage.SetNativeSize();
                AfterLoad(animationName, param);
        });

      Singleton<IconManager>.Instance.LoadSprite(_tergetNoumberImage, _NUMBERPREFIX + param, () => {
                _tergetNoumberImage.SetNativeSize();
                _isNumberLoaded = true;
                AfterLoad(animationName, param);
        });

      Singleton<IconManager>.Instance.LoadSprite(_chapterImage, _CHAPTERNAME, () => {
                _chapterImage.SetNativeSize();
                _isChapterLoaded = true;
                AfterLoad(animationName, param);
        });
    }

    private void AfterLoad(string animationName, int param)
    {
        // Only the last of the three callbacks gets past this check.
        if (!_isNumberLoaded || !_isTitleLoaded || !_isChapterLoaded)
        {
            return;
        }
        
        gameObject.SetActive(true);

        if (animator != null)
        {
            if (animator.parameters.Length > 0)
            {
                animator.SetInteger(animator.parameters[0].name, param);
            }

            animator.Play(animationName);
            // The pop-up stays visible three seconds longer than the clip before it is hidden.
            Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, animationName) + 3, () =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
