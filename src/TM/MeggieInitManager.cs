/*
 * When a scene is opened without a TMInitManager, stores the Location in TMStatics, turns debug on
 * and loads an init scene instead of continuing. Otherwise it wakes ActionManager, and only for
 * the current scene's instance wakes this singleton, BalanceSheet and TMLevel. Start then
 * initializes ActionManager only when the parent is the active location.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MeggieInitManager : Singleton<MeggieInitManager>
{
    public bool oldInit = false;

    [HideInInspector]
    public bool editorMode = false;

    public override void Awake()
    {
        if (!FindObjectOfType<TMInitManager>())
        {
            TMStatics.scene = FindObjectOfType<Location>().name;
            TMStatics.location = FindObjectOfType<Location>().gameObject;
            TMStatics.debug = true;

            if (!oldInit)
            {
                SceneManager.LoadScene("InitSelector", LoadSceneMode.Single);

                TMStatics.location.gameObject.SetActive(false);
            }
            else
            {
                Utils.WaitFrame(this, () => {
                    SceneManager.LoadScene("Init");
                });
            }

            // avoid further execute
            return;
        }
        Singleton<ActionManager>.Instance.Awake();
        // ActionManager is woken for every instance; the steps after this run only for the
        // instance whose parent is named currentScene.
        if (transform.parent.name != TMInitManager.currentScene)
        {
            return;
        }
        base.Awake();
        Singleton<BalanceSheet>.Instance.Awake();
        Singleton<TMLevel>.Instance.Awake();
    }

    private void Start()
    {
        if (transform.parent.name != Singleton<TMLevel>.Instance.activeLocation)
        {
            return;
        }
        Singleton<ActionManager>.Instance.Init();
    }
}
