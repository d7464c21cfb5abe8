/*
 * Tracks additive and single scene loads plus a separate HUD scene, and runs queued callbacks once
 * loading finishes. Load calls store an AsyncOperation per scene name. Update polls those
 * operations each frame. A finished scene sits in _justLoaded for one frame before moving to
 * _loadedScenes, and only then are its DoWhenSceneLoaded callbacks run. DoWhenAllLoaded and
 * DoWhenHUDLoaded callbacks either run immediately or wait in lists that Update drains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class BaseSceneManager : Singleton<BaseSceneManager> {
    public static string HUD_SCENE_NAME = "Hud";

    private AsyncOperation _hudOperation;
    private bool _isHUDLoaded;
    /// <summary>
    /// Pending scene loads keyed by scene name; an entry is removed once its operation is done.
    /// </summary>
    private Dictionary<string, AsyncOperation> _levelOperations = new Dictionary<string, AsyncOperation>();
    private List<string> _loadedScenes = new List<string>();
    private List<string> _keysToRemove = new List<string>();
    /// <summary>
    /// Scenes whose load finished this frame but are not yet in _loadedScenes. This covers the
    /// one-frame gap so a reload request in between is refused.
    /// </summary>
    private List<string> _justLoaded = new List<string>();

    public static event Action<string> OnLevelLoaded;
    public static event Action<string> OnLevelUnloaded;
    public static event System.Action OnHUDLoaded;
    public static event System.Action OnHUDUnloaded;

    protected virtual void Start() {
    }

    protected virtual void OnDestroy() {

    }

    //LOAD
    public void LoadLevel(string name, bool additive = true) {
        // A name is refused if it is loaded, still loading, or in the one-frame handoff. Only one
        // operation can ever exist per name.
        if (_loadedScenes.Contains(name)) {
            Debug.LogWarning("Scene '" + name + "' already loaded");
            return;
        }

        if (_levelOperations.ContainsKey(name)) {
            Debug.LogWarning("Scene '" + name + "' already loading");
            return;
        }

        if (_justLoaded.Contains(name)) {
            Debug.LogWarning("Scene '" + name + "' just loaded");
            return;
        }

        try {
            var operation = SceneManager.LoadSceneAsync(name, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            _levelOperations.Add(name, operation);
        } catch (Exception e) {
            Debug.LogWarning(e.Message);
        }
    }

    /// <summary>
    /// Starts the load and queues the action for the frame after the scene counts as loaded. If the
    /// scene is already loaded, the action runs at once.
    /// </summary>
    public void LoadLevel(string name, System.Action action, bool additive = true) {
        LoadLevel(name, additive);
        DoWhenSceneLoaded(name, action, true);
    }

    public virtual void UnloadLevel(string name) {
        // Only scenes tracked as fully loaded are unloaded. Unused assets are released in either
        // case.
        if (_loadedScenes.Remove(name)) {
            SceneManager.UnloadScene(name);
        }

        Resources.UnloadUnusedAssets();
    }

    //Hud Load
    public virtual void LoadHUD() {
        // Resets the flag even when a HUD load is already pending, so DoWhenHUDLoaded callbacks
        // queue instead of running.
        _isHUDLoaded = false;

        if (_hudOperation != null) {
            return;
        }

        try {
            _hudOperation = SceneManager.LoadSceneAsync(HUD_SCENE_NAME, LoadSceneMode.Additive);
        } catch (Exception e) {
            Debug.LogWarning(e.Message);
        }
    }

	public virtual void LoadHUD(System.Action action) {
		_isHUDLoaded = false;

		// The callback is queued before the load starts. Because the flag was just cleared, it is
		// always deferred to ResolveOnHUDLoad.
		DoWhenHUDLoaded(action);
		LoadHUD();
	}

    public virtual void UnloadHUD() {
        SceneManager.UnloadScene(HUD_SCENE_NAME);
        Resources.UnloadUnusedAssets();

        _isHUDLoaded = false;
    }

    public bool IsHUDLoaded() {
        return _isHUDLoaded;
    }

    public bool IsSceneLoaded(string name) {
        return _loadedScenes.Contains(name);
    }

    public bool IsDoneLoading() {
        // Ignores scenes still in _justLoaded. On the frame a scene's operation finishes,
        // ResolveOnAllLoad can run before that scene's own callbacks, which wait one more frame.
        return _hudOperation == null && _levelOperations.Count == 0;
    }

    private void Update() {
        if (_hudOperation != null && _hudOperation.isDone) {
            _hudOperation = null;
            // The HUD counts as loaded one frame after the operation finishes, and its queued
            // callbacks run then. OnHUDLoaded fires immediately.
            Utils.WaitFrame(this, () => {
                _isHUDLoaded = true;
                ResolveOnHUDLoad();
            });
            try {
                OnHUDLoaded();
            } catch {
                /* Sei lá essa stream pode não ter sido implementada*/
            }
        }

        if (_levelOperations.Count > 0) {
            // Finished keys are collected first and removed after the loop, because the dictionary
            // cannot change while its keys are being enumerated.
            _keysToRemove.Clear();

            foreach (var key in _levelOperations.Keys) {
                if (_levelOperations[key] == null || _levelOperations[key].isDone) {
                    _keysToRemove.Add(key);
                    _justLoaded.Add(key);

                    // Copied into a local so the deferred closure keeps this iteration's scene
                    // name.
                    var delegateKey = key;
                    Utils.WaitFrame(this, () => {
                        _justLoaded.Remove(delegateKey);
                        _loadedScenes.Add(delegateKey);
                        ResolveOnSceneLoad(delegateKey);
                    });

                    try {
                        OnLevelLoaded(key);
                    } catch {
                        /* Sei lá essa stream pode não ter sido implementada*/
                    }
                }
            }

            foreach (var key in _keysToRemove) {
                _levelOperations.Remove(key);
            }
        }

        // Runs every frame that nothing is loading. It is a no-op when the list is empty.
        if (IsDoneLoading()) {
            ResolveOnAllLoad();
        }
    }

    // Chamadas para quando tudo carregar
    private List<System.Action> _onAllLoaded = new List<System.Action>();

    public void DoWhenAllLoaded(System.Action action) {
        if (IsDoneLoading()) {
            try {
                action();
            } catch (Exception e) {
                Debug.LogError(e.Message + e.StackTrace);
            }
        } else {
            if (_onAllLoaded == null)
                _onAllLoaded = new List<System.Action>();
            _onAllLoaded.Add(action);
        }
    }

    private void ResolveOnAllLoad() {
        foreach (var action in _onAllLoaded) {
            try {
                action();
            } catch (Exception e) {
                Debug.LogError(e.Message + e.StackTrace);
            }
        }

        _onAllLoaded.Clear();
    }
    
    // Chamadas para quando uma fase caregar
    private Dictionary<string, List<System.Action>> _onSceneLoaded = new Dictionary<string, List<System.Action>>();

    /// <summary>
    /// A scene that is loaded runs the action now. Otherwise the action is kept per name until
    /// ResolveOnSceneLoad, optionally starting the load first.
    /// </summary>
    public void DoWhenSceneLoaded(string name, System.Action action, bool loadScene= true) {
        if (_loadedScenes.Contains(name)) {
            try {
                action();
            } catch (Exception e) {
                Debug.LogError(e.Message + e.StackTrace);
            }
        } else {
            if(loadScene)
                LoadLevel(name);
            if (!_onSceneLoaded.ContainsKey(name)) {
                _onSceneLoaded.Add(name, new List<System.Action>());
            }
            _onSceneLoaded[name].Add(action);
        }
    }

    private void ResolveOnSceneLoad(string name) {
        List<System.Action> list = new List<System.Action>();
        // TryGetValue sets list to null when the name has no callbacks, which ends the method
        // early.
        _onSceneLoaded.TryGetValue(name, out list);
        if (list == null)
            return;
        foreach (var action in list) {
            try {
                action();
            } catch (Exception e) {
                Debug.LogError("Resolve on scene '" + name + "'");
                Debug.LogError(e.Message + e.StackTrace);
            }
        }
        // Callbacks run once; the entry is removed so a later load of the same name starts with an
        // empty list.
        if (_onSceneLoaded.ContainsKey(name)) {
            _onSceneLoaded[name].Clear();
            _onSceneLoaded.Remove(name);
        }
    }
    
    // Chamadas para quando uma hud carregar
    private List<System.Action> _onHUDLoaded = new List<System.Action>();

    public void DoWhenHUDLoaded(System.Action action) {
        if (_isHUDLoaded) {
            try {
                action();
            } catch (Exception e) {
                Debug.LogError(e.Message + e.StackTrace);
            }
        } else {
            if (_onHUDLoaded == null)
                _onHUDLoaded = new List<System.Action>();
            _onHUDLoaded.Add(action);
        }
    }

    private void ResolveOnHUDLoad() {
        foreach (var action in _onHUDLoaded) {
            try {
                action();
            } catch (Exception e) {
                Debug.LogError(e.Message + e.StackTrace);
            }
        }

        _onHUDLoaded.Clear();
    }
}
