/*
 * Pauses fired particle effects while the level info is showing and restarts the same objects when
 * it is closed.
 */
using System.Linq;
using UnityEngine;

internal class MeggieLevelInfo : LevelInfo {

    AnimParticleEvent[] _ape;

    public override void OnStart()
    {
        base.OnStart();
        
        _ape = FindObjectsOfType<AnimParticleEvent>().Where(a => a.isFired).ToArray();
        // Where and ToArray never return null, so this check always passes; the check in
        // CloseButtonEvent covers a close before OnStart has run.
        if(_ape != null)
        {
            foreach (var ape in _ape)
            {
                ape.StopEmitting();
            }
        }
    }

    public override void CloseButtonEvent()
    {
        base.CloseButtonEvent();

        if (_ape != null)
        {
            foreach (var ape in _ape)
            {
                ape.StartEmitting();
            }
        }
    }
}
