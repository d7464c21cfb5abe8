/*
 * A level-select menu whose buttons are named by a zero-based index. A click records which
 * timeline to play, then PlayLevel stores the scene and a one-based level name, advances the UI
 * state machine and unloads the selector scene.
 */
using UnityEngine;

public class Selector : BaseMenu
{
    public void OnIntroClick(GameObject go)
    {        
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Intro;

        PlayLevel (Utils.ToInt (go.name));
    }

    public void OnGameplayClick(GameObject go)
    {        
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Gameplay;

        PlayLevel (Utils.ToInt (go.name));
    }

    public void OnOutroClick(GameObject go)
    {
        TMInitManager.choosenTimeline = TMLevel.TimelineType.Outro;

        PlayLevel (Utils.ToInt (go.name));
    }

    public void PlayLevel(int i) {

        i = i + 1;
        
        TMInitManager.codeRev = 2;
        TMInitManager.currentScene = TMStatics.scene;
        // The index is shifted to one-based here, so a button named 0 gives a level name ending in
        // _1.
        TMInitManager.currentLevel = TMStatics.scene [1] + "_" + i;
        TMUIManager.Instance.ChangeFSMState ("OnComplete");
        Singleton<BaseSceneManager>.Instance.UnloadLevel ("SelectorUI");
    }

    public override void OnExitButton ()
    {        
    }
}
