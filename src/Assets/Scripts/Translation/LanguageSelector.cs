/*
 * Maps dropdown indices to language names in _bindings. It switches the LangManager language on
 * selection and shows the current language on start.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class LanguageSelector : MonoBehaviour {
    [SerializeField] private List<string> _bindings = new List<string>();

    /// <summary>
    /// param is a dropdown index into _bindings.
    /// </summary>
    public void ChangeLanguage(int param) {
        Singleton<LangManager>.Instance.ChangeLanguage(_bindings[param]);
    }

	// Use this for initialization
	void Start () {
        //set the default one
        GetComponent<Dropdown>().value = _bindings.IndexOf(Singleton<LangManager>.Instance.CurrentLanguage);
	}
}
