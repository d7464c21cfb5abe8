/*
 * Replaces a Text's content with the LangManager string for _key and reloads it on every language
 * change. The subscription made in Start is removed in OnDestroy.
 */
using UnityEngine;

using UnityEngine.UI;

public class TranslatingObject:MonoBehaviour {
    [SerializeField] private string _key;
    [SerializeField] private Text _text;
    // Use this for initialization
    void Start () {
        if (_text == null) {
            _text = GetComponent<Text>();
        }

        // Without an explicit key, the Text's own trimmed content becomes the key, with one
        // leading '#' removed; for example " #Title " gives "Title".
        if (string.IsNullOrEmpty(_key)) {
            _key = _text.text.Trim();

            if (_key.Length > 0 && _key[0] == '#') {
                _key = _key.Substring(1);
            }
        }

        Translate();

        LangManager.OnChangeLanguageEv += Translate;
    }

    void OnEnable() {
        if(_text) {
                    Translate();
                }
    }

    private void Translate() {
        if(_text) {
                    _text.text = Singleton<LangManager>.Instance[_key];
                }else {
                }
    }

    void OnDestroy() {
        LangManager.OnChangeLanguageEv -= Translate;
    }
}
