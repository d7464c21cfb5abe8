/*
 * Shows the sprite bound to the current language id, picked on Awake and again whenever
 * LangManager raises its language-change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LangImage : MonoBehaviour
{
    [Serializable]
    public struct LangImageBinding
    {
        public string id;
        public Sprite sprite;
    }
    [SerializeField]
    private Image _image;
    [SerializeField]
    private List<LangImageBinding> _bindings = new List<LangImageBinding>();

    void Awake()
    {
        try
        {
            // First throws when no binding matches the language; here that is logged, but the
            // change handler below lets it propagate.
            _image.sprite = _bindings.First(i => i.id == Singleton<LangManager>.Instance.CurrentLanguage).sprite;
        }
        catch (Exception e)
        {
            Debug.LogError(e, this);
        }
        LangManager.OnChangeLanguageEv += LangManager_OnChangeLanguageEv;
    }

    void OnDestroy()
    {
        // Unsubscribing stops the static event from calling this component after it is destroyed.
        LangManager.OnChangeLanguageEv -= LangManager_OnChangeLanguageEv;
    }

    void LangManager_OnChangeLanguageEv()
    {
        _image.sprite = _bindings.First(i => i.id == Singleton<LangManager>.Instance.CurrentLanguage).sprite;
    }
}
