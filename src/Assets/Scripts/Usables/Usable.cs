/*
 * Makes a scene object clickable and routes its game events to a state component. At startup the
 * state component is created by type name from the balance sheet, either for initState or for the
 * active state of a PlayMaker FSM copied under this object. SendFSMEvent replaces that component
 * after each FSM transition. Mouse and action callbacks go through level checks (timeline type,
 * pause) and isBlocked before they reach currentState. Hovering and blinking swap materials on a
 * cached set of child sprite renderers, using three materials shared by all instances. Registered
 * NPC users supply the currently fired action, and AddToChain hands action data to the first named
 * or tagged Controllable it finds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Serializable key/value pair, so a string mapping can be edited in the Inspector as a list.
/// </summary>
[Serializable]
public class StringStringPair
{
    public string key;
    public string value;
}

public class Usable : MonoBehaviour
{
    /// <summary>
    /// Static, so the cursor and the three materials are loaded once and shared by every Usable.
    /// </summary>
    private static Texture2D _mouseCursor;
    private static Material _defaultMaterial = null;
    private static Material _highlightMaterial;
    private static Material _blinkingMaterial;


    #region Param
    public PlayMakerFSM usableStateFSM;
    public GameObject highlightedObject;
    public GameObject[] highlightedObjects;
    [HideInInspector]
    public UsableState currentState;

    public string initState = string.Empty;

    public GameObject nodeContainer;
    public NodeUsable nodeNPC;

    public List<SoundManager.AudioLinker> sounds = new List<SoundManager.AudioLinker>();

    public List<StringStringPair> animations = new List<StringStringPair>();
    #endregion

    /// <summary>
    /// Non-playable, non-follower characters currently using this object; being a set, a character
    /// registered twice is held once.
    /// </summary>
    protected HashSet<Character> _currentUsers = new HashSet<Character>();
    /// <summary>
    /// Filled lazily on the first hover or blink and never cleared, so renderers added to the
    /// hierarchy later are not highlighted.
    /// </summary>
    private HashSet<SpriteRenderer> _spriteRenderers = new HashSet<SpriteRenderer>();

    /// <summary>
    /// Remembered so that leaving the mouse restores the blinking material instead of the default
    /// one.
    /// </summary>
    private bool _isBlinking;

    #region Property
    public bool blockMouseMoveEvents;
    public bool isBlocked;
    public bool useGracePeriod;
    public bool isBusy;
    public bool forceBubble;
    public Animator animator;
    private UpgradeBonus _upgradeBonus;
    public Sprite basicSprite;
    public ImageBubble imageBubble;
    public Node playerNode;

    /// <summary>
    /// Optional object scaled down on press and back up on release.
    /// </summary>
    [SerializeField]
    protected GameObject _objectToScale;

    /// <summary>Sound play while the timer is counting</summary>
    public string timerSoundNormal = null;
    /// <summary>Sound play looped while the timer is counting</summary>
    public string timerSoundLoop = null;
    /// <summary>Sound play looped after the counting, when bar is full</summary>
    public string timerSoundReadyLoop;
    /// <summary>Sound played when the usable is redlined</summary>
    public string timerSoundOverdue;
	

    #endregion

    void Awake()
    {
        if (_mouseCursor == null)
        {
            _mouseCursor = Resources.Load("pointer", typeof(Texture2D)) as Texture2D;
        }

        SetNodeChildrenData();
        SetUpMaterials();

        // The event is static on TMLevel, so OnDestroy removes this handler to keep the level from
        // calling into destroyed objects.
        TMLevel.OnTimelineStart += TimelineEvHandler;
    }

    void Update()
    {
        // The bubble closes only when nothing forces it open and the NPC node is empty.
        if (!isBusy)
        {
            if (!forceBubble)
            {
                if (nodeNPC && nodeNPC.Character == null)
                {
                    if (imageBubble && imageBubble.gameObject.activeSelf)
                    {
                        imageBubble.CloseBubble(true);
                    }
                }
            }
        }
    }

    protected virtual void Start()
    {
        // Fetched here so GetUpgradeBonusValue can return 0 when the component is absent.
        _upgradeBonus = GetComponent<UpgradeBonus>();

        if (!imageBubble)
        {
            // Falls back to a scene object named after this one, e.g. "Bubble_Bar" for an object
            // named "Bar".
            GameObject assumed_bubble = GameObject.Find("Bubble_" + name);
            if (assumed_bubble)
            {
                imageBubble = assumed_bubble.GetComponent<ImageBubble>();
            }
        }

        if (usableStateFSM == null)
        {
            // Without an FSM, the state component comes from the sheet row keyed by initState: its
            // "#type" gives the class name and its "#onClickAction" the click action. An empty
            // initState leaves currentState null.
            if (initState != string.Empty)
            {
                try
                {
                    // Type.GetType returns null for an unknown name, and a missing key throws;
                    // both end up in the catch, which logs and leaves currentState unset.
                    Type t = Type.GetType(Singleton<BalanceSheet>.Instance.usableStateSheet[initState]["#type"]);
                    UsableState state = (UsableState)gameObject.AddComponent(t);
                    state.onClickAction = Singleton<BalanceSheet>.Instance.usableStateSheet[initState]["#onClickAction"];
                    state.id = initState;
                    currentState = state;
                }
                catch (Exception)
                {
                    Debug.LogWarning("Could not create UsableState of type '" + initState + "' (class not found)");
                }
            }
        }
        else
        {
            //move usableStateFSM into child gameobject
            var FSMobject = (GameObject)Instantiate(usableStateFSM.gameObject);
            FSMobject.transform.parent = transform;
            FSMobject.transform.localPosition = Vector3.zero;
            usableStateFSM = FSMobject.GetComponent<PlayMakerFSM>();

            if (initState != string.Empty)
            {
                // initState is sent as an event, and the state reached by it decides which state
                // component is created below.
                usableStateFSM.SendEvent(initState);
            }

            try
            {
                Type t = Type.GetType(Singleton<BalanceSheet>.Instance.usableStateSheet[usableStateFSM.ActiveStateName]["#type"]);
                currentState = (UsableState)gameObject.AddComponent(t);
                currentState.id = usableStateFSM.ActiveStateName;
            }
            catch (Exception)
            {
                Debug.LogWarning("Could not create UsableState of type '" + usableStateFSM.ActiveStateName + "' (class not found)");
            }
        }
    }

    public virtual SlotItem GetUsableSlotItem()
    {
        SlotItem slotItem = null;

        // The object's own SlotItem wins; otherwise the first direct child that has one is used,
        // and null comes back if none does.
        slotItem = GetComponent<SlotItem>();

        if (slotItem != null)
        {
            return slotItem;
        }

        foreach (Transform t in transform)
        {
            if (t.GetComponent<SlotItem>())
            {
                slotItem = t.GetComponent<SlotItem>();
                break;
            }
        }

        return slotItem;
    }

    public UsableState GetCurrentState()
    {
        // Queries the component on the object rather than returning the currentState field.
        return GetComponent<UsableState>();
    }

    public virtual void OnMouseDown()
    {
        // Presses count during Gameplay and Intro and only while the level is not paused.
        if ((Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay &&
            Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Intro) ||
            Singleton<TMLevel>.Instance.isPaused) return;

        if (isBlocked) return;



        if (_objectToScale)
        {
            // Stopping the running tween first keeps a press and a release in quick succession
            // from fighting over the scale.
            iTween.Stop(_objectToScale);
            iTween.ScaleTo(_objectToScale, new Vector3(0.8f, 0.8f, 0.8f), 0.2f);
        }

        if (GetUsableSlotItem() == null) return;

        iTween.Stop(GetUsableSlotItem().spriteRenderer.gameObject);
        iTween.ScaleTo(GetUsableSlotItem().spriteRenderer.gameObject, new Vector3(0.8f, 0.8f, 0.8f), 0.2f);
    }

    public virtual void OnMouseUp()
    {
        if ((Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay &&
            Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Intro) ||
            Singleton<TMLevel>.Instance.isPaused) return;

        if (isBlocked) return;

        PlaySound("OnMouseUp");

        if (_objectToScale)
        {
            iTween.Stop(_objectToScale);
            iTween.ScaleTo(_objectToScale, Vector3.one, 0.2f);
        }

        if (GetUsableSlotItem() == null) return;
        iTween.Stop(GetUsableSlotItem().spriteRenderer.gameObject);
        iTween.ScaleTo(GetUsableSlotItem().spriteRenderer.gameObject, Vector3.one, 0.2f);
    }

    public void OnMouseEnter()
    {
        // Hover highlighting runs only during Gameplay, not in Intro, and not while paused.
        if (Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay ||
            Singleton<TMLevel>.Instance.isPaused) return;

        if (isBlocked) return;

        if (blockMouseMoveEvents) return;

        // Objects with a Portion component are never highlighted.
        if (GetComponent<Portion>()) return;

        //if collection is empty, lets gather sprite renderers
        if (_spriteRenderers.Count == 0)
        {
            // Inactive children are included. The loop below adds direct children again; the set
            // ignores the duplicates, and the filter at assignment time decides which renderers
            // change.
            _spriteRenderers.UnionWith(transform.GetComponentsInChildren<SpriteRenderer>(true));

            //I for exclude  additive renderers
            for (int i = 0; i < transform.childCount; i++)
            {
                var sr = transform.GetChild(i).GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    if (sr.material.shader != Singleton<MaterialManager>.Instance[MaterialManager.Mat.ADDITIVE].shader)
                    {
                        _spriteRenderers.Add(sr);
                    }
                }
            }
        }

        if (_spriteRenderers != null)
        {
            foreach (SpriteRenderer sr in _spriteRenderers)
            {
                try
                {
                    // Renderers using the additive shader, or named with the suffix
                    // "ignorehighlight" (in any case) or containing "shadow", keep their material.
                    // Errors from individual renderers are swallowed so one bad renderer does not
                    // stop the rest.
                    if (sr && sr.material.shader != Singleton<MaterialManager>.Instance[MaterialManager.Mat.ADDITIVE].shader
                        && !sr.gameObject.name.ToLower().EndsWith("ignorehighlight") && !sr.gameObject.name.Contains("shadow"))
                        sr.material = _highlightMaterial;
                }
                catch
                {
                }
            }
        }
        if (highlightedObject != null)
        {
            // Extra objects outside the hierarchy are highlighted too; each must have a
            // SpriteRenderer.
            highlightedObject.GetComponent<SpriteRenderer>().material = _highlightMaterial;

        }
        if (highlightedObjects != null)
        {
            foreach (GameObject go in highlightedObjects)
                go.GetComponent<SpriteRenderer>().material = _highlightMaterial;
        }

    }

    public void OnMouseExit()
    {
        if (Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay ||
            Singleton<TMLevel>.Instance.isPaused) return;

        if (isBlocked) return;

        if (blockMouseMoveEvents) return;

        // While blinking, leaving the mouse reapplies the blinking material instead of the
        // default, and the method ends there.
        if (_isBlinking)
        {
            Blink(true);
            return;
        }

        if (GetComponent<Portion>()) return;

        //if collection is empty, lets gather sprite renderers
        if (_spriteRenderers.Count == 0)
        {
            // Unlike the hover and blink paths, this lookup leaves out inactive children.
            _spriteRenderers.UnionWith(transform.GetComponentsInChildren<SpriteRenderer>());

            //I for exclude  additive renderers
            for (int i = 0; i < transform.childCount; i++)
            {
                SpriteRenderer sr = transform.GetChild(i).GetComponent<SpriteRenderer>();
                if (sr)
                {

                    if (sr.material.shader != Singleton<MaterialManager>.Instance[MaterialManager.Mat.ADDITIVE].shader &&
                        !sr.gameObject.name.ToLower().EndsWith("ignorehighlight") && !sr.gameObject.name.Contains("shadow"))
                    {
                        _spriteRenderers.Add(sr);
                    }
                }
            }
        }

        if (_spriteRenderers != null)
        {
            foreach (SpriteRenderer sr in _spriteRenderers)
            {
                try
                {
                    if (sr && sr.material.shader != Singleton<MaterialManager>.Instance[MaterialManager.Mat.ADDITIVE].shader &&
                        !sr.gameObject.name.ToLower().EndsWith("ignorehighlight") && !sr.gameObject.name.Contains("shadow"))
                        sr.material = _defaultMaterial;
                }
                catch
                {
                }
            }
        }

        if (highlightedObject != null)
        {
            highlightedObject.GetComponent<SpriteRenderer>().material = _defaultMaterial;
        }
        if (highlightedObjects != null)
        {
            foreach (GameObject go in highlightedObjects)
                go.GetComponent<SpriteRenderer>().material = _defaultMaterial;
        }
    }

    public void OnCharacterMouseUp()
    {
        if (isBlocked) return;

        if (currentState != null)
        {
            currentState.OnMouseUp();
        }
    }


    /// <summary>
    /// Returns the Action of the first user whose action has fired, or null; destroyed users
    /// compare equal to null and are skipped. With several fired users, set order decides which one
    /// is returned.
    /// </summary>
    public Action GetCurrentFiredAction()
    {
        Action currentAction = null;

        foreach (Character c in _currentUsers)
        {
            if (c == null) continue;

            if (c.GetComponent<Action>() != null
            && c.GetComponent<Action>().IsActionFired())
            {
                currentAction = c.GetComponent<Action>();
                break;
            }
        }

        return currentAction;
    }

    public void RegisterCharacter(Character character)
    {
        // Playable characters and followers are never tracked, and UnregisterCharacter applies the
        // same filter.
        if (character.characterType != Character.CharacterType.playable && !character.isFollower)
        {
            _currentUsers.Add(character);
        }
    }

    public virtual void UnregisterCharacter(Character character)
    {
        if (character.characterType != Character.CharacterType.playable && !character.isFollower)
        {
            _currentUsers.Remove(character);
        }
    }

    private void SetNodeChildrenData()
    {
        // Gives the NPC node a back-reference to this Usable only if it has none yet.
        if (nodeNPC && nodeNPC.usable == null) nodeNPC.usable = this;

        if (nodeContainer != null)
        {
            // Only direct children of the container are scanned; if several are tagged
            // "NodePlayable", the last one wins.
            foreach (Transform t in nodeContainer.transform)
            {
                var nodeComponent = t.GetComponent<Node>();
                if (nodeComponent == null) continue;

                //or search for Player Node
                if (t.tag == "NodePlayable")
                {
                    playerNode = nodeComponent;
                }
            }

        }
        else
        {
            // Without a container, playerNode keeps whatever value it already had.
            Debug.LogWarning("Usable " + gameObject.name + " doesn't contain nodes ", gameObject);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (nodeContainer != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, nodeContainer.transform.position);
        }
    }

    void OnDestroy()
    {
        TMLevel.OnTimelineStart -= TimelineEvHandler;
    }

    #region Usable Actions
    public void OnActionFire(Action action)
    {
        if (currentState != null)
        {
            currentState.OnActionFire(action);
        }

    }

    public virtual void OnActionService(Action action)
    {
        if (currentState != null)
        {
            currentState.OnActionService(action);
        }
    }

    public void OnActionTimeout(Action action)
    {
        if (currentState != null)
        {
            currentState.OnActionTimeout(action);
        }
    }

    public void OnActionComplete(Action action)
    {
        if (currentState != null)
        {
            currentState.OnActionComplete(action);
        }
    }

    public void OnActionBrawl(Action action)
    {
        if (currentState != null)
        {
            currentState.OnActionBrawl(action);
        }
    }

    /// <summary>
    /// State-driven events pass a null action to the state, and the state argument itself is not
    /// used.
    /// </summary>
    public void OnStateFire(UsableState state)
    {
        if (currentState != null)
        {
            currentState.OnActionFire(null);
        }
    }

    public void OnStateService(UsableState state)
    {
        if (currentState != null)
        {
            currentState.OnActionService(null);
        }
    }

    public void OnStateTimeout(UsableState state)
    {
        if (currentState != null)
        {
            currentState.OnActionTimeout(null);
        }
    }

    public void OnStateComplete(UsableState state)
    {
        if (currentState != null)
        {
            currentState.OnActionComplete(null);
        }
    }

    #endregion Usable Actions

    #region State Machine Actions

    public void SendFSMEvent(string eventStr)
    {
        if (usableStateFSM == null) return;

		// Sound keyed by the state being left plus the event, e.g. state "Idle" and event "Break"
		// give "Idle_Break". It is played before the transition.
		string stateTo = usableStateFSM.ActiveStateName + "_" + eventStr;
        PlaySound(stateTo);

        usableStateFSM.SendEvent(eventStr);

        // All existing state components are removed at once, so after the transition the new
        // component is the only UsableState on the object.
        var arr = GetComponents<UsableState>();

        foreach (var item in arr)
        {
            DestroyImmediate(item);
        }

        // The new component is created from the sheet row of the state the FSM reached.
        Type t = Type.GetType(Singleton<BalanceSheet>.Instance.usableStateSheet[usableStateFSM.ActiveStateName]["#type"]);
        currentState = (UsableState)gameObject.AddComponent(t);
        currentState.id = usableStateFSM.ActiveStateName;
    }

    #endregion State Machine Actions

    public void AddToChain(ActionData aData)
    {
        if (isBlocked) return;

        // Controllables are gathered before the null check, so a null aData still pays for the
        // scene search.
        Controllable[] lLevelNPCs = FindObjectsOfType(typeof(Controllable)) as Controllable[];

        if (aData == null || aData.actor == null) return;

        // "%playable" is replaced by the playable character's name and the result is split on
        // spaces. For example, "%playable Barman" with the playable "Hero" gives "Hero" and
        // "Barman".
        string[] actorIDs = aData.actor.Replace("%playable", Singleton<TMLevel>.Instance.playableCharacter).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string id in actorIDs)
        {
            foreach (Controllable currentActor in lLevelNPCs)
            {
                if (currentActor.gameObject.name == id || currentActor.gameObject.tag == id)
                {
                    // The chain goes to the first Controllable whose name or tag matches an id,
                    // and the method then returns, so later ids are never tried.
                    currentActor.AddtoChain(this, aData);
                    return;
                }
            }
        }
    }

    public void PlaySound(string eventId)
    {
        var whichOne = sounds.Where(s => s.EventId == eventId).FirstOrDefault();
        // With a matching entry that has a clip, both the event id and the clip are played;
        // otherwise only the event id is played.
        if (!string.IsNullOrEmpty(whichOne.AudioClip))
        {
            Singleton<SoundManager>.Instance.TryPlaySound(eventId);
            Singleton<SoundManager>.Instance.TryPlaySound(whichOne.AudioClip);
        }
        else
        {
            Singleton<SoundManager>.Instance.TryPlaySound(eventId);
        }
    }

    public float GetUpgradeBonusValue()
    {
        // Returns 0 when the object has no UpgradeBonus.
        return _upgradeBonus != null ? _upgradeBonus.GetBonus() : 0f;
    }

    public void Blink(bool state)
    {
        // For objects tagged with "queue" in any case, the character standing at the NPC node
        // blinks too. If that call fails, for example with no character present, the method
        // returns without changing this object's materials.
        if (tag.ToLower().Contains("queue"))
        {
            try
            {
                nodeNPC.Character.Blink(state);
            }
            catch
            {
                return;
            }
        }

        // Recorded before the materials change so that OnMouseExit knows which material to
        // restore.
        _isBlinking = state;

        if (state)
        {
            if (_spriteRenderers.Count == 0)
            {
                _spriteRenderers.UnionWith(transform.GetComponentsInChildren<SpriteRenderer>(true));

                //I for exclude  additive renderers
                for (int i = 0; i < transform.childCount; i++)
                {
                    var sr = transform.GetChild(i).GetComponent<SpriteRenderer>();
                    if (sr)
                    {
                        if (sr.material.shader != Singleton<MaterialManager>.Instance[MaterialManager.Mat.ADDITIVE].shader &&
                        !sr.gameObject.name.ToLower().EndsWith("ignorehighlight") && !sr.gameObject.name.Contains("shadow"))
                        {
                            _spriteRenderers.Add(sr);
                        }
                    }
                }
            }

            if (_spriteRenderers != null)
            {
                foreach (SpriteRenderer sr in _spriteRenderers)
                {
                    if (sr && sr.material.shader != Singleton<MaterialManager>.Instance[MaterialManager.Mat.ADDITIVE].shader &&
                        !sr.gameObject.name.ToLower().EndsWith("ignorehighlight") && !sr.gameObject.name.Contains("shadow"))
                        sr.material = _blinkingMaterial;
                }
            }

            if (highlightedObject != null)
            {
                highlightedObject.GetComponent<SpriteRenderer>().material = _blinkingMaterial;

            }

            if (highlightedObjects != null)
            {
                foreach (GameObject go in highlightedObjects)
                    go.GetComponent<SpriteRenderer>().material = _blinkingMaterial;
            }
        }
        else
        {
            if (_spriteRenderers.Count == 0)
            {
                _spriteRenderers.UnionWith(transform.GetComponentsInChildren<SpriteRenderer>(true));

                //I for exclude  additive renderers
                for (int i = 0; i < transform.childCount; i++)
                {
                    var sr = transform.GetChild(i).GetComponent<SpriteRenderer>();
                    if (sr)
                    {
                        if (sr.material.shader != Singleton<MaterialManager>.Instance[MaterialManager.Mat.ADDITIVE].shader &&
                        !sr.gameObject.name.ToLower().EndsWith("ignorehighlight") && !sr.gameObject.name.Contains("shadow"))
                        {
                            _spriteRenderers.Add(sr);
                        }
                    }
                    
                }
            }

            if (_spriteRenderers != null)
            {
                foreach (SpriteRenderer sr in _spriteRenderers)
                {
                    if (sr && sr.material.shader != Singleton<MaterialManager>.Instance[MaterialManager.Mat.ADDITIVE].shader &&
                        !sr.gameObject.name.ToLower().EndsWith("ignorehighlight") && !sr.gameObject.name.Contains("shadow"))
                        sr.material = _defaultMaterial;
                }
            }

            if (highlightedObject != null)
            {
                highlightedObject.GetComponent<SpriteRenderer>().material = _defaultMaterial;
            }
            if (highlightedObjects != null)
            {
                foreach (GameObject go in highlightedObjects)
                    go.GetComponent<SpriteRenderer>().material = _defaultMaterial;
            }
        }
    }

    private void TimelineEvHandler(object sender, Hashtable args)
    {
        try
        {
            // When an Outro timeline starts, blinking is switched off; any error in the arguments
            // is logged rather than thrown.
            if (args.ContainsKey("timelineType") && args["timelineType"].ToString() == "Outro")
            {
                Blink(false);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning(ex.Message + ex.StackTrace);
        }
    }

    public void PlayUseAnimation(float delay = 0f)
    {
        if (animator == null) return;

        // Plays the "use" state after the given delay in seconds; without an animator nothing
        // happens.
        Utils.DelayedCall(this, delay, () =>
        {
            animator.Play("use");
        });
    }

    #region Private Methods

    /// <summary>
    /// Setups default material.
    /// </summary>
    private void SetUpMaterials()
    {
        // Each shared material is fetched from the MaterialManager only once, by whichever Usable
        // wakes first.
        if (_defaultMaterial == null)
        {
            _defaultMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
        }
        if (_highlightMaterial == null)
        {
            _highlightMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.HIGHLIGHT];
        }
        if (_blinkingMaterial == null)
        {
            _blinkingMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.BLINKING];
        }
    }

    #endregion
}
