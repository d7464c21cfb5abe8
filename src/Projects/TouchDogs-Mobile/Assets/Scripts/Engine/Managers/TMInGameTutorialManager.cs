/*
 * Plays in-game tutorial popups by name, each at most once, only while the profile's tutorial flag
 * is set, and records played names in the profile's shared hint list. The first enabled instance
 * becomes Instance, and later duplicates destroy their game object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class TMInGameTutorialManager : MonoBehaviour
{
    public static TMInGameTutorialManager Instance;
    public static bool isHintOn;

    public List<TMInGameTutorialPopUp> popups = new List<TMInGameTutorialPopUp>();

    private List<string> Hints
    {
        get
        {
            return (PlayerProfile.Data as TMPlayerData).Hints;
        }
    }

    void OnEnable()
    {
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(this.gameObject);

        isHintOn = false;
    }

    public bool TryPlayTutorial(string name)
    {
        if (!PlayerProfile.Data.tutorial)
            return false;

        if (name != string.Empty && Hints.Contains(name))
            return false;

        var popup = popups.Where(p => p.name == name).FirstOrDefault();
        if (!popup)
            return false;

        // Recording the name before showing makes later calls with it return false.
        Hints.Add(name);
        popup.Show();
        return true;
    }

}
