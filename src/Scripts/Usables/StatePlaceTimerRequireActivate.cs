/// <summary>
/// Keeps the slot item hidden, and every click requests the "controllableEmpty" action, which is
/// then ignored when it fires. Any other fired action hides the item again, marks a device chain in
/// progress, sends OnService and notifies the usable. Timeouts and completions do nothing, so only
/// a non-empty action fire advances the usable.
/// </summary>
public class StatePlaceTimerRequireActivate : UsableState
{
    private SlotItem _slotItem;
    private bool _itemPickedUp;
    private bool _deviceChainInProgress;
    private string _itemId = string.Empty;

    public override void Start()
    {
        base.Start();
        _slotItem = GetComponent<Usable>().GetUsableSlotItem();
        _slotItem.spriteRenderer.enabled = false;
    }

    public override void OnMouseUp()
    {
        reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
        base.OnMouseUp();
    }

    public override void OnActionFire(Action action)
    {
        if (action.aData.id == "controllableEmpty")
        {
            return;
        }
        _itemPickedUp = false;
        _deviceChainInProgress = true;
        _slotItem = GetComponent<Usable>().GetUsableSlotItem();
        _slotItem.spriteRenderer.enabled = false;
        Usable usable = GetComponent<Usable>();
        usable.SendFSMEvent("OnService");
        usable.OnStateFire(this);
    }

    public override void OnActionTimeout(Action action)
    {
    }

    public override void OnActionComplete(Action action)
    {
    }
}
