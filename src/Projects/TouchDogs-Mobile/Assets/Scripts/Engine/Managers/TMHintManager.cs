using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// This hint system manages the hint arrow and 'slot swap' hints
/// </summary>
public class TMHintManager : BaseManager<TMHintManager>
{
    /// <summary>
    /// The arrow prefab
    /// </summary>
    public GameObject HintArrowPrefab;

    private List<string> Hints
    {
        get
        {
            return (PlayerProfile.Data as TMPlayerData).Hints;
        }
    }

    float _counterBetweenHints = 0;
    public float timeBetweenHints = 2;

    ActionRequireItem _currentAction = null;
    List<string> _currentlyRequiredItems = new List<string>();
    Queue<ActionRequireItem> _actionsRequireItem = new Queue<ActionRequireItem>();

    Inventory _inventory = null;

    string requireSlotItemHint = string.Empty;

    /// <summary>
    /// When the player gets a new product, do not show this item instantly in the field,
    /// rather show the product slot first, then show an error/explanation automatically
    /// for how to swap the product and, if you dismiss the error, have the slot of the
    /// new item selected.
    /// </summary>

    Inventory Inventory
    {
        get
        {
            if (_inventory == null)
            {
                _inventory = FindObjectsOfType<Inventory>().FirstOrDefault(n => n.name == TMLevel.Instance.playableCharacter);
            }
            return _inventory;
        }
    }

    Queue<string> _newProducts = new Queue<string>();
    Dialogbox _dialogBox;
    SlotItem _currentItem;
    string _product;
    string _slot;
    string _disable;
    string _linkedSlot;
    string _linkedItem;
    string _bonuses;
    string _icon;
    Animator _animator;
    bool _shopMode;

