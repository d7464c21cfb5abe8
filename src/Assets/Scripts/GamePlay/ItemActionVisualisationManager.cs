/*
 * Builds the HUD's item list from the player's inventory, the compound item and the pending action
 * chain, and pushes it to the HUD. Refresh fills two parallel lists: each entry in ids has a flag
 * at the same index in ghost, false for inventory items and true for the other entries. When a
 * timeline of type "Gameplay" starts, the player components are looked up again from the playable
 * character. Every timeline start that carries a type clears the HUD list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine.TM.UI;
using UnityEngine;

/// <summary>
/// Item action visualisation manager.
/// </summary>
public class ItemActionVisualisationManager : Singleton<ItemActionVisualisationManager>
{

    /// <summary>
    /// Player's inventory script
    /// </summary>
    public Inventory playerInventory;

    /// <summary>
    /// Player's controllable script
    /// </summary>
    public Controllable playerControllable;

    /// <summary>
    /// Player's compound script
    /// </summary>
    public Compound playerCompound;

    /// <summary>
    /// Init this instance
    /// </summary>
    public override void Init()
    {
        base.Init();
        // The handler is on a static event, so it must be removed in OnDestroy or the static event
        // keeps this instance alive.
        TMLevel.OnTimelineStart += new TMLevelEvHandler(this.OnTimelineStart);
    }



    /// <summary>
    /// On destroy
    /// </summary>
    public void OnDestroy()
    {
        // A new delegate with the same target and method counts as equal, so this removes the one
        // added in Init.
        TMLevel.OnTimelineStart -= new TMLevelEvHandler(this.OnTimelineStart);
    }

    /// <summary>
    /// Refresh this instance
    /// </summary>
    public void Refresh()
    {

        try
        {
            // Both lists are rebuilt from scratch so their indexes stay paired one to one.
            ids.Clear();
            ghost.Clear();
            playerCompound = playerControllable.GetComponent<Compound>();


            // add items from inventory
            foreach (var c in playerInventory.items)
            {
                ids.Add(c);
                ghost.Add(false);
            }

            // special case: compounded item
            if (playerCompound 
                && string.IsNullOrEmpty (Singleton<BalanceSheet>.Instance.compoundSheet.Keys.Where(c => c == playerCompound.currentItem).FirstOrDefault())
                && playerControllable._actionChain.Where(c => c.actionData.id == "controllablePickCompound").FirstOrDefault() == null)
            {
                // Added as a ghost entry only when the compound exists, its current item matches
                // no compound sheet key, and no queued action has the id
                // "controllablePickCompound".
                ids.Add(playerCompound.currentItem);
                ghost.Add(true);
            }

            // Holds the number read from each action id's second colon-separated part, so actions
            // sharing it appear once: with "x:7" then "y:7" queued, only "x:7" is added.
            HashSet<int> UIDs = new HashSet<int>();

            foreach (var tmac in playerControllable._actionChain)
            {
                if (!string.IsNullOrEmpty(tmac.actionId) && !UIDs.Contains(Utils.ToInt(tmac.actionId.Split(':')[1])))
                {
                    ids.Add(tmac.actionId);
                    ghost.Add(true);
                    UIDs.Add(Utils.ToInt(tmac.actionId.Split(':')[1]));
                }
            }

            HUD.Instance.RefreshItems(ids, ghost);
        }
        catch
        {

            // Any failure above, such as unset player references, waits a frame, reacquires the
            // components from the playable character and runs Refresh again; if the character is
            // not found the retry stops.
            Utils.WaitFrame(this, () =>
            {
                var ch = GameObject.Find(TMLevel.Instance.playableCharacter);

                if (!ch)
                    return;

                playerInventory = ch.GetComponent<Inventory>();
                playerControllable = ch.GetComponent<Controllable>();
                this.Refresh();
            });

        }
    }

    /// <summary>
    /// Parallel lists handed to the HUD; ghost[i] flags ids[i].
    /// </summary>
    public List<string> ids = new List<string>();
    public List<bool> ghost = new List<bool>();

    /// <summary>
    /// Empties both lists and sends the empty lists to the HUD so it shows no items.
    /// </summary>
    public void Clear()
    {
        ids.Clear();
        ghost.Clear();
        HUD.Instance.RefreshItems(ids, ghost);
    }


    public void OnTimelineStart(object sender, Hashtable args)
    {
        try
        {
            // Without a "timelineType" entry the method returns early and the HUD list is not
            // cleared.
            if (!args.ContainsKey("timelineType"))
                return;

            switch (args["timelineType"].ToString())
            {
                case "Gameplay":
                    {
                        var ch = GameObject.Find(TMLevel.Instance.playableCharacter);

                        if (ch)
                        {
                            playerInventory = ch.GetComponent<Inventory>();
                            playerControllable = ch.GetComponent<Controllable>();
                        }

                    }
                    break;
            }

            // Reached for every timeline type; only "Gameplay" also refreshes the cached player
            // components first.
            this.Clear();
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + e.StackTrace);
        }
    }

}
