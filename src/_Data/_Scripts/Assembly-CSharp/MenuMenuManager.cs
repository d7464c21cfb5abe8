/*
 * Manages a scene's editable slot items. Init loads two choice-menu prefabs and collects every
 * active SlotItem, plus any child of a TransformLayout that the first search missed; those extra
 * slots are tracked as disabled. It then groups the slots by their group string, indexes per
 * category the objects the item sheet can hide, and fills each slot from saved player data or
 * sheet defaults. CallMenu highlights one slot or its whole group and spawns a choice menu.
 * ChangeItem applies a pick and ends the menu. EndEdition saves all slots and then builds the
 * per-category item combinations handed to the level, so Init must run before the other methods.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Engine.TM.UI;
using UnityEngine;

#endregion

public class MenuMenuManager
{
    // Panel de elección

    public MenuChoiceMenu menuChoiceMenu;

    /// <summary>
    /// Slots highlighted by the open menu: CallMenu sets it to a group's own set or to a new
    /// one-slot set, and EndMenu resets it to null.
    /// </summary>
    private HashSet<SlotItem> _selected;
    /// <summary>
    /// Set true by CallMenu and false by EndMenu.
    /// </summary>
    private bool _menuActive;

    /// <summary>
    /// Null when the profile data is not a TMPlayerData, because of the as cast; FillItems and
    /// EndEdition check for that.
    /// </summary>
    private TMPlayerData _playerData;

    private List<SlotItem> _slotItems;
    /// <summary>
    /// Slots found only as TransformLayout children; they are kept inactive by both mode switches
    /// and skipped when building possibilities and bonuses in SetPossibilities.
    /// </summary>
    private List<SlotItem> _disabledSlotItems;

    private GameObject _leftMenuPrefab;
    private GameObject _rightMenuPrefab;

    /// <summary>
    /// Keys are SlotItem.group values: the empty key holds independent slots that swap items with
    /// each other, and any other key holds slots that change together.
    /// </summary>
    public Dictionary<string, HashSet<SlotItem>> groupChangableDict = new Dictionary<string, HashSet<SlotItem>>();

    public bool slotItemsState = true;

    /// <summary>
    /// Per item-sheet category, the scene objects named in that row's "#disabled" column;
    /// FindDisablables only ever adds entries.
    /// </summary>
    private Dictionary<string, HashSet<GameObject>> _disablables = new Dictionary<string, HashSet<GameObject>>();

    public void Init()
    {
        // SpawnChoiceMenu uses the right-hand prefab for slots on the left side and the left-hand
        // prefab otherwise.
        _leftMenuPrefab = Resources.Load("Prefabs/Other/ChoiceMenuLeft") as GameObject;
        _rightMenuPrefab = Resources.Load("Prefabs/Other/ChoiceMenuRight") as GameObject;

        _playerData = PlayerProfile.Data as TMPlayerData;

        // FindObjectsOfType returns only active objects, which is why the TransformLayout children
        // are searched separately below.
        _slotItems = UnityEngine.Object.FindObjectsOfType<SlotItem>().ToList();
        _disabledSlotItems = new List<SlotItem>();

        foreach (var transformLayout in UnityEngine.Object.FindObjectsOfType<TransformLayout>())
        {
            foreach (Transform trans in transformLayout.transform)
            {
                var slotItem = trans.GetComponent<SlotItem>();
                // The Contains test keeps slots already found from being listed twice or marked
                // disabled.
                if (slotItem && !_slotItems.Contains(slotItem))
                {
                    _slotItems.Add(slotItem);
                    _disabledSlotItems.Add(slotItem);
                }
            }
        }

        // FindItems must run before FillItems, because FillItems walks groupChangableDict, which
        // FindItems builds.
        FindItems();

        FindDisablables();

        FillItems();
    }

    /// <summary>
    /// Disabled slots stay inactive even when newState is true; the parent collider is turned off
    /// for disableParentColider slots whatever newState is.
    /// </summary>
    public void SwitchSlotItemsState(bool newState)
    {
        foreach (var key in groupChangableDict.Keys)
        {
            foreach (var item in groupChangableDict[key])
            {
                item.gameObject.SetActive(newState && !_disabledSlotItems.Contains(item));
                if (item.disableParentColider)
                {
                    item.gameObject.transform.parent.gameObject.GetComponent<BoxCollider2D>().enabled = false;
                }
            }
        }
        slotItemsState = newState;
    }

    public void SwitchSlotItemsToGameplayMode()
    {
        foreach (var key in groupChangableDict.Keys)
        {
            foreach (var item in groupChangableDict[key])
            {
                // Skips slots that were destroyed, for example by SetPossibilities, since Unity's
                // == null is true for destroyed objects.
                if (item == null) continue;
                item.gameObject.SetActive(!_disabledSlotItems.Contains(item));
                if (item.forceHideOnScene)
                {
                    item.spriteRenderer.enabled = false;
                }
                // In gameplay the parent's collider is switched on and the slot's own child
                // collider off, the reverse of SwitchSlotItemsState.
                if (item.disableParentColider)
                {
                    item.gameObject.transform.parent.gameObject.GetComponent<BoxCollider2D>().enabled = true;
                    item.GetComponentInChildren<BoxCollider2D>().enabled = false;
                }
            }
        }
    }

    public void FindItems()
    {
        foreach (SlotItem item in _slotItems)
        {
            HashSet<SlotItem> groupValue;

            item.menuMenuManager = this;

            // The first slot of a group creates its set; the HashSet ignores a slot added twice.
            if (!groupChangableDict.TryGetValue(item.group, out groupValue))
            {
                groupValue = new HashSet<SlotItem>();
                groupChangableDict.Add(item.group, groupValue);
            }
            groupValue.Add(item);
        }
    }

    /// <summary>
    /// Each group gets two passes: saved menu content first, then sheet defaults for slots still
    /// without an id. goodItemIds is shared by all groups, so an id placed once is not placed
    /// again.
    /// </summary>
    public void FillItems()
    {
        var goodItemIds = new HashSet<string>();

        foreach (var key in groupChangableDict.Keys)
        {
            foreach (var item in groupChangableDict[key])
            {
                // Saved content is read from the current scene's entry, keyed by the slot's
                // GameObject name.
                if (_playerData != null && _playerData[Singleton<TMLevel>.Instance.sceneNo].GetMenuContent(item.name) != null)
                {
                    item.SetItem(_playerData[Singleton<TMLevel>.Instance.sceneNo].GetMenuContent(item.name));
                    goodItemIds.Add(item.itemId);
                }
            }

            foreach (var item in groupChangableDict[key])
            {
                // An ungrouped slot takes the "#items" value of matching-category rows while its
                // itemId is still empty and that value is not already used.
                if (key == string.Empty)
                {
                    foreach (DataRow row in Singleton<ItemSheet>.Instance.itemSheet.dt.Rows)
                    {
                        if (row["#category"].ToString() == item.category && item.itemId == string.Empty && !goodItemIds.Contains(row["#items"].ToString()))
                        {
                            item.SetItem(row["#items"].ToString());
                            goodItemIds.Add(item.itemId);
                        }
                    }
                }
                else
                {
                    foreach (DataRow row in Singleton<ItemSheet>.Instance.itemSheet.dt.Rows)
                    {
                        if (row["#category"].ToString() == item.category)
                        {
                            // "#items" and "#slots" are parallel space-separated lists. For items
                            // "a b" with slots "Top Bottom", the slot named Top gets a and the
                            // slot named Bottom gets b.
                            string[] splits = row["#items"].ToString().Split(' ');

                            string[] slots = row["#slots"].ToString().Split(' ');

                            for (int i = 0; i < splits.Length; i++)
                            {
                                if (item.name == slots[i] && item.itemId == string.Empty && !goodItemIds.Contains(splits[i]))
                                {
                                    item.SetItem(splits[i]);
                                    goodItemIds.Add(item.itemId);
                                }
                            }

                            // Linked slots take the matching "#linkeditem" entry and are marked
                            // isLinked. Their ids are not added to goodItemIds, so the same linked
                            // item can fill several slots.
                            if (!string.IsNullOrEmpty(row["#linkedslot"].ToString().Trim()))
                            {
                                string[] splitLinkedSlot = row["#linkedslot"].ToString().Split(' ');
                                string[] splitLinkedItems = row["#linkeditem"].ToString().Split(' ');

                                for (int i = 0; i < splitLinkedSlot.Length; i++)
                                {
                                    if (item.name == splitLinkedSlot[i] && item.itemId == string.Empty)
                                    {
                                        item.isLinked = true;
                                        item.SetItem(splitLinkedItems[i]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void FindDisablables()
    {
        var rows = Singleton<ItemSheet>.Instance.itemSheet.dt.Rows;
        if (rows == null) return;

        foreach (DataRow row in Singleton<ItemSheet>.Instance.itemSheet.dt.Rows)
        {
            string ic = row["#category"].ToString();
            var disabledArray = row["#disabled"].ToString().Split(' ');

            if (!_disablables.ContainsKey(ic))
            {
                HashSet<GameObject> value = new HashSet<GameObject>();
                _disablables.Add(ic, value);
            }

            foreach (var disabledItem in disabledArray)
            {
                // GameObject.Find looks only among active objects by name; names it cannot find
                // are skipped.
                GameObject go = GameObject.Find(disabledItem);
                if (go == null)
                {
                    continue;
                }

                _disablables[ic].Add(go);
            }
        }
    }

    public void ChangeItem(SlotItem changable, string item, string slot, string disable, string linkedSlot, string linkedItem)
    {
        // The index is rebuilt first, so objects that are active now are also included.
        FindDisablables();

        // For an ungrouped slot the pick is a swap. If slot A shows x and slot B shows y, choosing
        // y for A sets A to y, and the other slot showing y, B, then gets x.
        if (changable.group == string.Empty)
        {
            var current = changable.GetCurrent();
            changable.ChangeItem(item, false);

            SlotItem otherChanagble = null;
            foreach (var key in groupChangableDict.Keys)
            {
                foreach (SlotItem i in groupChangableDict[key])
                {
                    var otherCurrent = i.GetCurrent();
                    if (otherCurrent == item && i != changable)
                    {
                        otherChanagble = i;
                    }
                }
            }
            if (otherChanagble != null)
            {
                otherChanagble.ChangeItem(current, false);
            }
        }
        else
        {

            // Grouped case: item holds underscore-joined ids and slot holds space-separated names.
            // With item "a_b" and slot "S1 S2 S3", S1 gets a, S2 gets b and S3 is forced empty.
            var items = item.Split('_');

            var slots = slot.Split(' ');

            var linkedItems = linkedItem.Split(' ');
            var linkedSlots = linkedSlot.Split(' ');


            foreach (SlotItem chan in groupChangableDict[changable.group])
            {
                for (int i = 0; i < slots.Length; i++)
                {
                    if (chan.gameObject.name == slots[i])
                    {
                        if (i < items.Length)
                        {
                            // The second argument is true only for slots in _disabledSlotItems.
                            chan.ChangeItem(items[i], _disabledSlotItems.Contains(chan));
                        }
                        else
                        {
                            chan.ForceNoItem();
                        }
                    }
                }
                for (int i = 0; i < linkedSlots.Length; i++)
                {
                    if (chan.gameObject.name == linkedSlots[i])
                    {
                        if (i < linkedItems.Length)
                        {
                            chan.ChangeItem(linkedItems[i], false);
                        }
                        else
                        {
                            chan.ForceNoItem();
                        }
                    }
                }
            }
        }

        // All hideable objects of the slot's category are first made active with their sprites
        // shown; only those named in disable then have their sprites hidden.
        var disables = disable.Split(' ');
        if (disables.Length != 0)
        {
            foreach (var disablabe in _disablables[changable.category])
            {
                disablabe.SetActive(true);
                var disablabeSlot = disablabe.GetComponent<SlotItem>();
                if (disablabeSlot) disablabeSlot.spriteRenderer.enabled = true;
            }
            foreach (var x in disables)
            {
                foreach (GameObject disablabe in _disablables[changable.category])
                {
                    if (disablabe.name == x)
                    {
                        disablabe.GetComponent<SlotItem>().spriteRenderer.enabled = false;
                    }
                }
            }
        }

        EndMenu();
    }

    /// <summary>
    /// The menu is parented to the HUD. The scale is reset because SetParent keeps the world scale
    /// by default.
    /// </summary>
    MenuChoiceMenu SpawnChoiceMenu(SlotItem changable)
    {
        GameObject go = null;
        if (changable.IsOnLeftSide)
        {
            go = UnityEngine.Object.Instantiate(_rightMenuPrefab);
            go.GetComponent<MenuChoiceMenu>().IsRightSide = true;
        }
        else
        {
            go = UnityEngine.Object.Instantiate(_leftMenuPrefab);
            go.GetComponent<MenuChoiceMenu>().IsRightSide = false;
        }

        var hud = UnityEngine.Object.FindObjectOfType<HUD>().gameObject;

        go.transform.SetParent(hud.transform);

        go.transform.localScale = Vector3.one;

        return go.GetComponent<MenuChoiceMenu>();
    }

    public void CallMenu(SlotItem changable)
    {
        // An open menu is ended and closed before a new one spawns, so at most one choice menu is
        // tracked.
        if (menuChoiceMenu == null)
        {
            menuChoiceMenu = SpawnChoiceMenu(changable);
        }
        else
        {
            EndMenu();
            menuChoiceMenu.Close();
            menuChoiceMenu = SpawnChoiceMenu(changable);
        }

        menuChoiceMenu.Initialize();

        if (changable.group != string.Empty)
        {
            // _selected refers to the group's own set, not a copy; EndMenu drops only the
            // reference.
            _selected = groupChangableDict[changable.group];
            foreach (SlotItem item in _selected)
            {
                item.Select();
            }
        }
        else
        {
            _selected = new HashSet<SlotItem>();
            _selected.Add(changable);
            changable.Select();
        }
        _menuActive = true;
        menuChoiceMenu.CallChoice(changable);
    }

    public void EndMenu()
    {
        // Returns early when nothing is selected, so repeated calls do nothing.
        if (_selected == null) return;
        foreach (SlotItem item in _selected)
        {
            item.Deselect();
        }
        _menuActive = false;
        _selected = null;
    }

    /// <summary>
    /// Saving happens before SetPossibilities, which destroys slots with empty or "disabled" ids.
    /// </summary>
    public void EndEdition()
    {
        foreach (SlotItem item in _slotItems)
        {
            if (_playerData != null)
            {
                _playerData[Singleton<TMLevel>.Instance.sceneNo].SetMenuContent(item.name, item.itemId);
            }
        }
        Singleton<PlayerProfile>.Instance.SaveProfile();
        EndMenu();
        if (menuChoiceMenu)
        {
            menuChoiceMenu.Close();
        }

        SetPossibilities();
    }

    void SetPossibilities()
    {
        var possibilityDict = new Dictionary<string, HashSet<string>>();


        var combiItems = new List<SlotItem>();

        foreach (var key in groupChangableDict.Keys)
        {
            if (key == string.Empty)
            {
                foreach (var item in groupChangableDict[key])
                {
                    if (_disabledSlotItems.Contains(item)) continue;

                    // Collects enabled ungrouped slots whose category ends in "_combi".
                    if (item.category.EndsWith("_combi"))
                    {
                        combiItems.Add(item);
                    }
                }
                continue;
            }
        }
        if (combiItems.Count != 0)
        {
            // The combi slots are sorted by name. For ids A, B and C the set is "A_A_A", "B_B_B",
            // "C_C_C" and "A_B_C". With fewer than three slots the index exception is swallowed,
            // so only the entries added before it remain.
            var sortedSlotItems = from element in combiItems orderby element.gameObject.name ascending select element;
            var itemIdList = new List<string>();

            foreach (var element in sortedSlotItems)
            {
                itemIdList.Add(element.itemId);
            }
            var tempSet = new HashSet<string>();
            try
            {
                tempSet.Add(itemIdList[0] + "_" + itemIdList[0] + "_" + itemIdList[0]);
                tempSet.Add(itemIdList[1] + "_" + itemIdList[1] + "_" + itemIdList[1]);
                tempSet.Add(itemIdList[2] + "_" + itemIdList[2] + "_" + itemIdList[2]);
                tempSet.Add(itemIdList[0] + "_" + itemIdList[1] + "_" + itemIdList[2]);
            }
            catch (Exception) { }
            possibilityDict.Add("combi", tempSet);
        }

        foreach (var key in groupChangableDict.Keys)
        {
            // Each enabled ungrouped slot adds its current item to its category's set.
            if (key == string.Empty)
            {
                foreach (var item in groupChangableDict[key])
                {
                    if (_disabledSlotItems.Contains(item)) continue;

                    if (!possibilityDict.ContainsKey(item.category))
                    {
                        HashSet<string> value = new HashSet<string>();
                        possibilityDict.Add(item.category, value);
                    }
                    possibilityDict[item.category].Add(item.GetCurrent());
                }
                continue;
            }

            var itemHashSet = new HashSet<string>();

            var invertList = new HashSet<string>();

            var queryInvert = from element in groupChangableDict[key] select element;

            var invert = new List<SlotItem>();
            invert.AddRange(queryInvert);

            // Removing from the end keeps the remaining indices valid while the disabled slots are
            // dropped.
            for (var rtIdx = invert.Count - 1; rtIdx >= 0; rtIdx--)
            {
                if (_disabledSlotItems.Contains(invert[rtIdx]))
                {
                    invert.RemoveAt(rtIdx);
                }
            }
            if (invert.Count == 0) continue;



            foreach (var tmp in invert)
            {
                // Candidates are the compoundSheet keys that start with any enabled slot's current
                // item.
                itemHashSet.UnionWith(from k in Singleton<BalanceSheet>.Instance.compoundSheet.Keys where k.StartsWith(tmp.GetCurrent()) select k);
            }
            itemHashSet.UnionWith(from k in Singleton<BalanceSheet>.Instance.compoundSheet.Keys where k.StartsWith(invert[0].GetCurrent()) select k);

            // A key is kept only when the slots' current items use up every underscore-separated
            // part. With slots showing "a" and "b", "a_b" is kept and "a_c" is dropped. Remove
            // deletes one occurrence, so "a_a" with a single "a" slot is dropped.
            foreach (var item in itemHashSet)
            {
                var lst = item.Split(new char[] { '_' }).ToList();

                foreach (var si in invert)
                {
                    if (lst.Contains(si.GetCurrent()))
                        lst.Remove(si.GetCurrent());
                }
                if (lst.Count != 0)
                {
                    invertList.Add(item);
                    continue;
                }

            }
            foreach (var i in invertList)
            {
                itemHashSet.Remove(i);
            }
            // With no matching compound, the set falls back to the id of the first slot whose
            // itemToSelect is true, or else the first enabled slot.
            if (itemHashSet.Count == 0)
            {
                var temp = invert.Where(i => { bool isSelected = true; return i.itemToSelect == isSelected; }).FirstOrDefault();
                if (temp == null)
                {
                    itemHashSet.Add(invert[0].itemId);
                }
                else
                {
                    itemHashSet.Add(temp.itemId);
                }
            }
            try
            {
                // Add throws when two groups share a category; the error is logged and the first
                // set is kept.
                possibilityDict.Add(invert[0].category, itemHashSet);
            }
            catch (Exception ex) { Debug.LogError(ex.Message + ex.StackTrace); }
        }

        foreach (var key in groupChangableDict.Keys)
        {
            foreach (var item in groupChangableDict[key])
            {
                if (item.itemId == string.Empty || item.itemId == "disabled")
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                }
            }
        }

        var disabledSlotItems = UnityEngine.Object.FindObjectsOfType<SlotItem>().ToList();

        foreach (var item in disabledSlotItems)
        {
            if (_disabledSlotItems.Contains(item)) continue;

            foreach (DataRow row in Singleton<ItemSheet>.Instance.itemSheet.dt.Rows)
            {
                // A row matches when "#items" equals the id or contains it as a space-separated
                // token; later matching rows overwrite the bonus.
                if (item.itemId == row["#items"].ToString() || row["#items"].ToString().Split(' ').Contains(item.itemId))
                {
                    item.bonuses = row["#bonus"].ToString();
                }
            }
        }

        List<string> keysToRemove = new List<string>();

        foreach (string key in possibilityDict.Keys)
        {
            // A category is dropped when the first element of its set is null or empty.
            if (string.IsNullOrEmpty(possibilityDict[key].FirstOrDefault()))
                keysToRemove.Add(key);
        }

        foreach (string key in keysToRemove)
        {
            possibilityDict.Remove(key);
        }

        Singleton<TMLevel>.Instance.SetPossibilities(possibilityDict);

    }

    /// <summary>
    /// Unlike the search in SetPossibilities, this one includes deactivated slots under the
    /// Location object. Slots with no id are skipped, and a later matching row overwrites the
    /// bonus.
    /// </summary>
    public static void SetBonuses()
    {
        Transform tf = UnityEngine.Object.FindObjectOfType<Location>().transform;

        var disabledSlotItems = Utils.FindObjectsInchildrenOfTypeIncludingDeactivated<SlotItem>(tf);

        foreach (var item in disabledSlotItems)
        {
            foreach (DataRow row in Singleton<ItemSheet>.Instance.itemSheet.dt.Rows)
            {
                if (item == null || string.IsNullOrEmpty(item.itemId)) continue;

                if (item.itemId == row["#items"].ToString() || row["#items"].ToString().Split(' ').Contains(item.itemId))
                {
                    item.bonuses = row["#bonus"].ToString();
                }
            }
        }

    }
}
