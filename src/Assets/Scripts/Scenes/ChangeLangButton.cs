/*
 * Passes a requested language to the shared LangManager, accepting only the first request while
 * the static flag stays set.
 */
using UnityEngine;

public class ChangeLangButton : MonoBehaviour {

    public void ChangeLanguage(string target) {
        if (blockedButtons) return;
        else blockedButtons = true;
        Singleton<LangManager>.Instance.ChangeLanguage(target);
    }
    /// <summary>
    /// Static, so one accepted request blocks every ChangeLangButton instance.
    /// </summary>
    public static bool blockedButtons = false;
}
