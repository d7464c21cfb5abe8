/*
 * Plays a named animator state only when the level's timeline is in gameplay and the usable has a
 * current state that is neither playing a scene nor requiring set-up.
 */
using UnityEngine;

public class AnimEndEvent : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private Usable _usable;

    private void ChangeAnimByCondition(string newAnimName)
    {
        if (Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay)
            return;
        var currentUsableState = _usable.GetCurrentState();
        if (currentUsableState == null || currentUsableState is StatePlayingScene || currentUsableState is StateRequireSetUp)
            return;
        _animator.Play(newAnimName);
    }
}
