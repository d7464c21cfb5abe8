/*
 * Loads a localized sprite from the i18n/ path into the sibling Image, keyed by _key or else the
 * GameObject name, and reloads it on every language change.
 */
using UnityEngine;

using UnityEngine.UI;

public class TranslatingImage:MonoBehaviour {
    [SerializeField] private string _key;
    private Image _image;
    // Use this for initialization
    void Start () {
             if (_image == null) {
                 _image = GetComponent<Image>();
             }

        Translate();

        LangManager.OnChangeLanguageEv += Translate;
    }

    void OnEnable() {
        // On the first enable, OnEnable runs before Start while _image is still null, so the first
        // load waits for Start.
        if(_image) {
                    Translate();
                }
    }

    private void Translate() {
        if(_image) {
                    Singleton<IconManager>.Instance.LoadSprite(_image, "i18n/" + (string.IsNullOrEmpty(_key) ? name : _key));
				}else {
        }
    }

    void OnDestroy() {
        LangManager.OnChangeLanguageEv -= Translate;
    }
}
