/*
 * Credits screen built on the scrolling menu: it translates child text on awake, and on start
 * swaps "#key" tokens in the credits text for localized strings and keeps the screen awake until
 * hiding completes. When auto-scroll ends, it advances the credits achievement and raises
 * Finished.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
public class CreditsMenu : ScrollingMenu
{
    [SerializeField]
    protected Text _creditsText;

    public static event System.Action Finished;


    public override void Awake()
    {
        Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);
        base.Awake();
    }

    public override void OnStart()
    {
        base.OnStart();
        if (_creditsText != null)
        {
            TranlateText(_creditsText);
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public override void OnHideComplete()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        base.OnHideComplete();
    }

    private void TranlateText(Text _creditsText)
    {
        var content = _creditsText.text;
        var placeholdersList = new Dictionary<string, string>();
        // Tokens end only at spaces or newlines, so punctuation right after a "#key" becomes part
        // of the looked-up key.
        foreach (var placeholder in content.Split(new[] { '\n', ' ' }))
        {
            // The duplicate check stops Add from throwing when a token appears more than once.
            if (placeholder.StartsWith("#") && !placeholdersList.ContainsKey(placeholder))
            {
                placeholdersList.Add(placeholder, Singleton<LangManager>.Instance[placeholder.Substring(1).Trim()]);
            }
        }

        foreach (var item in placeholdersList)
        {
            content = content.Replace(item.Key, item.Value);
        }

        _creditsText.text = content;
    }

    public override void OnAutoScrollEnd()
    {
        Singleton<AchievementManager>.Instance.UpdateAchievementProgress("achi_watch_credits");
        // Finished is null when nothing has subscribed.
        if (Finished != null)
        {
            Finished();
        }

        base.OnAutoScrollEnd();
    }
}
