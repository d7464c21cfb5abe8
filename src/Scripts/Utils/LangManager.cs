/*
 * Loads localized strings from sheets into a key-to-text dictionary, switches the active language,
 * picks a font for each language and notifies listeners through a static event. Init loads the
 * English sheet set, then applies the language saved in PlayerPrefs, seeding it from the config
 * file's "lang" entry on first run. ChangeLanguage reloads the sheets named "Lang_<id>", rebuilds
 * the dictionary and raises OnChangeLanguageEv. Text components whose content starts with '#' are
 * replaced by the entry named by the rest of that text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Globalization;

public delegate void LangGenericEventHandler();
public class LangManager : BaseSheetManager<LangManager>
{
    [Serializable]
    public class LangFontBinding
    {
        public string langId;
        public Font font;
    }

    private const string LANG_PREFS_KEY = "AppLanguage";
    [SerializeField] private List<LangFontBinding> _fontBindings;
    private Dictionary<string, string> lang;
    private bool _isInit;
    [SerializeField] private Font _defaultFont;
    private Font _currentFont;
    /// <summary>
    /// Used for number formatting until ChangeLanguage sets another id.
    /// </summary>
    private string _currentLanguage = "en-US";

    public string CurrentLanguage
    {
        get { return _currentLanguage; }
    }

    public Font CurrentFont
    {
        get { return _currentFont; }
    }

    internal Font GetFont(Font font)
    {
        return font;
    }

    public static event LangGenericEventHandler OnChangeLanguageEv;
    
    /// <summary>
    /// Returns the given language node
    /// </summary>
    /// <param name="key">Key of the node, for example "welcome.text.description"</param>
    /// <returns></returns>
    public string this[string key]
    {
        get
        {
            try
            {
                // A missing key, or a null dictionary before Init, is caught and returns the key
                // with a "!" prefix, for example "!menu.play".
                return lang[key];
            }
            catch (Exception)
            {
                return "!" + key;
            }
        }
    }


    /// <summary>
    /// Returns a string-rendering of the given number in the current language's Culture format
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public string this[int key]
    {
        get
        {
            try
            {
                // "N0" groups thousands with no decimals, so 1234567 becomes "1,234,567" under
                // en-US; an unknown culture name makes GetCultureInfo throw and the plain digits
                // are returned.
                return key.ToString("N0", CultureInfo.GetCultureInfo(_currentLanguage).NumberFormat);
            }
            catch
            {
                return key.ToString();
            }
        }
    }

    private void OnDestroy()
    {
    }

    public override void Init()
    {
        if (_isInit)
        {
            return;
        }

        try
        {
            fileName = "Lang_en-US";
            Debug.Log("Lang Init");

            LoadData();
            base.Init();

            lang = new Dictionary<string, string>();
            foreach (Sheet sheet in sheets.Values)
            {
                LoadLangSheet(sheet);
            }
            _isInit = true;
            if (OnChangeLanguageEv != null)
            {
                OnChangeLanguageEv();
            }
            // On first run the config value "default" is stored as "en-US".
            if (!PlayerPrefs.HasKey(LANG_PREFS_KEY))
            {
                string configLang = Singleton<ConfigFile>.Instance["lang"];
                PlayerPrefs.SetString(LANG_PREFS_KEY, configLang == "default" ? "en-US" : configLang);
            }
            ChangeLanguage(PlayerPrefs.GetString(LANG_PREFS_KEY));
        }
        catch (ArgumentException)
        {
            // Reached when ChangeLanguage rejects the saved language because it has no sheet; the
            // saved value is replaced from config and retried, and if that language also lacks a
            // sheet, the exception leaves Init.
            string configLang = Singleton<ConfigFile>.Instance["lang"];
            PlayerPrefs.SetString(LANG_PREFS_KEY, configLang == "default" ? "en-US" : configLang);
            ChangeLanguage(PlayerPrefs.GetString(LANG_PREFS_KEY));
        }
        catch (Exception e)
        {
            Debug.LogError("LangManager couldn't initialize " + e);
        }
    }

    public void ChangeLanguage(string target)
    {
        Debug.Log("LANG " + target);

        string sheetName = "Lang_" + target;
        // The check runs before any state changes, so a rejected id leaves the font, language and
        // saved preference untouched.
        if (!CheckSheetExists(sheetName))
        {
			throw new ArgumentException("Trying to set unsupported language");
        }
	    LangFontBinding binding = _fontBindings.FirstOrDefault(f => f.langId == target);
	    if (binding != null)
	    {
	        _currentFont = binding.font;
	    }
	    else
	    {
	        // Languages without a binding use the default font.
	        _currentFont = _defaultFont;
        }

	    // fileName and the language are set before the sheets reload, and the event fires only
	    // after the dictionary is rebuilt, so listeners read the new texts.
	    fileName = sheetName;
        _currentLanguage = target;
	    PlayerPrefs.SetString(LANG_PREFS_KEY, target);

        ReloadData();
        base.Init();

        lang = new Dictionary<string, string>();
        foreach (Sheet sheet in sheets.Values)
        {
            LoadLangSheet(sheet);
        }
        _isInit = true;
        if (OnChangeLanguageEv != null)
        {
            OnChangeLanguageEv();
        }
    }


    private void LoadLangSheet(Sheet sheet)
    {
        foreach (string key in sheet.Keys)
        {
            // Column 1 holds the text, and literal "\n" sequences become real line breaks; a key
            // found in several sheets keeps the value from the last one.
            lang[key] = sheet[key][1].Replace("\\n", Environment.NewLine);
        }
    }

    public void TranslateTextObject(Text textObj)
    {
        try
        {
            if (textObj.GetComponent<TranslatingObject>())
            {
                return;
            }

            if (textObj.text.Length == 0) return;
            if (textObj.text[0] == '#')
			{
				// "#menu.play" looks up "menu.play"; an unknown key throws and the catch leaves
				// the text unchanged. The result no longer starts with '#', so a second pass skips
				// it.
				textObj.text = lang[textObj.text.Substring(1)];
			}
        }
		catch
		{
		    //silent catch
		}
    }

    public void TranslateTextObjects(GameObject root = null)
    {
        Text[] allTexts;
        if (root == null)
        {
            // Without a root, only active Text objects in the scene are found, while the root
            // branch also includes inactive children.
            allTexts = FindObjectsOfType<Text>();
        }
        else
        {
            allTexts = root.GetComponentsInChildren<Text>(true);
        }

        foreach (Text text in allTexts)
        {
            TranslateTextObject(text);
        }
    }

    [Obsolete]
    public void TranslateTextfields(GameObject root = null)
    {
        TranslateTextObjects(root);
    }

    public string GetTextOrNull(string id)
    {
        // Checking first gives null for unknown ids instead of the "!"-prefixed marker.
        if (lang.ContainsKey(id))
        {
            return this[id];
        }

        return null;
    }

    [Obsolete]
    public string GetTextOrId(string id)
    {
        return this[id];
    }

    [Obsolete]
    public string GetText(string s)
    {
        return this[s];
    }
}
