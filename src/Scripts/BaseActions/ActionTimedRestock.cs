using System.Linq;
using UnityEngine;

public class ActionTimedRestock : ActionPickStocker
{
    private string replaced = string.Empty;

    public override void Fire()
    {
        base.Fire();

        if(aData.emot == "no_no")
        {
            return;
        }

        Usable _target = GetActionUsable();

        if(_target != null)
        {
            _target.PlayUseAnimation();
        }

        SlotItem slotToServe =
            targetUsable.GetComponent<Stocker>()
                .stockerItems
                .FirstOrDefault();
        if(slotToServe)
        {
            // Shows the moving image of the serve slot to place it
            GameObject _object = Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject;
            ImageMover _mover = _object.GetComponent<ImageMover>();
            _mover.Launch(slotToServe.gameObject, targetUsable.gameObject, slotToServe.itemId, true);
            // Update to open
            SlotItem slot = targetUsable.GetUsableSlotItem();
            slot.spriteRenderer.enabled = true;
            replaced = slot.itemId;
            Singleton<IconManager>.Instance.LoadSprite(slot.spriteRenderer, slotToServe.itemId.Replace("stock", "iron"));
        }
        else
        {
            SlotItem slot = targetUsable.GetUsableSlotItem();
            slot.spriteRenderer.enabled = true;
            replaced = slot.itemId;
            Singleton<IconManager>.Instance.LoadSprite(slot.spriteRenderer, slot.itemId.Replace("stock", "iron"));
        }
    }

    public override void OnComplete()
    {
        SlotItem slot = targetUsable.GetUsableSlotItem();
        slot.spriteRenderer.enabled = true;
        if(this.replaced != string.Empty)
        // Update to open
            Singleton<IconManager>.Instance.LoadSprite(slot.spriteRenderer, this.replaced);
        offset = 1; // We know that at this point we decremented the stocker contents, but it is not updated here so we need to offset it
        base.OnComplete();
    }
}
