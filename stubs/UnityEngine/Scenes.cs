// Stand-in for the Unity engine: scene loading and UnityEvents. Scenes are Unity assets and are not written:
// the host builds a scene's objects in its sceneLoaded handler; objects created then belong to that scene.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly List<string> Loaded = new List<string>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> _pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        /// <summary>Raised once a scene's objects are to be made: the host builds them here.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Names of the loaded scenes, in load order (stand-in only).</summary>
        public static IReadOnlyList<string> LoadedScenes { get { return Loaded; } }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            _pending.Add((sceneName, mode, op));
            return op;
        }

        public static bool UnloadScene(string sceneName)
        {
            if (!Loaded.Remove(sceneName)) return false;
            foreach (GameObject go in Loop.World.ToArray())
                if (go.scene == sceneName && go.transform.parent == null) Object.DestroyImmediate(go);
            return true;
        }

        /// <summary>Loads the scenes asked for since the last frame (called by the loop at a frame's start).</summary>
        internal static void ProcessPending()
        {
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var (name, mode, op) in pending)
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (GameObject go in Loop.World.ToArray())
                        if (go.scene != Loop.DontDestroyScene && go.transform.parent == null) Object.DestroyImmediate(go);
                    Loaded.Clear();
                }
                Loaded.Add(name);
                string was = Loop.CurrentScene;
                Loop.CurrentScene = name;
                Loop.LoadingScene = true;
                try { Loop.Deferred(() => sceneLoaded?.Invoke(new Scene { name = name }, mode)); }
                finally { Loop.LoadingScene = false; Loop.CurrentScene = mode == LoadSceneMode.Single || Loaded.Count == 1 ? name : was; }
                if (mode == LoadSceneMode.Single) Time.LevelLoaded();
                op.isDone = true;
            }
        }

        internal static void Reset()
        {
            Loaded.Clear();
            _pending.Clear();
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> Listeners = new List<Delegate>();
        public void RemoveAllListeners() { Listeners.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Listeners.Add(call); }
        /// <summary>
        /// Removes only the first registration equal to call. Unity's RemoveListener removes every
        /// registration with the same target and method, so a listener added twice is still called
        /// once after one removal here.
        /// </summary>
        public void RemoveListener(UnityAction call) { Listeners.Remove(call); }
        public void Invoke() { foreach (UnityAction a in Listeners.Cast<UnityAction>().ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Listeners.Add(call); }
        /// <summary>
        /// This also drops only the first equal registration, where Unity drops all of them.
        /// </summary>
        public void RemoveListener(UnityAction<T0> call) { Listeners.Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Listeners.Cast<UnityAction<T0>>().ToArray()) a(arg0); }
    }
}
