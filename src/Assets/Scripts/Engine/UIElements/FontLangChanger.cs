/*
 * Keeps a Text's font matched to LangManager.CurrentFont. It applies the font at Awake, applies it
 * again on each language-change event, and unsubscribes on destroy so the static event keeps no
 * listener on a destroyed object.
 */
using UnityEngine;
using UnityEngine.UI;

public class FontLangChanger : MonoBehaviour
{
    public Text text;

    private void Awake()
    {
        if (text == null)
        {
            text = this.GetComponent<Text>();
        }

        this.ChangeFont();
        LangManager.OnChangeLanguageEv += LangManager_OnChangeLanguageEv;
    }

    private void OnDestroy()
    {
        LangManager.OnChangeLanguageEv -= LangManager_OnChangeLanguageEv;
    }

    private void LangManager_OnChangeLanguageEv()
    {
        this.ChangeFont();
    }

    private void ChangeFont()
    {
        var font = Singleton<LangManager>.Instance.CurrentFont;

        if (text.font == font)
        {
            return;
        }

        text.font = font;
    }
}
