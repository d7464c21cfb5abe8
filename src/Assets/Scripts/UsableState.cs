/*
 * StatePickOnce lets a slot item be picked by click and removes it from the scene once picked. It
 * listens to Inventory.OnItemRemove from Start until OnDestroy. When an item with the same id
 * leaves an inventory, it reactivates the object and flies an image back, showing the item sprite
 * only when the image arrives.
 */
using UnityEngine;
using System;
using System.Linq;

internal class StatePickOnce : UsableState
{
    public override void Start()
    {
        base.Start();
        Inventory.OnItemRemove += this.OnItemDrop;
    }

    public void OnDestroy()
    {
        Inventory.OnItemRemove -= this.OnItemDrop;
    }

    /// <summary>
    /// Whene item is picked, remove it from the scene
    /// </summary>
    public override void PickItem()
    {
        Inventory currentInventory = GameObject.Find(Singleton<TMLevel>.Instance.playableCharacter).GetComponent<Inventory>();
        // The object is hidden only if the playable character's inventory already lists this item
        // id before base.PickItem runs.
        if (currentInventory.items.Contains(GetComponent<SlotItem>().itemId))
        {
            this.gameObject.SetActive(false);
        }
        base.PickItem();
    }

    void OnItemDrop(int itemsCount, string itemId)
    {
        if (itemId == GetComponent<SlotItem>().itemId)
        {
            //gameObject is being unblocked by event because some of slot items don't have PickOnce state at all
            gameObject.SetActive(true);
            gameObject.transform.Find("Item").GetComponent<SpriteRenderer>().enabled = false;
            gameObject.GetComponentInChildren<Collider2D>().enabled = true;

            GameObject newImage = Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject;
            newImage.GetComponent<ImageMover>().Launch(itemsCount, gameObject.transform.Find("Item").gameObject, itemId);
            newImage.GetComponent<ImageMover>().SetOnReachAction(delegate { gameObject.transform.Find("Item").GetComponent<SpriteRenderer>().enabled = true; });
        }
    }

    /// <summary>
    /// Pick item if it's active
    /// </summary>
    public override void OnMouseUp()
    {
        if(isBlocked)
        {
            return;
        }

        // Clicks count only during the Gameplay timeline and only while the level is not paused.
        if (Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay || Singleton<TMLevel>.Instance.isPaused)
        {
            return;
        }
        Inventory currentInventory = GameObject.Find(Singleton<TMLevel>.Instance.playableCharacter).GetComponent<Inventory>();
        // The collider is disabled only when the tray has room, yet the base click handling runs
        // either way.
        if (currentInventory.Count < Singleton<TMLevel>.Instance.traySize)
        {
            GetComponentInChildren<Collider2D>().enabled = false;
        }
        base.OnMouseUp();
    }
}
