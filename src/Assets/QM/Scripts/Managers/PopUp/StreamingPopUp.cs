/*
 * Shows a localized image from StreamingAssets as a timed pop-up. Pop stores the animation
 * settings and starts a coroutine. The coroutine loads the image for the current language, turns
 * it into a sprite and only then calls Show. Show plays the animation, waits, plays
 * "StreamingHide" and finally deactivates the object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;

public class StreamingPopUp : BasePopUp
{
    public static string PATH;
    [SerializeField]
    private Image _image;

    private string _animationName = string.Empty;
    private string _name = string.Empty;
    private int _param;
    private float _duration;

    public void Pop(string animationName, string text, int param, float duration)
    {
        _animationName = animationName;
        _name = text;
        _param = param;
        _duration = duration;
        // Unity cannot start a coroutine on an inactive GameObject, so the object is activated
        // first.
        gameObject.SetActive(true);
        StartCoroutine(LoadImage(text));
    }

    private IEnumerator LoadImage(string name)
    {   
        name = "i18n/" + name;
        PATH = Application.streamingAssetsPath + "/Sprites/Objects/";
        // For the text "logo" and the current language L, the name becomes "i18n/logo" and then
        // "i18n/L/logo". The file loaded is PATH + "i18n/L/logo.png".
        WWW www = new WWW(PATH + name.Replace("i18n", "i18n/" + Singleton<LangManager>.Instance.CurrentLanguage) + ".png");
        yield return www;
        Texture2D tex = www.texture;
        Rect spriteRect = new Rect(0, 0, tex.width, tex.height);
        _image.sprite = Sprite.Create(tex, spriteRect, 0.5f * Vector2.one);
        Show();
    }

    private void Show()
    {
        gameObject.SetActive(true);

        if (animator != null)
        {
            // Only the first animator parameter is set, as an integer, to the value given to Pop.
            if (animator.parameters.Length > 0)
            {
                animator.SetInteger(animator.parameters[0].name, _param);
            }

            animator.Play(_animationName);
            // For a 1.5 s clip and a duration of 3, hiding starts at 4.5 s. The object is
            // deactivated once the "StreamingHide" clip's length has also passed.
            Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, _animationName) + _duration, () =>
            {
                animator.Play("StreamingHide");
                Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, "StreamingHide"), () =>
                {
                    gameObject.SetActive(false);
                });
            });
        }
    }
}
