/*
 * Tutorial pop-up that leaves only its own button clickable. It disables every other UI Button and
 * the colliders of all Upgradables, and blocks usables through the base only when _disableUsables
 * is set. EnableObjects reverses each of these steps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TMButtonPopUp : TMInGameTutorialPopUp
{
    public Button button;

    private List<Button> _buttons = new List<Button>();

    [SerializeField]
    private bool _disableUsables = false;

    protected override void DisableObjects()
    {
        // The list is cleared first, so only the buttons disabled in this call are turned back on
        // later.
        _buttons.Clear();
        foreach (var butt in FindObjectsOfType<Button>())
        {
            if (butt != button)
            {
                _buttons.Add(butt);
                butt.interactable = false;
            }
        }
        foreach (var upgradable in FindObjectsOfType<Upgradable>())
        {
            Collider2D col = upgradable.GetComponent<Collider2D>();
            if (col)
            {
                col.enabled = false; ;
            }
        }

        if(_disableUsables)
        {
            base.DisableObjects();
        }
    }

    protected override void EnableObjects()
    {
        foreach (var butt in _buttons)
        {
            butt.interactable = true;
        }
        _buttons.Clear();
        // Every Upgradable collider found is enabled again, including any that was already off
        // before the pop-up showed.
        foreach (var upgradable in FindObjectsOfType<Upgradable>())
        {
            Collider2D col = upgradable.GetComponent<Collider2D>();
            if (col)
            {
                col.enabled = true;
            }
        }
        if (_disableUsables)
        {
            base.EnableObjects();
        }
    }
}
