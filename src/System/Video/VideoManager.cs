/*
 * Plays a named video full screen from the streaming assets folder, then schedules a completion
 * hook.
 */
using UnityEngine;

public class VideoManager : Singleton<VideoManager>
{
    public VideoManager()
    {
    }

    public bool IsPlaying
    {
        get
        {
            return false;
        }
    }

    public void Play(string videoFileName)
    {
        Debug.Log("Play " + videoFileName);
        string path = "file://" + Application.streamingAssetsPath +"/FullScreenVideo/"+ videoFileName.Replace(".ogv", ".mp4");

        Handheld.PlayFullScreenMovie(path, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
        Utils.WaitFrame(this, OnVideoComplete);
    }

    protected virtual void OnVideoComplete()
    {
    }
}
