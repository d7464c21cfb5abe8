/*
 * Resolves animation clips by character and animation name, loading each from Resources on first
 * request and caching the result per character. The mood overload turns a mood into a name prefix,
 * and the plain overload passes an empty prefix, so every GetAnimation call ends in the prefix
 * overload and its cache. UnloadAnimations empties the cache, after which clips are loaded again
 * on demand.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationManager : Singleton<AnimationManager>
{
    /// <summary>
    /// Outer key is the character name as passed in; inner key is prefix plus animation name, so
    /// each mood of one animation gets its own entry.
    /// </summary>
    Dictionary<string, Dictionary<string, AnimationClip>> _animations = new Dictionary<string, Dictionary<string, AnimationClip>>();

    const string PATH = "Prefabs/Actors/Animator/";

    public void PreLoadAnimations(string name)
    {
    }

    public void UnloadAnimations()
    {
        _animations.Clear();
    }

    public AnimationClip GetAnimation(string characterName, string animation)
    {
        return GetAnimation(characterName, animation, string.Empty);
    }

    public AnimationClip GetAnimation(string characterName, string animation, Character.CharacterMood mood)
    {
        string prefix = string.Empty;
        switch (mood)
        {
            case Character.CharacterMood.normal: break;
            case Character.CharacterMood.angry: prefix = "angry_"; break;
            case Character.CharacterMood.happy: prefix = "happy_"; break;
            default: break;
        }

        return GetAnimation(characterName, animation, prefix);
    }

    public AnimationClip GetAnimation(string characterName, string animation, string prefix)
    {
        // Null or empty names return null before anything is added to the cache.
        if (string.IsNullOrEmpty(characterName) || string.IsNullOrEmpty(animation))
        {
            return null;
        }

        if (!_animations.ContainsKey(characterName))
        {
            _animations.Add(characterName, new Dictionary<string, AnimationClip>());
        }

        AnimationClip ac = null;
        string finalAnimationName = prefix + animation;

        if (!_animations[characterName].TryGetValue(finalAnimationName, out ac))
        {
            // The folder is the character name with every "Play" and "Direct" removed and
            // underscores turned into folder separators, e.g. "PlayChef_Red" with prefix "angry_"
            // and "walk" loads Prefabs/Actors/Animator/Chef/Red/angry_walk.
            ac = Resources.Load<AnimationClip>(PATH + characterName.Replace("Play", string.Empty).Replace("Direct", string.Empty).Replace('_', '/') + "/" + finalAnimationName);
            // When no prefixed clip exists, the unprefixed clip from the same folder is used
            // instead.
            if (!ac)
            {
                ac = Resources.Load<AnimationClip>(PATH + characterName.Replace("Play", string.Empty).Replace("Direct", string.Empty).Replace('_', '/') + "/" + animation);
            }
            // The result is stored under the prefixed name even when it came from the fallback or
            // both loads returned null, so later calls return it without loading again until
            // UnloadAnimations.
            _animations[characterName].Add(finalAnimationName, ac);
        }

        return ac;
    }


    public bool HasAnimation(string characterName, string animation)
    {
        // Only the cache is checked, not Resources, and the name must include any prefix because
        // entries are keyed that way.
        if (_animations.ContainsKey(characterName) && _animations[characterName].ContainsKey(animation))
        {
            return true;
        }
        return false;
    }

}
