/*
 * Shows and hides menu objects, optionally driven by a PlayMakerFSM attached to the same object.
 * On Start, menus are collected and hidden; then an "OnComplete" event is sent so the FSM's new
 * state picks which menu to enable. Each frame it also watches for fullscreen changes, runs queued
 * overlay callbacks once on request, and looks up menus through MenuSceneLinker objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class BaseUIManager : BaseManager<BaseUIManager> {
    [HideInInspector]public PlayMakerFSM fsm;
    protected BaseMenu _currentMenu;
    public BaseMenu CurrentMenu {
        get {
            return _currentMenu;
        }
    }

    protected List<GameObject> _menus = new List<GameObject>();
    private bool _isFullscreen = true;

    /// <summary>
    /// Callbacks wait here until OnOverlayShowExecute runs them once and empties the list.
    /// </summary>
    protected List<System.Action> _onOverlayShowActions = new List<System.Action>();

    public void OnOverlayShow(System.Action action) {
        _onOverlayShowActions.Add(action);
    }

    public void OnOverlayShowExecute() {
        foreach (var action in _onOverlayShowActions) {
            // A throwing callback is logged and the rest still run.
            try {
                action();
            } catch (Exception e) {
                Debug.LogError(e);
            }
        }
        _onOverlayShowActions.Clear();
    }
    public virtual void Start() {
        DisableMenusInChildren();
        fsm = GetComponent<PlayMakerFSM>();

        if (fsm != null) {
            ChangeFSMState("OnComplete");
        }
    }

    private void Update() {
        // A cada frame verifica se esta em fullscreen ou não
        // Se não estiver, tenta ajeitar resolução
        if ((!Screen.fullScreen && _isFullscreen) || (Screen.fullScreen && !_isFullscreen)) {
            // Runs once per change: e.g. flag true and the screen goes windowed, so
            // ResolutionAdjust(false) is called and the flag becomes false.
            SettingsMenu.ResolutionAdjust(!_isFullscreen);
            // Basicamente, quando _isFullscreen=true é pra ser fullscreen! Mas não esta. fica salvo
            _isFullscreen = !_isFullscreen;
        }
    }

    public virtual void DisableMenusInChildren(GameObject objException = null) {
        try {
            // The list is rebuilt from direct children, then every BaseMenu object found in the
            // scene is added if not already present.
            _menus = transform.Cast<Transform>().Select(t => t.gameObject).ToList();
            
            foreach (var menu in FindObjectsOfType<BaseMenu>()) {
                if (!_menus.Contains(menu.gameObject))
                    _menus.Add(menu.gameObject);
            }
            foreach (var obj in _menus) {
                var child = obj.transform;
                try {
                    // no update= não ta instanciado não faz nada
                    if (!child.gameObject.activeInHierarchy)
                        continue;
                    // The exception is matched by object name, so any menu sharing that name is
                    // also kept visible.
                    if (objException != null && objException.name == child.name) {
                        continue;
                    }
                    if (child.GetComponent<BaseMenu>() != null && !child.GetComponent<BaseMenu>().hideOnStart)
                        continue;
                    if (child.GetComponent<CanvasGroup>() != null) {
                        // Alpha is zeroed before deactivating, so a reactivated menu starts
                        // invisible.
                        child.GetComponent<CanvasGroup>().alpha = 0f;
                    }
                    child.gameObject.SetActive(false);

                } catch (Exception ex) {
                    Debug.LogError(ex.Message);
                }
            }
        } catch (Exception e) {
            Debug.LogError(e.Message);
        }
    }

    public void ChangeFSMState(string eventName) {
        if (fsm == null) {
            return;
        }
        fsm.SendEvent(eventName);
        // The state is read after the event, so the menu follows the state the FSM moved to.
        EnableMenu(fsm.ActiveStateName);
    }

    protected virtual void EnableMenu(string name) {
        // Only the part before the first underscore is used, e.g. "Main_Intro" enables "Main";
        // only menus in _menus can be found.
        name = name.Split('_')[0].ToString();
        var menu = _menus.Where(x => x.name == name).FirstOrDefault();
        if (menu == null) {
            return;
        }

        // An already active menu is left alone, so OnStart runs only when the menu is switched on.
        if (menu.activeInHierarchy) {
            return;
        }
        menu.SetActive(true);
        foreach (Transform item in menu.transform) {
            item.gameObject.SetActive(true);
        }
        menu.GetComponent<BaseMenu>().OnStart();
    }

    public T GetMenu<T>() where T : BaseMenu {
        // Returns the first menu of type T found in any linker, or logs an error and returns null.
        var scenesLinkers = FindObjectsOfType<MenuSceneLinker>();
        foreach (var scene in scenesLinkers) {
            foreach (var menus in scene.menus) {
                if (menus is T) {
                    return (menus) as T;
                }
            }
        }
        Debug.LogError("Couldnt find menu of desired type");
        return null;
    }
    public T GetMenu<T>(string scene) where T : BaseMenu {
        var scenesLinkers = FindObjectsOfType<MenuSceneLinker>();
        // The scene is matched by linker object name; no match also ends in the error and null.
        var level = scenesLinkers.Where(l => l.name == scene).FirstOrDefault();
        if (level != null)
        foreach (var menus in level.menus) {
            if (menus is T) {
                return (menus) as T;
            }
        }
        Debug.LogError("Couldnt find menu of desired type");
        return null;
    }
}
