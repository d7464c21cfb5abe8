/*
 * Shop tutorial that closes when TMLevel raises OnUpgradeMode rather than on a usable click. While
 * it is showing, every slot item's collider and the play buttons of the horizontal, vertical and
 * narrow vertical HUD layouts are disabled. The pop-up also moves itself under the current HUD's
 * toggles. The HUD work is deferred until the HUD has loaded.
 */
using Engine.TM.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TMShopTutorialPopUp : TMInGameTutorialPopUp
{
    protected List<SlotItem> _slotItems = new List<SlotItem>();
    protected List<Button> _playButtons = new List<Button>();

    protected override void SubscribeToEvent()
    {
        TMLevel.OnUpgradeMode += EventHandler;
    }

    protected override void UnsubscribeFromEvent()
    {
        TMLevel.OnUpgradeMode -= EventHandler;
    }

    protected override void DisableObjects()
    {
        _slotItems.Clear();
        foreach (var item in FindObjectsOfType<SlotItem>())
        {
            _slotItems.Add(item);
            // The collider may sit on the item or on one of its children, and the item's own
            // collider is used first.
            Collider2D collider = item.GetComponent<Collider2D>();
            if(collider == null)
            {
                collider = item.GetComponentInChildren<Collider2D>();
            }

            if (collider != null)
            {
                collider.enabled = false;
            }
        }
        // The HUD may not exist yet when the pop-up shows, so the button and parent changes run
        // once it has loaded.
        Singleton<BaseSceneManager>.Instance.DoWhenHUDLoaded(() =>
        {
            _playButtons.Clear();
            _playButtons.Add(HUD.Instance.horizontal.playButton);
            _playButtons.Add(HUD.Instance.vertical.playButton);
            _playButtons.Add(HUD.Instance.verticalNarrow.playButton);

            // The pop-up is reparented under the active HUD's toggles and placed at that parent's
            // origin.
            transform.SetParent((HUD.Instance.CurrentHUD.toggles.transform));
            transform.localPosition = Vector2.zero;

            foreach (var button in _playButtons)
            {
                // Missing play buttons are skipped, since not every layout need provide one.
                if (button)
                {
                    button.interactable = false;
                }
            }
        });
    }

    protected override void EnableObjects()
    {
        foreach (var item in _slotItems)
        {
            // The collider is looked up the same way as when disabling, so the same collider is
            // re-enabled.
            Collider2D collider = item.GetComponent<Collider2D>();
            if (collider == null)
            {
                collider = item.GetComponentInChildren<Collider2D>();
            }

            if (collider != null)
            {
                collider.enabled = true;
            }
        }
        _slotItems.Clear();

        foreach (var button in _playButtons)
        {
            if (button)
            {
                button.interactable = true;
            }
        }
        _playButtons.Clear();
    }

    /// <summary>
    /// Entering upgrade mode closes the pop-up, which restores the locked objects and chains to
    /// nextPopUp.
    /// </summary>
    private void EventHandler()
    {
        Hide();
    }
}
