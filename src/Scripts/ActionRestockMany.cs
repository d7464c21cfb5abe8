/*
 * Restocks a target stocker up to its capacity in one action. Fire checks for free slots. If the
 * stocker is full, it only marks the action with the "no_no" emotion. Otherwise it starts a
 * looping sound and either plays a child particle system or sends one moving image that adds an
 * item when it arrives. OnComplete then either trims the character's queued actions on the same
 * usable, or schedules one increment per remaining free slot and stops the particles and the sound
 * after the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class ActionRestockMany : Action
{
    private string _sound = string.Empty;

    private int _soundId;

    public override void Fire()
    {
        base.Fire();
        // The usable's own Stocker is the source, and its targetStocker is the one being filled.
        Stocker _target = targetUsable.GetComponent<Stocker>().targetStocker;
        // Restocks only when there is room, e.g. max 5 and count 3 leaves 2 free slots.
        if(_target.maxItemsAmount > _target.stockerCount)
        {
            _sound = targetUsable.GetComponent<Stocker>().restockManySound;

            if(! string.IsNullOrEmpty(_sound))
            {
                // The id is kept in a field so the delayed call in OnComplete can stop this same
                // loop.
                Singleton<SoundManager>.Instance.TryPlayLoopingSound(_sound, out this._soundId);
            }
            ParticleSystem _particle = targetUsable.GetComponentInChildren<ParticleSystem>();
            if(_particle)
            {
                _particle.Play();
            }
            else
            {
                Stocker _usableStocker = targetUsable.GetComponent<Stocker>();
                float _distance = 0;
                float _offset = 0.5f;
                int _stockCount = 0;
                if(_usableStocker.targetStocker)
                {
                    _stockCount = _usableStocker.targetStocker.stockerCount;
                }
                int _freeSlots = _usableStocker.targetStocker.maxItemsAmount - _stockCount;
                _distance = (_freeSlots - _offset)*0.5f;
                string _itemId = string.Empty;
                SlotItem _slot = null;
                if (_usableStocker.targetStocker.targetSprite != null) {
                    // Uses the item id of the first non-null target slot that has one, and
                    // otherwise the target stocker usable's slot item.
                    _slot = _usableStocker.targetStocker.targetSprite.FirstOrDefault(s => s != null && !string.IsNullOrEmpty(s.itemId));
                }
                _itemId = _slot ? _slot.itemId : _usableStocker.targetStocker.GetComponent<Usable>().GetUsableSlotItem().itemId;
                ImageMover _moving = ((GameObject) Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject)))).GetComponent<ImageMover>();
                // The increment runs only when the image reaches the target stocker.
                _moving.SetOnReachAction(() => {_usableStocker.targetStocker.IncrementVal(true);});
                _moving.Launch(targetUsable.gameObject, _usableStocker.targetStocker.gameObject, _itemId, true);
            }
        }
        else
        {
            // This emotion is the flag OnComplete checks to choose the full-stocker path.
            aData.emot = "no_no";
        }
    }

    public override void OnComplete()
    {
        if(aData.emot == "no_no")
        {
#pragma warning disable
            Usable _target = GetActionUsable();
            Controllable _char = GetComponent<Controllable>();
            List<Controllable.ActionChainElement> remList = new List<Controllable.ActionChainElement>();
            // Collects every queued element aimed at the same usable, keeps the first of them, and
            // removes the rest from the chain.
            remList.AddRange(_char._actionChain.Where(aCE => aCE.targetUsable == _target));
            if(remList.Count > 0)
            {
                remList.RemoveAt(0);
            }
            foreach (Controllable.ActionChainElement r in remList)
            {
                _char._actionChain.Remove(r);
            }
#pragma warning restore
            base.OnComplete();
        }
        else
        {
        this._isFired = true;
        this._duration = 100f;
        Stocker targetStocker = targetUsable.GetComponent<Stocker>().targetStocker;
        ParticleSystem ps = targetUsable.GetComponentInChildren<ParticleSystem>();
        Stocker _usableStocker = targetUsable.GetComponent<Stocker>();
        string sprite = string.Empty;
        SlotItem _slot = null;
        if (_usableStocker.targetStocker.targetSprite != null) {
            _slot = _usableStocker.targetStocker.targetSprite.FirstOrDefault(s => s != null && !string.IsNullOrEmpty(s.itemId));
        }
        sprite = _slot ? _slot.itemId : _usableStocker.targetStocker.GetComponent<Usable>().GetUsableSlotItem().itemId;
        // The free count is read again here, e.g. max 5 and count 3 gives two scheduled
        // increments.
        int numToRestock = targetStocker.maxItemsAmount - targetStocker.stockerCount;
        for(int i = 0; i < numToRestock; i++)
        {
            bool lastOne = (i == numToRestock - 1);
            // Spaces each step by the action duration, e.g. a duration of 0.5 fires at 0 and 0.5
            // seconds.
            Utils.DelayedCall(targetStocker, i * Utils.ToFloat(aData.duration), () =>
                {
                    if(lastOne)
                    {
                        if(ps)
                        {
                            // After the final step, the particles stop 0.2 seconds later and the
                            // sound 0.8 seconds later.
                            Utils.DelayedCall(targetStocker, 0.2f, () =>{ps.Stop();}, false);
                        }

                        if(! string.IsNullOrEmpty(_sound))
                        {
                            Utils.DelayedCall(targetStocker, 0.8f, () =>
                                {
                                    Singleton<SoundManager>.Instance.StopLoopingSound(_soundId);
                                }, false);
                        }
                    }
                    // With particles, items are added directly, and without them, each item flies
                    // in as an image that increments on arrival.
                    if(ps)
                    {
                        targetStocker.IncrementVal(false);
                    }
                    else
                    {
                        ImageMover _moving = ((GameObject) Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject)))).GetComponent<ImageMover>();
                        _moving.SetOnReachAction(() => {_usableStocker.targetStocker.IncrementVal(true);});
                        _moving.Launch(targetUsable.gameObject, _usableStocker.targetStocker.gameObject, sprite, true);
                    }

                }, false);
        }
        // Completion is reported at once, while the scheduled increments are still pending.
        base.OnComplete();
        }
    }
}