    /// <summary>
    /// Start this instance, legacy Singleton.
    /// </summary>
    public void Start()
    {
        _counterBetweenHints = timeBetweenHints;
        TMLevel.OnTimelineStart += new TMLevelEvHandler(OnTimelineStart);
        Inventory.OnItemAdd += new InventoryHandler(this.InventoryHandler);
        Stocker.OnStockerEv += new StockerEventHandler(StockerHandler);
        Controllable.OnActionChainAddEv += new ActionChainEvHandler(OnActionAddToChain);
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    public void OnDestroy()
    {
        TMLevel.OnTimelineStart -= new TMLevelEvHandler(OnTimelineStart);
        Action.OnActionFireEv -= new ActionEvHandler(this.OnActionFire);
        Action.OnActionDestroyEv -= new ActionEvHandler(this.OnActionDestroy);
        Inventory.OnItemAdd -= new InventoryHandler(this.InventoryHandler);
        Stocker.OnStockerEv -= new StockerEventHandler(StockerHandler);
        Controllable.OnActionChainAddEv -= new ActionChainEvHandler(OnActionAddToChain);
    }

    /// <summary>
    /// Updates every frame, creates "hint-arrows" for required items
    /// </summary>
    public void Update()
    {
        if (_currentAction != null || _actionsRequireItem.Count > 0)
        {
            if (_counterBetweenHints > 0)
            {
                _counterBetweenHints -= Time.deltaTime;
                return;
            }
        }
        if (PlayerProfile.Data != null && !PlayerProfile.Data.tutorial)
        {
            return;
        }
        // continue after transition
        if (_currentAction == null && _actionsRequireItem.Count > 0 && FindObjectOfType<HintArrow>() == null)
        {
            while (_currentAction == null && _actionsRequireItem.Count > 0)
            {
                var act = _actionsRequireItem.Dequeue();
                if (act != null)
                {
                    _currentAction = act;
                }
            }
            _counterBetweenHints = timeBetweenHints;
        }
        else if (_currentAction != null && FindObjectOfType<HintArrow>() == null)
        {
            foreach (var item in _currentAction.OriginalRequireItemList)
            {
                if (!Hints.Contains(item))
                {
                    if (!Inventory.IsItemExists(item))
                    {
                        SpawnHintArrow(item, 0);
                    }
                    if (!string.IsNullOrEmpty(item))
                    {
                        Hints.Add(item);
                    }
                    break;
                }
            }
            _currentAction = null;
        }
    }

    public void OnActionAddToChain(Usable targetUsable, ActionData aData)
    {
        try
        {
            if (targetUsable && targetUsable.GetUsableSlotItem())
            {
                string itemId = targetUsable.GetUsableSlotItem().itemId;
                if (Hints.Any(hint => hint == itemId || hint == itemId + "StockerEmpty"))
                    return;

                Hints.Add(itemId);
            }
            else if (targetUsable)
            {
                Hints.Add(targetUsable.name);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);
        }
    }
    /// <summary>
    /// Item adding event handler from Inventory
    /// Adds hints for what now is available and attempts to clean up hints for items that are no longer needed
    /// </summary>
    /// <param name="i"></param>
    /// <param name="item"></param>
    public void InventoryHandler(int i, string item)
    {
        try
        {
            if (!Hints.Contains(item) && !string.IsNullOrEmpty(item))
            {
                if (!Hints.Any(hint => hint == item || hint == item + "StockerEmpty"))
                    Hints.Add(item);
            }

            var ha = FindObjectOfType<HintArrow>();
            if (ha)
            {
                if (item.Contains(ha.name))
                {
                    UnityEngine.Object.Destroy(ha.gameObject);
                }
            }
            if (!string.IsNullOrEmpty(requireSlotItemHint))
            {
                SpawnHintArrow(requireSlotItemHint);
                requireSlotItemHint = string.Empty;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);
        }
    }
    /// <summary>
    /// Stocker event handler, used for adding hints for empty storage
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="i"></param>
    /// <param name="count"></param>
    /// <param name="max"></param>
    public void StockerHandler(object sender, int i, int count, int max)
    {
        try
        {
            Stocker stocker = null;
            if (sender is Stocker)
            {
                stocker = sender as Stocker;
            }
            else
            {
                return;
            }
            string baseHint = string.Empty;
            try
            {
                baseHint = stocker.GetComponent<Usable>().GetUsableSlotItem().itemId;
            }
            catch (Exception ex)
            {
                Debug.LogWarning(ex.Message + ex.StackTrace);
                return;
            }

            string hintName = baseHint + "StockerEmpty";
            var ha = FindObjectOfType<HintArrow>();
            if (ha)
            {
                if (baseHint.Contains(ha.name))
                {
                    UnityEngine.Object.Destroy(ha.gameObject);
                }
            }
            if (Hints.Contains(hintName) || count != 0)
            {
                return;
            }
            Hints.Add(hintName);
            Utils.WaitFrame(this, () =>
            {
                Hints.RemoveAll(s => s.Contains(baseHint) && s != hintName);
            });
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);

        }
    }
    /// <summary>
    /// Fires from TMLevel as the timeline changes, we initialize certain aspects of the hints
    /// for a time-line we haven't seen yet here
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void OnTimelineStart(object sender, Hashtable args)
    {
        try
        {
            // destroy all remaining hints
            var has = FindObjectsOfType<HintArrow>();
            foreach (var h in has)
            {
                UnityEngine.Object.Destroy(h.gameObject);
            }
            // if this is an edit timeline, load new slots
            if (args["timelineType"].ToString() == "Edit")
            {
                LoadNewProducts();
            }
            // clean up any dialogbox in the cutscene
            if (args["timelineType"].ToString() == "Intro")
            {
                Destroy(Dialogbox.Instance().gameObject);
            }
            // and initialize a lot of fresh things when we find a gameplay timeline (Indicates a new level)
            if (args["timelineType"].ToString() == "Gameplay")
            {
                if (Dialogbox.Instance())
                {
                    Destroy(Dialogbox.Instance().gameObject);
                }
                InitNewSlots();
                _currentlyRequiredItems = new List<string>();

                Action.OnActionFireEv -= new ActionEvHandler(OnActionFire);
                Action.OnActionDestroyEv -= new ActionEvHandler(OnActionDestroy);
                Action.OnActionFireEv += new ActionEvHandler(OnActionFire);
                Action.OnActionDestroyEv += new ActionEvHandler(OnActionDestroy);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);
        }

    }
    /// <summary>
    /// Fires when an Action requiring an item is fired, to keep track of which items we need
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void OnActionFire(object sender, Hashtable args)
    {
        try
        {
            if (sender is ActionRequireItem)
            {
                if (!(sender is ActionRequireQuestItem))
                    _actionsRequireItem.Enqueue(sender as ActionRequireItem);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);
        }
    }
    /// <summary>
    /// Fires when an Action requiring an item is destroyed, to clean out hints for completed tasks
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void OnActionDestroy(object sender, Hashtable args)
    {
        try
        {
            if (sender is ActionRequireItem && (sender as ActionRequireItem) == _currentAction)
            {
                var has = FindObjectsOfType<HintArrow>();
                foreach (var h in has)
                {
                    UnityEngine.Object.Destroy(h.gameObject);
                }

                _currentAction = null;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + ex.StackTrace);
        }
    }
    
