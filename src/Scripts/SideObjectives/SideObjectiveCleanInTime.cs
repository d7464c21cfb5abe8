/*
 * Times up to three dirty tables at once and fails the objective when any one of them stays dirty
 * for param seconds. A table that reports becoming dirty takes a slot with a fresh timer, and
 * cleaning that table releases its slot. Each frame the occupied timers tick down, and the meter
 * shows the smallest remaining time in whole seconds. With no table pending the meter is held
 * full. Slots are packed at the front of two parallel arrays, with _currFreeSlotIndex counting
 * them, and a looping timer sound plays while tables are waiting.
 */
using UnityEngine;
using System.Collections;
using System;

public class SideObjectiveCleanInTime : SideObjective
{
    private float _timeDelta;
    /// <summary>
    /// Number of occupied slots, which is also the index the next registered table is written to.
    /// </summary>
    private int _currFreeSlotIndex;

    /// <summary>
    /// Maximum number of tables timed at once; a dirty report arriving while every slot is taken is
    /// not registered.
    /// </summary>
    private int _slotsCount = 3;
    /// <summary>
    /// Remaining seconds for each slot, matched to _cooldownId by index.
    /// </summary>
    private float[] _cooldown;
    /// <summary>
    /// Instance id of the table in each slot; zero marks an empty entry, which SortSlots relies on
    /// when compacting.
    /// </summary>
    private int[] _cooldownId;

    public SideObjectiveCleanInTime()
        : base()
    {

    }

    public override void Start()
    {
        base.Start();
        // The objective starts out counted as achieved, and Update only runs the timers while this
        // flag stays true.
        sideObjectiveInfo.sideObjectiveCompleted = true;
        _cooldown = new float[_slotsCount];
        _cooldownId = new int[_slotsCount];
    }

    public override void UpdateMeter()
    {
        if (_sideObjectiveFill == null)
            return;
        // Fill is counter divided by param, so 4 seconds left of a 10-second param gives 0.4.
        _sideObjectiveFill.fillAmount = sideObjectiveInfo.counter / (float)Utils.ToInt(sideObjectiveInfo.param);
    }

    private void ResetMeter()
    {
        sideObjectiveInfo.counter = Utils.ToInt(sideObjectiveInfo.param);
        UpdateMeter();
    }

    private void Update()
    {
        if (!isActive)
            return;

        if (!sideObjectiveInfo.sideObjectiveCompleted)
            return;

        // No table is waiting, so the meter stays full instead of counting down.
        if (_currFreeSlotIndex <= 0)
        {
            ResetMeter();
        }
        else
            UpdateCooldowns();
    }

    void UpdateCooldowns()
    {
        // Starting value that the first occupied slot's timer replaces in the loop below.
        float lowestTime = 100;
        if (_currFreeSlotIndex > 0)
        {
            for (int i = 0; i < _currFreeSlotIndex; i++)
            {
                _cooldown[i] -= Time.deltaTime;
                // Keeps the most urgent table, since one expired timer is enough to fail.
                if (_cooldown[i] < lowestTime) lowestTime = _cooldown[i];
            }
        }

        if (lowestTime <= 0)
            lowestTime = 0;

        // The cast truncates, so a timer at 0.7 seconds already reads 0 and triggers the failure
        // below.
        sideObjectiveInfo.counter = (int)lowestTime;
        UpdateMeter();
        if (sideObjectiveInfo.counter <= 0)
        {
            Fail();
            Singleton<SoundManager>.Instance.StopLoopingSound("TimerCountingLoop");
            Singleton<SoundManager>.Instance.StopLoopingSound("TimerCountingLoop");
            Singleton<SoundManager>.Instance.StopLoopingSound("TimerCountingLoop");

        }

    }

    bool SlotRegistered(int id)
    {
        if (_currFreeSlotIndex > 0)
        {
            for (int i = 0; i < _currFreeSlotIndex; i++)
            {
                if (_cooldownId[i] == id)
                    return true;
            }
        }
        return false;
    }

    void RegisterSlot(int id)
    {
        // A table that is already timed keeps its running timer when it reports dirty again, and a
        // new table is dropped when all slots are full.
        if (!SlotRegistered(id) && _currFreeSlotIndex < _slotsCount)
        {
            _cooldownId[_currFreeSlotIndex] = id;
            _cooldown[_currFreeSlotIndex] = Utils.ToFloat(sideObjectiveInfo.param);
            _currFreeSlotIndex++;
        }
    }

    void UnregisterSlot(int id)
    {
        if (SlotRegistered(id))
        {
            for (int i = 0; i < _currFreeSlotIndex; i++)
            {
                if (_cooldownId[i] == id)
                {
                    // Zeroed entries count as empty and are squeezed out by SortSlots.
                    _cooldownId[i] = 0;
                    _cooldown[i] = 0;
                }
            }

            SortSlots();
        }
        // Silences the timer sound once no table is left waiting.
        if (_currFreeSlotIndex <= 0)
        {
            Singleton<SoundManager>.Instance.StopLoopingSound("TimerCountingLoop");
        }

    }

    /// <summary>
    /// Compacts the occupied slots to the front in their original order and recounts them; for
    /// example ids [5, 0, 9] become [5, 9, 0] with a count of 2.
    /// </summary>
    void SortSlots()
    {
        float[] _cooldownTemp = new float[_slotsCount];
        int[] _cooldownIdTemp = new int[_slotsCount];
        for (int j = 0; j < _slotsCount; j++)
        {
            _cooldownIdTemp[j] = _cooldownId[j];
            _cooldownTemp[j] = _cooldown[j];
            _cooldown[j] = 0;
            _cooldownId[j] = 0;
        }

        _currFreeSlotIndex = 0;

        for (int i = 0; i < _slotsCount; i++)
        {
            if (_cooldownIdTemp[i] != 0)
            {
                _cooldownId[_currFreeSlotIndex] = _cooldownIdTemp[i];
                _cooldown[_currFreeSlotIndex] = _cooldownTemp[i];
                _currFreeSlotIndex++;
            }
        }
    }

    public void OnDirtStateChange(int id, bool isClean)
    {
        if (!isClean)
        {
            // Starts the sound only if it is not already looping, so several dirty tables share
            // one loop.
            if (!Singleton<SoundManager>.Instance.IsLoopingSoundPlaying("TimerCountingLoop"))
            {
                int playerId;
                Singleton<SoundManager>.Instance.TryPlayLoopingSound("TimerCountingLoop", out playerId);
            }
            RegisterSlot(id);
        }
    }

    public void OnTableCleaning(object sender, Hashtable args)
    {
        ActionCleanTable act = sender as ActionCleanTable;
        if (act)
        {
            // This id must equal the one passed to OnDirtStateChange for the same table, or that
            // table's slot is never released.
            int id = act.targetUsable.GetComponent<StateTableRequireCleaning>().gameObject.GetInstanceID();
            UnregisterSlot(id);
        }
    }

    protected override void Init()
    {
        if (_isInit)
            return;
        base.Init();
        // Both subscriptions are removed again in OnDestroy.
        Action.OnActionFireEv += OnTableCleaning;
        StateTableRequireCleaning.OnDirtStateChange += OnDirtStateChange;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        StateTableRequireCleaning.OnDirtStateChange -= OnDirtStateChange;
        Action.OnActionFireEv -= OnTableCleaning;
    }
}
