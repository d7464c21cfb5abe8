/*
 * Represents one trophy tile. LoadTrophyProfiledata reads the localized texts and the cost, hides
 * the tile when the cost is not above 0, and locks or unlocks it depending on whether the
 * profile's Trophies list holds the id. ShowBuyframe passes those values and the tile itself to
 * the shared TrophyBuyFrame, which calls UnlockTrophy after a purchase. Locking and unlocking both
 * toggle the icon and refresh trophyMenu's diamond label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TrophyObject : MonoBehaviour
{
    [Space(10)]
    [Header("Trophy Object Components")]
    public Image unlockedIcon;
    public string trophyID = string.Empty;
    public TrophyBuyFrame buyFrame;
    public TrophyMenu trophyMenu;

    private string _trophyTitle;
    private string _trophyDescription;
    private string _trophyDescriptionUnlocked;
    private int _trophyCost;

    private bool _isUnlocked;

    public void ShowBuyframe()
    {
        buyFrame.ShowFrame(this, trophyID, _trophyTitle, _trophyDescription, _trophyDescriptionUnlocked, _trophyCost, _isUnlocked);
    }

    public void UnlockTrophy()
    {
        _isUnlocked = true;
        unlockedIcon.enabled = true;
        trophyMenu.Refresh();
    }

    private void LockTrophy()
    {
        _isUnlocked = false;
        unlockedIcon.enabled = false;
        trophyMenu.Refresh();
    }

    public void LoadTrophyProfiledata()
    {
        if (trophyID != string.Empty)
        {            
            //Get all the unlocked trophies
            List<string> trophies = PlayerProfile.Data.Trophies;

            _trophyTitle = Singleton<LangManager>.Instance[trophyID + "_title"];
            _trophyDescription = Singleton<LangManager>.Instance[trophyID + "_description"];
            _trophyDescriptionUnlocked = Singleton<LangManager>.Instance[trophyID + "_descriptionUnlocked"];
            // Throws when trophyID is not a key of AchievementManager.trophies, so
            // AchievementManager.Initialize must run first.
            _trophyCost = AchievementManager.Instance.trophies[trophyID].Cost;

            //Turn off gameobject if its cost is not above 0
            gameObject.SetActive(_trophyCost > 0);

            if (trophies.Contains(trophyID))
            {
                //if player owns trophy
                UnlockTrophy();
            }
            else
            {
                LockTrophy();
            }
        }
        else
        {
            Debug.LogWarning(gameObject.name + " - missing achievement ID");
        }

        // With an empty trophyID, _isUnlocked keeps its previous value and this reapplies it to
        // the icon.
        if (_isUnlocked)
        {
            unlockedIcon.enabled = true;
        }
        else
        {
            unlockedIcon.enabled = false;
        }
    }
}
