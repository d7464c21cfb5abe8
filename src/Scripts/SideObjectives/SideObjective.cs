/*
 * Runs one side objective per level: it listens for timeline starts and level end, builds its HUD
 * panel and meter once the HUD is loaded, counts matching events against timesToService and
 * reports completion or failure through sound, icons, score and the static OnSideObjectiveEnd
 * event. Subclasses hook CheckAction or their own handlers to game events in Init, which they
 * guard with _isInit so it runs once. On the Gameplay timeline the order is Init, then on the next
 * frame InitGUI, activation, panel show, enabling of listed objects and a timed auto-hide; on
 * Outro the panel and GUI are switched off in stages.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class SideObjective : MonoBehaviour {

	// True if the action tied to the function requires to be blocked after fulfilling
	public bool blockAction;

	// Sheet info loaded from the level sheet
	public SideObjectiveInfo sideObjectiveInfo;

	// Minimum sise of the situation panel
	public float minTaskPanelWidth;

	// Maximum sise of the situation panel
	public float maxTaskPanelWidth = 1200;

	// Time the situation panel will be showing
	public float panelExtensionTime = 1.25f;

	// Object that contains all the GUI for the function
	public GameObject sideObjectiveGUI;

	// Canvas element of the GUI
	private Canvas sideObjectiveCanvas;

	// True when the function is activve
	public bool isActive;

	/// <summary>
	/// Starts true so the first ShowHideObjectiveBar opens the panel.
	/// </summary>
	protected bool _sideObjectivePanelHidden = true;
	protected bool _isInit;
	protected bool requestedAction;

	// Sub-elements of the GUI
	protected GameObject _sideObjectiveTaskPanel;
	protected GameObject _sideObjectiveTaskLabel;
	protected Button _sideObjectiveTaskButton;
	protected Button _sideObjectiveAlternativeTaskButton;
	protected RectTransform _sideObjectiveTaskPanelRectT;
	protected RectTransform _sideObjectiveTaskLabelRectT;
	protected GameObject _sideObjectiveIcon;
	protected Image _sideObjectiveFill;
	protected GameObject _sideObjectiveMeter;
	protected string[] _levelNumber;
	/// <summary>
	/// Set while the panel's show animation runs after a click, so further clicks are ignored.
	/// </summary>
	protected bool _sideObjectiveButtonClicked;
	protected GameObject _iconCompleted;
	protected GameObject _iconFailed;

	protected Animator _animator;

	public delegate void SideObjectiveEvent();
	public static event SideObjectiveEvent OnSideObjectiveInit;
	public static event SideObjectiveEvent OnSideObjectiveEnd;
	/// <summary>
	/// Handle of the running WaitForSwitchState coroutine, kept so a new click can stop it.
	/// </summary>
	private IEnumerator _waitToChangeState;

	// Subscribe to level timeline and level end event
	private void Awake () 
	{
		// Subscribing in Awake means timeline and level end events reach this object before Start
		// runs; both are removed in OnDestroy.
		sideObjectiveInfo = new SideObjectiveInfo();
		TMLevel.OnTimelineStart += TimelineStartHandler;
		ActionManager.OnLevelEnd += OnLevelEnd;
	}

	public virtual void Start()
	{
		// The setup is deferred until the HUD exists, since DoWhenHUDLoaded searches for the "HUD"
		// object.
		Singleton<BaseSceneManager>.Instance.DoWhenHUDLoaded(DoWhenHUDLoaded);
	}

	void DoWhenHUDLoaded()
	{
		// Init UI
		sideObjectiveGUI = Utils.FindChildIncludingDeactivated(GameObject.Find("HUD").transform, "SideObjective").gameObject;
		sideObjectiveCanvas = sideObjectiveGUI.GetComponent<Canvas>();
		sideObjectiveGUI.SetActive(false);

		_animator = sideObjectiveGUI.GetComponent<Animator>();

		// In debug runs where the level is already in Gameplay when the HUD loads, this repeats
		// the Gameplay startup from TimelineStartHandler.
		if(TMStatics.debug && Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
		{
			// Init function
			Init();

			Utils.WaitFrame(this, () =>
				{
					InitGUI();
					isActive = true;	
					sideObjectiveGUI.SetActive(true);
					ShowHideObjectiveBar();
					EnableObjects();
					StartCoroutine(DelayedHide());
				});
		}
	}

	// Verify if the action corresponds with the function
	public virtual void CheckAction(System.Object sender, Hashtable args) 
	{
		// Events are ignored before activation, after OnComplete or Fail, and once the objective
		// is completed.
		if(!isActive) return;
		if(sideObjectiveInfo.sideObjectiveCompleted) return;
		if(!String.IsNullOrEmpty(sideObjectiveInfo.sheetParam) && !args.ContainsKey(sideObjectiveInfo.sheetParam)) return;
		if (sender.GetType ().FullName == sideObjectiveInfo.action) 
		{
			// An empty sheetParam means any event from the matching sender type counts; otherwise
			// the event value must equal one of the values in param, e.g. param "a b" accepts "b".
			if(String.IsNullOrEmpty(sideObjectiveInfo.sheetParam) || sideObjectiveInfo.param.Split().FirstOrDefault(s => s == args[sideObjectiveInfo.sheetParam].ToString()) != null)
			{
				OnSideObjectiveActionFire();

				OnSideObjectiveActionComplete();
				sideObjectiveInfo.counter += 1;
				UpdateMeter();

				// The check is for equality, so with timesToService 3 the third match completes
				// the objective; a counter that skips past the target does not.
				if(sideObjectiveInfo.counter == sideObjectiveInfo.timesToService)
				{
					OnComplete();
				}
			}
		}
	}

	// Play particle feedback
	protected void ShowParticles()
	{
		if(_animator != null)
		{
			_animator.Play ("SideObjBlink", 1);
		}
	}

	public virtual void OnComplete () 
	{
		// The isActive guard makes completion run once and never after Fail.
		if(!isActive) return;

		isActive = false;

		Singleton<SoundManager>.Instance.TryPlaySound("SideObjectiveComplete", 0);

		sideObjectiveInfo.sideObjectiveCompleted = true;
		if(OnSideObjectiveEnd != null)
			OnSideObjectiveEnd();
	
		_iconCompleted.SetActive(true);
		_sideObjectiveIcon.SetActive(false);

		Singleton<TMLevel>.Instance.Score += sideObjectiveInfo.reward;

		// The reward is shown over the playable character, which is looked up by name, labelled
		// "challenge" or "sideObjective" by level type.
		Singleton<BonusManagerV2>.Instance.VisualizeBonus (GameObject.Find(Singleton<TMLevel>.Instance.playableCharacter).GetComponent<Character>(), BonusManagerV2.BonusType.Message, sideObjectiveInfo.reward, Singleton<TMLevel>.Instance.isChallenge ? "challenge" : "sideObjective");
	}

	public virtual void OnSideObjectiveActionFire()
	{

	}

	public virtual void OnSideObjectiveActionComplete()
	{

	}

	// Function GUI was clicked, show the panel
	public void ShowHideObjectiveBar()           
	{
		// Toggles the panel; while shown, the canvas sorts above other canvases with order 1.
		if (_sideObjectivePanelHidden) 
		{
			sideObjectiveCanvas.sortingOrder = 1;
			_sideObjectiveTaskPanel.GetComponent<Animator> ().Play ("barShow");
		} else 
		{
			_sideObjectiveTaskPanel.GetComponent<Animator> ().Play ("barHide");
			// The sorting order drops to -1 only after 0.3 seconds, so the hide animation stays
			// visible while it plays.
			Utils.DelayedCall(this, 0.3f, () =>
				{
					sideObjectiveCanvas.sortingOrder = -1;
				}, true);
		}
		_sideObjectivePanelHidden = !_sideObjectivePanelHidden;
	}

	protected virtual void InitGUI()
	{
		GameObject HUD = GameObject.Find("HUD");
		if(!HUD) return;

		sideObjectiveGUI = Utils.FindChildIncludingDeactivated(HUD.transform, "SideObjective").gameObject;
		_sideObjectiveTaskPanel = Utils.FindChildIncludingDeactivated(sideObjectiveGUI.transform, "TaskPanel").gameObject;
		_sideObjectiveTaskPanelRectT = _sideObjectiveTaskPanel.GetComponent<RectTransform>();
		_sideObjectiveTaskLabel = Utils.FindChildIncludingDeactivated(_sideObjectiveTaskPanel.transform, "TaskLabel").gameObject;
		_sideObjectiveTaskLabelRectT = _sideObjectiveTaskLabel.GetComponent<RectTransform>();
		_sideObjectiveTaskButton = Utils.FindChildIncludingDeactivated(sideObjectiveGUI.transform, "SmallInfo").gameObject.GetComponent<Button>();
		_sideObjectiveAlternativeTaskButton = Utils.FindChildIncludingDeactivated(sideObjectiveGUI.transform, "TaskPanel").gameObject.GetComponent<Button>();
		_sideObjectiveIcon = Utils.FindChildIncludingDeactivated(sideObjectiveGUI.transform, "SideObjectiveIcon").gameObject;
	

		Singleton<IconManager>.Instance.LoadSprite(_sideObjectiveIcon.GetComponent<Image>() , "SideObjectiveIcons/side_objective_icon_" +  Singleton<TMLevel>.Instance.LevelName);
		_sideObjectiveIcon.SetActive(true);
		_sideObjectiveTaskLabel.SetActive(true);
		_sideObjectiveTaskLabel.GetComponent<Text>().text = sideObjectiveInfo.text;
		_iconCompleted = Utils.FindChildIncludingDeactivated(sideObjectiveGUI.transform, "SideObjectiveCompleted").gameObject;
		_iconFailed = Utils.FindChildIncludingDeactivated(sideObjectiveGUI.transform, "SideObjectiveFailed").gameObject;

		// The meter is chosen by target count, e.g. timesToService 3 looks for "Obj_03"; if that
		// is missing and the target is not zero, "Obj_01" is used.
		Transform t = Utils.FindChildIncludingDeactivated (sideObjectiveGUI.transform, "Obj_" + sideObjectiveInfo.timesToService.ToString ().PadLeft (2, '0'));

		if (t == null && sideObjectiveInfo.timesToService!=0) {
			t = Utils.FindChildIncludingDeactivated(sideObjectiveGUI.transform, "Obj_01");
		}
		if (t != null) {
			_sideObjectiveMeter = t.gameObject;
		}
		if (_sideObjectiveMeter != null) {
			_sideObjectiveMeter.SetActive (true);
			_sideObjectiveFill = Utils.FindChildIncludingDeactivated (_sideObjectiveMeter.transform, "Fill").GetComponent<Image> ();
			_sideObjectiveFill.fillAmount = 0;
		}
		
		Vector2 panelSize = new Vector2(minTaskPanelWidth, _sideObjectiveTaskPanelRectT.sizeDelta.y);
		_sideObjectiveTaskPanelRectT.sizeDelta = panelSize;

		// Triggers are added only when none exists, so repeated InitGUI calls do not stack click
		// listeners.
		if(!_sideObjectiveTaskButton.GetComponent<EventTrigger>())
		{
			EventTrigger.Entry entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerDown;
			entry.callback.AddListener((a) => { SideObjectiveButtonhandler(); });
			_sideObjectiveTaskButton.gameObject.AddComponent<EventTrigger>().triggers.Add(entry);
		}

		if(!_sideObjectiveAlternativeTaskButton.GetComponent<EventTrigger>())
		{
			EventTrigger.Entry entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerDown;
			entry.callback.AddListener((a) => { SideObjectiveButtonhandler(); });
			_sideObjectiveAlternativeTaskButton.gameObject.AddComponent<EventTrigger>().triggers.Add(entry);
		}

		// The GUI is left inactive here; the caller switches it on after marking the objective
		// active.
		sideObjectiveGUI.SetActive(false);
	}

	public void SideObjectiveButtonhandler()
	{
		if(_sideObjectiveButtonClicked) return;

		_sideObjectiveButtonClicked = true;
		// A new click restarts the auto-hide timer instead of running a second one.
		if(_waitToChangeState != null) StopCoroutine(_waitToChangeState);
		ShowHideObjectiveBar();

		var animationDuration = Utils.GetAnimationClipDuration(_sideObjectiveTaskPanel.GetComponent<Animator>(), "barShow");

		Utils.DelayedCall(this, animationDuration, () =>
			{
				_sideObjectiveButtonClicked = false;
			}, false);

		// Example: a barShow clip of 0.5 seconds hides the panel 3.5 seconds after the click.
		_waitToChangeState = WaitForSwitchState(3f + animationDuration);
		StartCoroutine(_waitToChangeState);
	}

	IEnumerator WaitForSwitchState(float t)
	{
		yield return new WaitForSeconds (t);
		HideAfterButton ();
	}

	private void HideAfterButton()
	{
		// Nothing to do if the panel was already hidden by a toggle in the meantime.
		if (_sideObjectivePanelHidden) 
		{
			return;
		}
		_sideObjectivePanelHidden = true;
		_sideObjectiveTaskPanel.GetComponent<Animator> ().Play ("barHide");
		Utils.DelayedCall(this, 0.3f, () =>
			{
				sideObjectiveCanvas.sortingOrder = -1;
			}, true);
	}

	IEnumerator DelayedHide()
	{
		yield return new WaitForSeconds (4f);
		// Four seconds after activation the opening panel closes itself, unless a click has taken
		// over its timing.
		if(!_sideObjectiveButtonClicked)
		{
			ShowHideObjectiveBar ();
		}
		yield break;
	}

	IEnumerator DelayedHidePanel()
	{
		// Clearing the triggers stops clicks from reopening the panel while it is being removed.
		_sideObjectiveTaskButton.GetComponent<EventTrigger>().triggers.Clear();
		_sideObjectiveAlternativeTaskButton.GetComponent<EventTrigger>().triggers.Clear();
		// Staged exit: the bar hides at 2 s, the exit animation plays at 4 s and the GUI is
		// switched off at 6 s.
		yield return new WaitForSeconds (2f);
		if(!_sideObjectivePanelHidden)
		{
			sideObjectiveCanvas.sortingOrder = -1;
			_sideObjectiveTaskPanel.GetComponent<Animator> ().Play ("barHide");
		}

		yield return new WaitForSeconds (2f);
		if(_animator != null)
		{
			_animator.Play ("SideObjExit", 0);	
		}
		yield return new WaitForSeconds (2f);
		sideObjectiveGUI.SetActive(false);
		yield break;
	} 

	// Function step: 1. Subscribe at the start of a timeline
	protected virtual void Init()
	{
		_isInit = true;
		if(OnSideObjectiveInit != null)
			OnSideObjectiveInit();
	}

	// Unsubscribe to level events
	public virtual void OnDestroy()
	{
		TMLevel.OnTimelineStart -= TimelineStartHandler;
		ActionManager.OnLevelEnd -= OnLevelEnd;
	}

	// Update the fill amount of the meter in the GUI
	public virtual void UpdateMeter()
	{
		if(_sideObjectiveFill == null) return;
		// Example: counter 2 with timesToService 4 fills the meter to 0.5.
		_sideObjectiveFill.fillAmount = (float)sideObjectiveInfo.counter/(float)sideObjectiveInfo.timesToService;
		ShowParticles();
	}

	// Objective a failed, unsubscribe and update the UI 
	public virtual void Fail()
	{
		if(!isActive) return;

		Singleton<SoundManager>.Instance.TryPlaySound("SideObjectiveFail", 0);
		// Completed stays false, so OnLevelEnd will not treat this objective as passed.
		sideObjectiveInfo.sideObjectiveCompleted = false;
		_iconFailed.SetActive(true);
		_sideObjectiveIcon.SetActive(false);
		if(OnSideObjectiveEnd != null)
			OnSideObjectiveEnd();

		isActive = false;
		// The isActive guard keeps the failure and the challenge failure from being reported
		// twice.
		Singleton<TMLevel>.Instance.FailChallenge();
	}

	// Function step: 2. Subscribes to the gameplay timeline
	private void TimelineStartHandler(System.Object sender, Hashtable args)
	{
		try
		{
			if(!args.ContainsKey("timelineType")) return;
			switch (args["timelineType"].ToString())
			{
				case "Intro":
					break;
				case "Gameplay":
					
					// Init function
					Init();

					// The GUI setup and activation run one frame after Init; if no SideObjective
					// GUI was found, the objective stays inactive.
					Utils.WaitFrame(this, () =>
						{
							InitGUI();
						if(!sideObjectiveGUI) return;	
							isActive = true;	
							sideObjectiveGUI.SetActive(true);
							ShowHideObjectiveBar();
							EnableObjects();
							StartCoroutine(DelayedHide());
						});
					break;
				case "Outro":
						StartCoroutine(DelayedHidePanel());				
					break;
			}
		}
		catch(Exception e)
		{
			Debug.LogError(e.Message + e.StackTrace);
		}
	}

	// If level ends when actions are still required, Update UI and unsubscribe
	protected virtual void OnLevelEnd()
	{
		if(_sideObjectiveIcon == null) return;
		// An icon that is still active means neither OnComplete nor Fail has closed the objective
		// yet, so the end result is decided here from sideObjectiveCompleted.
		if(_sideObjectiveIcon.activeSelf)
		{
			if(sideObjectiveInfo.sideObjectiveCompleted)
			{
				OnComplete();
			}else
			{
				Singleton<SoundManager>.Instance.TryPlaySound("SideObjectiveFail", 0);
				_iconFailed.SetActive(true);
			}
			_sideObjectiveIcon.SetActive(false);
		}
	}

	// Enable the objects that are outside the gameplay root
	private void EnableObjects()
	{
		string text = sideObjectiveInfo.enabledObjects;
		string[] delimiter = {" "};
		// Names are split on single spaces and looked up under the current scene root; names that
		// are not found are skipped.
		string[] split = text.Split(delimiter, StringSplitOptions.None);
		foreach(string s in split)
		{
			Transform t = Utils.FindChildIncludingDeactivated(GameObject.Find (TMInitManager.currentScene).transform, s);

			if(t != null)
			{
				t.gameObject.SetActive(true);
			}
		}
	}

	public virtual bool BlockActioon(string action, string param)
	{
		// The base objective never blocks an action; subclasses can override this.
		return false;
	}
}