    /// <summary>
    /// Resets the hint timer, basically pushes it back towards the beginning
    /// </summary>
    public void ResetHintTimer()
    {
        _counterBetweenHints = timeBetweenHints;
    }

    /// <summary>
    /// The real meat in finding items; implementation for SpawnHintArrow
    /// </summary>
    /// <param name="itemId">requirement or requirement list we are checking</param>
    /// <param name="part">we use _ to separate requirements in bartending, this allows diving into composite strings</param>
    /// <returns>returns the object the arrow should point at</returns>
    private GameObject FindHintArrowTarget(string itemId, int part, out string arrowNameOverride)
    {
        arrowNameOverride = string.Empty;
        foreach (var rsi in FindObjectsOfType<RequireSlotItem>())
        {
            SlotItem targetSlot = rsi.GetComponentInChildren<SlotItem>();
            if (targetSlot.itemId == itemId)
            {
                string newRequirement = rsi.targetSlotItem.itemId;
                if (Inventory.IsItemExists(newRequirement))
                {
                    break;
                }
                if (!Hints.Contains(newRequirement))
                {
                    Hints.Remove(itemId);
                    requireSlotItemHint = itemId;
                }
                itemId = rsi.targetSlotItem.itemId;
                Hints.Add(itemId);
                arrowNameOverride = itemId;
            }
        }

        string[] itemIds = itemId.Split('_');

        // we need to look for empty stockers
        var stockers = FindObjectsOfType<Stocker>();
        for (int i = 0; i < stockers.Length; ++i)
        {
            var stocker = stockers[i];
            // if stocker is not empty, we continue
            if (stocker.stockerCount > 0)
                continue;

            string emptyStockerItem = stocker.GetComponent<Usable>().GetUsableSlotItem().itemId;

            for (int j = part; j < itemIds.Length; ++j)
            {
                if (emptyStockerItem == itemIds[j])
                {
                    // it doesn't matter which ingredient we spawn on, so get the first one
                    Stocker storageItem = FindObjectsOfType<Stocker>().Where(s => s.targetStocker == stocker).FirstOrDefault();
                    if (storageItem)
                    {
                        Hints.Add(itemId + "StockerEmpty");
                        Hints.Add(itemId);
                        return storageItem.gameObject;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        // we then search for usables with the correct item
        foreach (var usable in FindObjectsOfType<Usable>())
        {
            SlotItem s = usable.GetUsableSlotItem();
            if (s != null && s.itemId == itemIds[part])
            {
                return usable.gameObject;
            }
            if (usable.name == itemId)
            {
                return usable.gameObject;
            }
            if (s != null)
            {
                if (s.itemId == itemId)
                {
                    return usable.gameObject;
                }
            }
        }
        // if none are found we return the gameobject with the correct name
        return GameObject.Find(itemId);
    }

    /// <summary>
    /// Spawns a hint arrow above the requested product
    /// </summary>
    /// <param name="itemId"></param>
    public void SpawnHintArrow(string itemId, int part = 0, bool keepPrevious = false)
    {
        if (!PlayerProfile.Data.tutorial)
            return;

        string arrowNameOverride = string.Empty;
        var target = FindHintArrowTarget(itemId, part, out arrowNameOverride);

        if (target == null)
        {
            Debug.LogWarning("Cannot show hintArrow; no Usable for '" + itemId + "' found");
            return;
        }

        var has = FindObjectsOfType<HintArrow>();
        if (!keepPrevious && has != null && has.Length > 0)
        {
            for (int i = has.Length - 1; i >= 0; --i)
            {
                UnityEngine.Object.Destroy(has[i].gameObject);
            }
        }

        GameObject go = UnityEngine.Object.Instantiate(HintArrowPrefab) as GameObject;
        var col = target.GetComponentInChildren<Collider2D>();
        var pivot = target.GetComponent<Pivot>();
        if (pivot)
            go.transform.position = pivot.Position() + Vector3.up;
        else if (col)
        {
            go.transform.position = col.bounds.center + Vector3.up * (col.bounds.extents.y + 0.5f);
        }
        else
            go.transform.position = target.transform.position;

        go.transform.parent = target.transform;
        // hint arrow name override for when we find a stockeritem to spawn on
        if (!string.IsNullOrEmpty(arrowNameOverride))
            go.name = arrowNameOverride;
        else
            go.name = itemId;

        _counterBetweenHints = timeBetweenHints;
        go.GetComponent<HintArrow>().currentPart = part;
    }

    /// <summary>
    /// Destroys a hint arrow; used by the arrow prefab itself
    /// </summary>
    /// <param name="hintArrow"></param>
    public void DespawnHintArrow(GameObject hintArrow)
    {
        UnityEngine.Object.Destroy(hintArrow);
    }

    /// <summary>
    /// Loads any new products; these are products that can not be swapped out from their sceneload and need to be swapped directly
    /// </summary>
    public void LoadNewProducts()
    {
        var unlocked = (PlayerProfile.Data as TMPlayerData)[TMLevel.Instance.sceneNo].UnlockedProducts;
        foreach (string item in unlocked)
        {
            _newProducts.Enqueue(item);
        }

        Singleton<BaseSceneManager>.Instance.DoWhenAllLoaded(() =>
        {
            if (_newProducts.Count > 0)
            {
                if (!TMLevel.Instance.menuMenuManager.slotItemsState)
                {
                    _shopMode = true;
                }
                Utils.WaitFrame(this, () =>
                {
                    TMLevel.Instance.MenuBtnHandler(true);
                    ShowNewProduct();
                });
            }
            else
            {
                ShowNewProduct();
            }
        });
    }

    /// <summary>
    /// Displays each new product in turn
    /// </summary>
    public void ShowNewProduct()
    {
        if (_newProducts.Count == 0)
        {
            if (_shopMode)
            {
                TMLevel.Instance.ShopBtnHandler(false);
            }

            if (TMInitManager.currentLevel == "1_3")
            {
                TMInGameTutorialManager.Instance.TryPlayTutorial("Tutorial_Shop");
            }

            return;
        }

        _product = _newProducts.Dequeue();
        Singleton<SoundManager>.Instance.TryPlaySound("NewItemAppear", 0);
        
        // Sanity checking; if the product is already spawned, no need to do anything at all (happens in testplay)
        var parts = _product.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        parts.RemoveAll(s => s == "disabled");
        for (int i = parts.Count - 1; i >= 0; --i)
        {   
            
            if (FindObjectsOfType<SlotItem>().FirstOrDefault(si => si.itemId == parts[i]))
            {
                parts.Remove(parts[i]);
            }
        }
        if (parts.Count == 0)
        {
            ShowNewProduct();
            return;
        }

        // Find the product slot that we are going to swap - matches the productItem's category
        string category = string.Empty;
        foreach (System.Data.DataRow row in Singleton<ItemSheet>.Instance.itemSheet.dt.Rows)
        {
            if (_product == row["#items"].ToString().Replace(' ', '_') || _product == row["#displayicon"].ToString())
            {
                _product = row["#items"].ToString().Replace(' ', '_');
                category = row["#category"].ToString();
                _slot = row["#slots"].ToString();
                _disable = row["#disabled"].ToString();
                _linkedSlot = row["#linkedSlot"].ToString();
                _linkedItem = row["#linkedItem"].ToString();
                _bonuses = row["#bonus"].ToString();
                _icon = row["#displayicon"].ToString();
            }
        }
        if (string.IsNullOrEmpty(category))
        {
            Debug.LogWarning("Couldn't find category of unlocked item");
            return;
        }


        var candidates = FindObjectsOfType<SlotItem>().Where(s => s.category == category).ToList();

        if (candidates.Count == 0)
        {
            Debug.LogWarning("No candidates to swap item");
            return;
        }

        SlotItem slotCandidate = null;

        Dictionary<SlotItem, int> upgradedItem = new Dictionary<SlotItem, int>();
        foreach (System.Data.DataRow row in Singleton<ItemSheet>.Instance.itemSheet.dt.Rows)
        {
            if (row["#category"].ToString() == category)
            {
                foreach (var item in candidates)
                {
                    if (item.itemId == row["#items"].ToString().Split(new char[] { ' ', '_' }, StringSplitOptions.RemoveEmptyEntries)[0])
                    {
                        if (!upgradedItem.ContainsKey(item))
                            upgradedItem.Add(item, int.Parse(row["#requirement"].ToString()));
                    }
                }
            }
        }
        var lowestRequirement = 10000;
        foreach (var item in upgradedItem)
        {
            if (item.Value < lowestRequirement)
            {
                lowestRequirement = item.Value;
                slotCandidate = item.Key;
            }
        }



        if (slotCandidate == null)
        {
            Debug.LogWarning("Couldn't find slot for new product " + _product);
            return;
        }

        _dialogBox = Dialogbox.Instance();
        Transform bonusContainer = _dialogBox.transform.Find("Mask/DescLayout/BonusContainer");
        GameObject burnBonus = bonusContainer.transform.Find("Burn").gameObject;
        GameObject quickBonus = bonusContainer.transform.Find("Quick").gameObject;
        GameObject spillBonus = bonusContainer.transform.Find("Spill").gameObject;
        GameObject tipBonus = bonusContainer.transform.Find("Tip").gameObject;
        
        if (_bonuses.ToLower().Contains("burn"))
        {
            burnBonus.SetActive(true);
            burnBonus.transform.GetComponentInChildren<Text>().text = LangManager.Instance["itemBonus_burn"];
        }
        else
        {
            burnBonus.SetActive(false);
        }
        if (_bonuses.ToLower().Contains("quick"))
        {
            quickBonus.SetActive(true);
            quickBonus.transform.GetComponentInChildren<Text>().text = LangManager.Instance["itemBonus_quick"];
        }
        else
        {
            quickBonus.SetActive(false);
        }
        if (_bonuses.ToLower().Contains("spill"))
        {
            spillBonus.SetActive(true);
            spillBonus.transform.GetComponentInChildren<Text>().text = LangManager.Instance["itemBonus_spill"];
        }
        else
        {
            spillBonus.SetActive(false);
        }
        if (_bonuses.ToLower().Contains("tip"))
        {
            tipBonus.SetActive(true);
            tipBonus.transform.GetComponentInChildren<Text>().text = LangManager.Instance["itemBonus_tip"];
        }
        else
        {
            tipBonus.SetActive(false);
        }
        
        _animator = _dialogBox.GetComponent<Animator>();
        _dialogBox.Choice(string.Empty, OnYesNewProduct, OnNoNewProduct, null, true);

        if (string.IsNullOrEmpty(_icon))
        {
            Singleton<IconManager>.Instance.LoadSprite(_dialogBox.iconImage, _product);
            _dialogBox.iconName.text = LangManager.Instance["itemName_" + _product];
        }
        else
        {
            Singleton<IconManager>.Instance.LoadSprite(_dialogBox.iconImage, _icon);
            _dialogBox.iconName.text = LangManager.Instance["itemName_" + _icon];
        }

        _animator.Play("WindowPopIn");
        _dialogBox.overrideClose = true;
        _currentItem = slotCandidate;

        (PlayerProfile.Data as TMPlayerData)[TMLevel.Instance.sceneNo].UnlockedProducts.Remove(_product);
        (PlayerProfile.Data as TMPlayerData)[TMLevel.Instance.sceneNo].UnlockedProducts.Remove(_icon);
    }

    /// <summary>
    /// Hides the dialogbox that has popped up and moves on to the next product
    /// </summary>
    private void CloseBubbleProduct()
    {
        _animator.Play("WindowPopOut");
        Utils.DelayedCall(this, Utils.GetAnimationClipDuration(_animator, "WindowPopOut"), () =>
        {
            _dialogBox = null;
            ShowNewProduct();
        });
    }

    /// <summary>
    /// Resolves the event where the player is going to consider swapping
    /// </summary>
    public void OnYesNewProduct()
    {
        TMLevel.Instance.menuMenuManager.ChangeItem(_currentItem, _product, _slot, _disable, _linkedSlot, _linkedItem);
        CloseBubbleProduct();
    }

    /// <summary>
    /// Resolves the event where the player is not going to consider swapping
    /// </summary>
    public void OnNoNewProduct()
    {
        CloseBubbleProduct();
    }

    #region New Slot Unlocked

    [Header("New Slot Unlocked")]
    public GameObject newSlotPrefab;
    private Canvas _canvas;
    private Camera _hudCamera;

    /// <summary>
    /// How fast the animation for the new/unlocked products will show in between each other
    /// </summary>
    public float intervalBetweenNewSlots = 0.5f;
    /// <summary>
    /// How long the new slots will be shown after they are discovered
    /// </summary>
    public float timeOfNewSlots = 5f;
    /// <summary>
    /// Set of all the slots - if one is missing, we know that it's a new slot, and will call a function to show
    /// </summary>
    private HashSet<SlotItem> _slots = new HashSet<SlotItem>();

    private List<SlotItem> _slotsToShow = new List<SlotItem>();

    /// <summary>
    /// Initializes the discovery of new slots; it counts the slots we see now and removes them from a list of new slots we have seen before, and shows us new slots we just found
    /// </summary>
    public void InitNewSlots()
    {
        _slots = new HashSet<SlotItem>();
        _slotsToShow = new List<SlotItem>();
        var profile = PlayerProfile.Data as TMPlayerData;
        _slots.UnionWith(FindObjectsOfType<SlotItem>());
        foreach (var slot in _slots)
        {
            if (!profile[TMLevel.Instance.sceneNo].UnlockedSlots.Contains(slot.name) &&
                slot.gameObject.activeInHierarchy &&
                !(slot is SlotItemSpecial))
            {
                profile[TMLevel.Instance.sceneNo].UnlockedSlots.Add(slot.name);
                _slotsToShow.Add(slot);
            }
        }
        Singleton<PlayerProfile>.Instance.SaveProfile();
        if (TMLevel.Instance.levelNo == 1)
        {
            return;
        }
        var canvas = GameObject.Find("Canvas");
        if (!canvas)
        {
            return;
        }
        _canvas = canvas.GetComponent<Canvas>();
        _hudCamera = _canvas.worldCamera;
        VisualizeNewSlots();
    }

    private void VisualizeNewSlots()
    {
        for (int i = 0; i < _slotsToShow.Count; ++i)
        {
            VisualizeNewSlot(i);
        }
    }

    private void VisualizeNewSlot(int i)
    {
        Utils.DelayedCall(this, i * intervalBetweenNewSlots, () =>
        {
            VisualizeNewSlot(_slotsToShow[i]);
        });
    }

    private void VisualizeNewSlot(SlotItem slotItem)
    {
        var go = UnityEngine.Object.Instantiate(newSlotPrefab) as GameObject;
        go.transform.SetParent(_canvas.transform);
        var rect = go.GetComponent<RectTransform>();
        Vector2 vp = Camera.main.WorldToViewportPoint(slotItem.spriteRenderer.transform.position);
        rect.anchorMin = vp;
        rect.anchorMax = vp;
        rect.anchoredPosition = vp;
        rect.localScale = Vector3.one;
        Vector3 pos = rect.position;
        pos.z = 100;
        rect.position = pos;
        go.GetComponent<Animator>().Play("NewProductShow");
        var all = go.transform.FindObjectsInchildrenOfTypeIncludingDeactivated<Text>();
        Text[] allText = all.ToArray();
        foreach (var t in allText)
        {
            try
            {
                t.text = LangManager.Instance[t.text];
            }
            catch
            {
                continue;
            }
        }
        Utils.DelayedCall(this, timeOfNewSlots, () =>
        {
            go.GetComponent<Animator>().Play("NewProductHide");
            Utils.DelayedCall(this, Utils.GetAnimationClipDuration(go.GetComponent<Animator>(), "NewProductHide"), () =>
            {
                Destroy(go);
            });

        });

    }
    #endregion

}
