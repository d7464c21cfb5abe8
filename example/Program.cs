// The start: does Unity's part and no more. It loads the first scene, builds the objects each scene holds
// (scenes are Unity assets, not written here), steps the stand-in engine's loop and prints what the game logs.
using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

internal static class Program
{
    private static void Main()
    {
        Loop.Echo = Console.WriteLine;

        SceneManager.sceneLoaded += (scene, mode) =>
        {
            switch (scene.name)
            {
                case "Preloader":
                    AndroidScenePreloader preloader = new GameObject("Preloader").AddComponent<AndroidScenePreloader>();
                    preloader.dog = new GameObject("Dog").AddComponent<Animator>();
                    break;
                case "Init":
                    new GameObject("LangManager").AddComponent<LangManager>();
                    new GameObject("TMInitManager").AddComponent<TMInitManager>();
                    break;
            }
        };

        SceneManager.LoadScene("Preloader");
        Loop.Run(3f);
    }
}
