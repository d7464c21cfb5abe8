/*
 * Full-screen fade: Show fades a black image, plus optional text and _dog image, from transparent
 * to opaque over one second. OnComplete then removes the current level, calls
 * TMUIManager.OnOverlayShowExecute and advances the FSM. The overlay fades out once all scenes are
 * loaded, unless the new state is in-game, level edit or the level menu. _isHidden turns repeated
 * Show or Hide calls into no-ops, and BaseMenu._changingState stays true from the start of a fade
 * until the fade-out finishes.
 */
#region Usings

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class Overlay : BaseMenu
{
	#region Static variables

	public static Overlay Instance = null;

	#endregion

	#region NonInspector variables

	private Image _image;
    private Text _text;

    [SerializeField]
    private Image _dog;

    /// <summary>
    /// Starts true so the first Show runs; each call flips it before tweening.
    /// </summary>
    private bool _isHidden = true;

    private List<System.Action> _onCompleteActions = new List<System.Action>();

	#endregion

	#region Events

	public static event System.Action HideCompleted;

	#endregion
	
	void Start()
    {

    }

    public override void OnStart()
    {
        Show();
    }

    public override void OnComplete()
    {
        TMUIManager.Instance.DisableMenusInChildren(this.gameObject);
        Singleton<TMInitManager>.Instance.RemoveCurrentLevel();

        // A retry without shop, flagged by PauseMenu.ReplayButtonHandler, rebuilds the level with
        // shop mode off.
        if (TMUIManager.Instance.isTryAgainNoShop)
        {
            TMInitManager.isShopModeActivated = false;
            Singleton<TMInitManager>.Instance.InitLevel();
            TMUIManager.Instance.isTryAgainNoShop = false;
        }

        TMUIManager.Instance.OnOverlayShowExecute();

		TMUIManager.Instance.ChangeFSMState("OnComplete");
		
		// In these states the overlay stays up here; StateInGame and StateInLevelEdit hide it
		// themselves once all scenes load.
		if(TMUIManager.Instance.fsm.ActiveStateName.ToLower() == "stateingame"|| 
			TMUIManager.Instance.fsm.ActiveStateName.ToLower() == "stateinleveledit" ||
			TMUIManager.Instance.fsm.ActiveStateName.ToLower() == "levelmenu")
			return;

        Singleton<BaseSceneManager>.Instance.DoWhenAllLoaded(delegate()
        {
            Debug.Log("OVERLAY HIDE");
            Hide();
        });
    }

    public override void Show(float time = 0f) 
	{
        if (!_isHidden) return;
        _isHidden = false;

		BaseMenu._changingState = true;
		// -1 is SleepTimeout.NeverSleep, which keeps the screen on during the fade; Hide sets -2,
		// SleepTimeout.SystemSetting.
		Screen.sleepTimeout = -1;
		// The time argument is ignored, so every fade lasts 1 second.
		time = 1f;
		
		_image = this.GetComponent<Image>();
		_image.enabled = true;

        try
        {
            _text = transform.Find("Text").GetComponent<Text>();
            _text.text = Singleton<LangManager>.Instance["gui_loading"];
        }
        catch { }

        // Ignoring time scale lets the fade run while a pause holds Time.timeScale at 0.
        iTween.ValueTo(this.gameObject, iTween.Hash("from",        0f,
													"to",          255f,
													"time",        time,
													"easeType",    iTween.EaseType.easeInOutCubic,
													"onUpdate",    "AnimationUpdate",
													"onComplete",  "OnComplete",
													"ignoretimescale", true));
    }

    public override void Hide(float time = 0f)
    {
        if (_isHidden) return;
        _isHidden = true;
        
		BaseMenu._changingState = true;
		time = 1f;
		
		Screen.sleepTimeout = -2;

		_image = this.GetComponent<Image>();
        try
        {
            _text = transform.Find("Text").GetComponent<Text>();
        }
        catch { }

		iTween.ValueTo(this.gameObject, iTween.Hash("from",		255f,
													"to",		0f,
													"time",		time,
													"easeType",	iTween.EaseType.easeInOutCubic,
													"onUpdate",	"AnimationUpdate",
													"onComplete", "OnHideComplete",
													"ignoretimescale", true));
    }

    public override void OnHideComplete()
    {
        _image.enabled = false;
        // Menus that check _changingState, such as the Escape handlers, respond again only from
        // here.
        BaseMenu._changingState = false;
        gameObject.SetActive(false);
        if(HideCompleted != null)
            HideCompleted();
    }

    public override void Awake()
    {
        Instance = this;
    }

    void AnimationUpdate(float alphaVal)
    {
        // Converts the 0–255 tween value to alpha; 127.5 gives 0.5.
        _image.color = new Color(0f, 0f, 0f, alphaVal / 255f);
        if(_text)
        {
            _text.color = new Color(1f, 1f, 1f, alphaVal / 255f);
        }
        if (_dog)
        {
            _dog.color = new Color(1, 1, 1, alphaVal / 255f);
        }
    }

    public override void OnExitButton()
    {

    }
}
