/*
 * Plays a randomly chosen animation emote, sound or both when the parent character is clicked,
 * then restores the character. OnMouseUp picks one args entry by weighted chance and detaches the
 * character from its leader. It then reuses the character's existing Action, or adds a temporary
 * ActionSimple, to carry the emote. After 0.5 seconds, RestorePreviousData puts the old emote back
 * or destroys the temporary action, and reattaches the leader. _busy blocks further clicks until
 * 0.2 seconds after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
class AnimateAndSoundOnClickStruct
{
    public int chance;
    public string soundClip;
    public string animationClip;
}

class AnimateAndSoundOnClick : MonoBehaviour
{

    public List<AnimateAndSoundOnClickStruct> args;

    bool _busy;

    bool _hadAction;

    string _emot;

    Animator _animator;

    Character _character;

    Character _leader;

    Action _currentAction;


    void Start()
    {
        _animator = transform.parent.gameObject.GetComponent<Animator>();
        _character = transform.parent.gameObject.GetComponent<Character>();
        _leader = _character.leader;
    }

    void OnMouseUp()
    {
        if (Time.timeScale == 0) return;
        // Clicks are ignored while busy, when any entry has neither a sound nor an animation, or
        // when the chances do not add up to exactly 100.
        if (_busy || args.Any(arg => arg.soundClip.Length + arg.animationClip.Length == 0)
            || args.Select(arg => arg.chance).Aggregate((sum, next) => sum + next) != 100) return;

        _busy = true;

        if (_leader) _character.leader = null;

        _currentAction = _character.GetComponent<Action>();
        if (!_currentAction)
        {
            _currentAction = _character.gameObject.AddComponent<ActionSimple>();
            ActionData data = new ActionData(BalanceSheet.Instance.actionSheet["actionReactToClick"], false);
            _currentAction.Init(data);
        }
        else
        {
            _hadAction = true;
            _emot = _currentAction.aData.emot;
        }

        string animationClip = string.Empty;
        string soundClip = string.Empty;

        // Weighted pick: with chances 30 and 70, a roll from 1 to 30 selects the first entry and a
        // roll from 31 to 100 selects the second.
        int randomResult = UnityEngine.Random.Range(1, 101);
        int passedChance = 0;

        foreach (AnimateAndSoundOnClickStruct arg in args)
        {
            if (arg.chance + passedChance >= randomResult)
            {
                animationClip = arg.animationClip;
                soundClip = arg.soundClip;
                break;
            }

            passedChance += arg.chance;
        }

        if (animationClip.Length > 0) _currentAction.aData.emot = animationClip;
        if (soundClip.Length > 0) SoundManager.Instance.TryPlaySound(soundClip, 0);

        Utils.DelayedCall(this, 0.5f, () => {
            RestorePreviousData();
        });
    }

    void RestorePreviousData()
    {
        if (!_hadAction && _character.GetComponent<Action>() == _currentAction) Destroy(_currentAction);
        else _currentAction.aData.emot = _emot;       
        _hadAction = false;

        _character.leader = _leader;

        Utils.DelayedCall(this, 0.2f, () => {
            _busy = false;
        });
    }
}
