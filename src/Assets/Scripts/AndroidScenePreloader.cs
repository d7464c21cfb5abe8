/*
 * Plays the loading-screen animation on the assigned animator and, in Start, asynchronously loads
 * the scene named by levelName, with the frame rate capped at 30 from Awake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AndroidScenePreloader : MonoBehaviour
{
    public Animator dog;
    public string levelName = "Init";
    private AsyncOperation async;

    private void Awake()
    {
        Application.targetFrameRate = 30;
    }

    private void Start()
    {
        dog.Play("loadscreen");
        StartLoading();
    }

    public void StartLoading()
    {
        StartCoroutine(Load());
    }

    IEnumerator Load()
    {
        async = SceneManager.LoadSceneAsync(levelName);
        yield return async;
    }
}
