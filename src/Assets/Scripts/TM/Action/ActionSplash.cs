/*
 * Shows an intro splash on the scene's PopUp, if one exists, then continues through the base Fire.
 */
using UnityEngine;

public class ActionSplash : Action
{
    public override void Fire()
    {
        PopUp splashController = FindObjectOfType<PopUp>();
        if(splashController != null)
        {
            // With no image, the chapter intro for the current scene number is shown; otherwise
            // that image is streamed for the action's duration.
            if(string.IsNullOrEmpty(aData.img))
            {
                splashController.OnChapterIntro(Singleton<TMLevel>.Instance.sceneNo);
            }
            else
            {
                splashController.OnStreamingIntro(aData.img, Utils.ToFloat(aData.duration));
            }            
        }
        base.Fire();
    }
}
