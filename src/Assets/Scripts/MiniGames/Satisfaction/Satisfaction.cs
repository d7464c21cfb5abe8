/*
 * Runs a character's satisfaction as a countdown. During gameplay, _counter falls from _maxTime
 * while the character is idle with no action or busy in an action that uses satisfaction. The
 * level is the counter's share of _startingLevel and is broadcast through OnValueChanged. A grace
 * period read once from config holds the countdown inside such actions. When the counter reaches
 * zero, the current action, or else the active Action component, times out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public delegate void SatisfactionEvHandler (int value);

public class Satisfaction : MonoBehaviour
{
    public static float globalSatisfactionSpeedModifier = 1.0f;
    private float _counter = 0;
    private float _oneOverMaxTime;
    private float _gracePeriod;
    private bool _isGracePeriodUsed;
    public Action currentAction;                       

    public GameObject _container;
    private Character _character;
    private SatisfactionMetter _satisfactionMeter;
    private int _satisfactionLevel = 100;
    private int _startingLevel = 100;
    private float _maxTime = 50.0f;
    private float _difficultyModifier = 1.0f;
    private float _graceModifier = 1.0f;
    private int _basePoints = 10;

    public float GracePeriod {
        set { _gracePeriod = value; }
    }

    public event SatisfactionEvHandler OnValueChanged;

    void Start ()
    {
        _difficultyModifier = Singleton<DifficultyManager>.Instance.SatisfactionDropSpeed;
        _graceModifier = Singleton<DifficultyManager>.Instance.GracePeriodMod;
        Init ();
    }

    public void Init ()
    {
        _character = GetComponent<Character> ();
        _basePoints = Utils.ToInt (_character.characterData.cfg ["#actionPay"]);

        if (TMGameConsts.useGracePeriod && !_isGracePeriodUsed) {
            _isGracePeriodUsed = true;
            _gracePeriod = _graceModifier*Utils.ToInt (_character.characterData.cfg ["#gracePeriod"]);                
        }

        _counter = _maxTime;
        _oneOverMaxTime = 1.0f / _maxTime;
        // Hearts times 20 is the level a full counter maps to; 5 hearts gives 100, the cap the
        // setters use.
        _startingLevel = Singleton<DifficultyManager>.Instance.StartingHearts * 20;
        _satisfactionLevel = _startingLevel;
    }

    public void Init (int time, bool resetSatisfactionLevel = false)
    {
        int prevSat = _satisfactionLevel;
        
        _character = GetComponent<Character> ();
        _basePoints = Utils.ToInt (_character.characterData.cfg ["#actionPay"]);        
        
        if (TMGameConsts.useGracePeriod && !_isGracePeriodUsed) {
            _isGracePeriodUsed = true;
            _gracePeriod = _graceModifier*Utils.ToInt (_character.characterData.cfg ["#gracePeriod"]);
                
        }
        _maxTime         = time;
        _counter         = _maxTime;  
        _oneOverMaxTime  = 1.0f / _maxTime;
        _startingLevel   = Singleton<DifficultyManager>.Instance.StartingHearts * 20;
        if (resetSatisfactionLevel) {
            _satisfactionLevel = _startingLevel;
            if (OnValueChanged != null) {
                OnValueChanged (_satisfactionLevel);
            }
        } else {
            // Going through the property rescales _counter to the new _maxTime, so the
            // carried-over level stays the same.
            SatisfactionLevel = prevSat;
        }
    }

    void Update ()
    {    
        if (Singleton <TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay) {
            return;
        }
        if (Tutorial.Instance) {
            return;
        }

        // The countdown runs only when the character stands idle with no action, or when the
        // action's data names a satisfaction use; otherwise the level is frozen.
        if ((currentAction == null && !_character.IsMoving) || (currentAction  && !string.IsNullOrEmpty (currentAction.aData.usessatisfaction))) {
            
            if (currentAction != null && !string.IsNullOrEmpty (currentAction.aData.usessatisfaction)) {
                if (_gracePeriod > 0) {
                    _gracePeriod -= Time.deltaTime;
                    // Help is asked only on the frame the timer drops below zero, and the return
                    // keeps the counter still on that frame too.
                    if (_gracePeriod < 0) {
                        currentAction.GetHelp ();
                    }
                    return;
                }
            }

            _counter -= Time.deltaTime * _difficultyModifier * globalSatisfactionSpeedModifier;

            // Example: with _maxTime 50 and _startingLevel 100, a counter of 24.3 gives ceil(0.486
            // * 100) = 49; Ceiling keeps the level above zero until the counter itself reaches
            // zero.
            _satisfactionLevel = (int)Math.Ceiling (_counter * _oneOverMaxTime * _startingLevel);
            if (OnValueChanged != null) {
                OnValueChanged (_satisfactionLevel);           
            }
        } else {
            return;            
        }
        if (_counter <= 0) {                            
            if (currentAction) {                
                // The field is cleared before Timeout runs, so it no longer refers to the
                // timed-out action.
                Action action = currentAction;
                currentAction = null;
                action.Timeout ();
            } else {                
                try {
                    Action comp = Utils.GetActiveComponent<Action> (this);
                    if (!(comp is ActionDestroy)) {
                        comp.Timeout ();
                    }
                } catch (Exception e) {
                    Debug.LogError (e);
                }
            }
        }
    }

    public int GetPoints ()
    {
        // Integer maths, left to right: level 49 halves up to 25, so 10 base points give 10 * 25 /
        // 10 = 25; a result of zero or less falls back to the base pay.
        int points = _basePoints * (int)Math.Ceiling (_satisfactionLevel / (double)2) / 10;
        return (points <= 0) ? _basePoints : points;
    }

    public int SatisfactionLevel {
        get { return _satisfactionLevel; }
        set {
            if (value >= 100) {
                _satisfactionLevel = 100;
                _startingLevel = 100;
            } else {
                _satisfactionLevel = value;
                if (_satisfactionLevel > _startingLevel) {
                    _startingLevel = _satisfactionLevel;
                }
            }
            
            // Because _startingLevel never ends below the new level, values up to 100 give a ratio
            // of at most 1 and keep _counter within _maxTime.
            _counter = (value / (float)_startingLevel) * _maxTime;
            if (OnValueChanged != null) {
                OnValueChanged (_satisfactionLevel);
            }
        }
    }

    public void SetSatisfaction (int value)
    {
        if (value >= 100) {
            _satisfactionLevel = 100;
            _startingLevel = 100;
        } else {
            _satisfactionLevel = value;
            if (_satisfactionLevel > _startingLevel) {
                _startingLevel = _satisfactionLevel;
            }
        }
        // Unlike the property, this scales against 100 and then forces _startingLevel to 100, so
        // later levels are read on a 100-point scale whatever the starting hearts.
        _counter = (value / 100f) * _maxTime;
        _startingLevel = 100;
        if (OnValueChanged != null) {
            OnValueChanged (_satisfactionLevel);
        }
    }

    public SatisfactionMetter AddMetter (Character ch)
    {
        // A meter on the target's image bubble is reused; otherwise a new one is made under the
        // Canvas and kept in _satisfactionMeter, the only meter HideMeter and ShowMeter touch.
        if (ch.GetTargetUsable ()
            && ch.GetTargetUsable ().imageBubble) {
            SatisfactionMetter sMeter = ch.GetTargetUsable ().imageBubble.satisfactionMeter;
            sMeter.character = ch;
            sMeter.satisfaction = this;
            return sMeter;
        } else {
            _container = GameObject.Find ("Canvas");
            _satisfactionMeter = CreatePrefab ().AddComponent<SatisfactionMetter> ();
            _satisfactionMeter.character = ch;
            _satisfactionMeter.name = "Metter_" + ch.name;
            _satisfactionMeter.satisfaction = this;
            return _satisfactionMeter;
        }        
    }
    
    GameObject CreatePrefab ()
    {
        GameObject s = (GameObject)Instantiate (Resources.Load ("Prefabs/Satisfaction/SatisfactionMetter", typeof(GameObject)));
        s.transform.SetParent (_container.transform);
        s.GetComponent<RectTransform> ().offsetMin = Vector2.zero;
        s.GetComponent<RectTransform> ().offsetMax = Vector2.zero;
        s.name = "SatisfactionMetter";
        return s;
    }

    public void HideMeter ()
    {
        if (_satisfactionMeter) {
            _satisfactionMeter.GetComponent<CanvasGroup> ().alpha = 0;
        }
    }

    public void ShowMeter ()
    {
        if (_satisfactionMeter) {
            _satisfactionMeter.GetComponent<CanvasGroup> ().alpha = 1;
        }
    }
}
