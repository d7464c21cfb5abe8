/*
 * Runs one on-screen character in a Unity scene. Each frame, Update picks an animation state name
 * and derives a mood from a Satisfaction component, and it rebuilds an AnimatorOverrideController
 * only when either of these changes. MoveToTarget and MoveToNode set _targetNode and _targetUsable
 * and add a fresh Movement component to walk there. MoveToTargetComplete registers the character
 * at the node and notifies its Action components. When a leader is set, the follower takes its
 * action, emote and satisfaction from that leader. The mouse handlers forward hover and click to
 * the target Usable and swap the sprite material, using three static materials shared by every
 * character.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Raised from Update on every frame the character is moving, with the running total distance and
/// the GameObject name.
/// </summary>
public delegate void WalkingHandler(float distance, string characterName);
public class Character : MonoBehaviour
{
	public bool IsMoving
	{
		get
		{
			// The getter also refreshes _movement, which the walking branch of Update reads right
			// afterwards, so reading IsMoving is what keeps that field current.
			_movement = GetComponent<Movement>();
			return _movement != null;
		}
	}

	public enum CharacterMood
	{
		normal,
		angry,
		happy
	};

	public enum CharacterType
	{
		npc,
		generic,
		playable
	};

	public enum CharacterGender
	{
		male,
		female
	};

	//Field variables
	//--------------------------------------------------

	private float _walkSpeed = 7.0F;
	//Inspector: character speed in regards to one unit in world space
	//-------------------------------------
	private float _baseSpeed = 7.0F;
	//Inspector: character speed in regards to one unit in world space
	//-------------------------------------
	private float _walkingSpeedBonus;
	//Inspector: character speed in regards to one unit in world space
	//-------------------------------------
	[HideInInspector]
	public bool isFollower;
	/// <summary>
	/// When set, animation choice, the fired action and satisfaction are read from this leader
	/// instead of from this character.
	/// </summary>
	public Character leader;
	public string characterGroup;
	public string animPrefix;
	public CharacterType characterType;
	public CharacterGender characterGender = CharacterGender.male;
	public GameObject sprite;
	public BoxCollider2D collider;
	/// <summary>
	/// Keeps MoveToTargetComplete from re-enabling the collider on arrival.
	/// </summary>
	public bool colliderAlwaysDisabled = false;
	/// <summary>
	/// Walked distance in world units; it is counted only for the playable character during
	/// gameplay and is reduced by whole amounts once it reaches 1.
	/// </summary>
	public float distanceTraveled = 0f;
	public float totalDistanceTraveled = 0f;
	//Character descriptive data obtained from spreadsheet like: speed, satisfaction, polarity, isPlayerControlled etc.
	//------------------------------------------------------------
	[HideInInspector]
	public CharacterData characterData;
	//A refference to the Usable or node the character is supposed to use
	//--------------------------------
	Usable _targetUsable = null;
	/// <summary>
	/// Recomputed each frame from satisfaction: below 40 is angry, below 60 is normal, otherwise
	/// happy.
	/// </summary>
	private CharacterMood _currentMood = CharacterMood.happy;
	Usable _lastUsable = null;

	/// <summary>
	/// Together with _previousAnimState, holds the state and mood the current override controller
	/// was built for; a difference from these triggers a rebuild.
	/// </summary>
	private CharacterMood _previousMood = CharacterMood.happy;

	Usable _suspendedUsable = null;

	//A reference to the Node the character is target on using
	//--------------------------------
	Node _targetNode = null;
	//A destination point the character is currently on or arrived at
	//--------------------------------
	Node _currentNode = null;
	//Stores the last Node that this Character was registered at
	//--------------------------------
	Node _lastNode = null;

	//Stores the destination target, i.e. "Staff" (player) or "Cook1" (npc)
	//--------------------------------
	string _destination = string.Empty;

	//Container for the animator component attached to the character
	//--------------------------------
	private Animator _animator = null;

	//Container for the movement component that is attached to the character
	//--------------------------------
	private Movement _movement = null;

	//Container that stores the controller attached to the character animator
	//--------------------------------
	private RuntimeAnimatorController _runtimeAnimatorController;

	//Container that stores the animation mode
	//--------------------------------
	private string _previousAnimState = string.Empty;

	/// <summary>
	/// Copied from _baseAnimState each frame; it is the name passed to AnimationManager.
	/// </summary>
	private string _currentAnimState = string.Empty;

	/// <summary>
	/// Working value that Update overwrites step by step; the last assignment wins.
	/// </summary>
	private string _baseAnimState = string.Empty;

	//Container that stores the mirrored transform
	int _isMirrored = 0;

	//container for idle controllable animation
	private float _idleAnimationCounter = 0.0f;
	/// <summary>
	/// Its item field is parsed as the number of seconds of inactivity before the idle action is
	/// created.
	/// </summary>
	private ActionData _idleAnimationData = null;

	//container for satisfaction icon
	public SatisfactionMetter _satisfactionMetter;

	//container for last action fired by character
	private Action _lastAction;

	//SpriteRenderer of character
	SpriteRenderer _spriteRenderer;

	//Materials
	static Material _defaultMaterial;
	/// <summary>
	/// Static, so the first character fills them and every later character reuses the same
	/// instances.
	/// </summary>
	static Material _highlightMaterial;
	static Material _blinkingMaterial;

	/// <summary>
	/// While true, OnMouseExit restores the blinking material instead of the default one.
	/// </summary>
	bool _isBlinking = false;

	/// <summary>
	/// Emotes that get a direction suffix such as "_e"; static, so it is shared by all characters.
	/// </summary>
	static HashSet<string> _directionalAnimations;

	public static WalkingHandler OnWalk = null;
	public static event ActionEvHandler OnChangeMoodEv = null;

	//Called when class is instantiated for the first time. Should be where to initialize variables
	//-------------------------------------
	void Awake()
	{
		// Balance data is keyed by the name without its trailing parenthesised part, e.g.
		// "Cook1(Clone)" looks up "Cook1".
		Sheet.Row row = Singleton<BalanceSheet>.Instance.characterSheet[GetSplitedCharName()];
		characterData = new CharacterData(row);

		if (gameObject.GetComponent<Animator>() != null)
			_animator = gameObject.GetComponent<Animator>();

		// Stored so each rebuild can start from the original controller rather than from a
		// previous override.
		_runtimeAnimatorController = _animator != null ? _animator.runtimeAnimatorController : null;

		SetUpMaterials();

		// Runs after the Animator lookup, but it changes the shared set for every character, not
		// only this one.
		SetUpDirectionalAnimations();
	}

	//Called first after awake. Used to inject code into the class
	//-------------------------------------
	void Start()
	{
		if (gameObject.GetComponent<Bubble>() == null)
			gameObject.AddComponent<Bubble>();

		// Only the playable character sums the bonuses; e.g. two upgrades returning 1 and 2 give a
		// bonus of 3.
		UpgradeBonusWalkingSpeed[] upgradeBonusWalkingSpeeds = FindObjectsOfType<UpgradeBonusWalkingSpeed>();
		if (upgradeBonusWalkingSpeeds != null)
		{
			if (gameObject.name == TMLevel.Instance.playableCharacter)
				for (int i = 0; i < upgradeBonusWalkingSpeeds.Length; i++)
				{
					_walkingSpeedBonus += upgradeBonusWalkingSpeeds[i].GetBonus();
				}
		}

		// The key is built from the cleaned name, e.g. "Cook1" reads "actionCook1Idle".
		_idleAnimationData = new ActionData(Singleton<BalanceSheet>.Instance.actionSheet["action" + GetSplitedCharName() + "Idle"]);
	}

	void SetUpDirectionalAnimations()
	{
		// In intro and outro timelines "idle" is not directional. On the very first call the set
		// is still null, so the toggle is skipped and the set is built with "idle" in it whatever
		// the timeline.
		if (TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Intro || TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Outro)
		{
			if (_directionalAnimations != null) _directionalAnimations.Remove("idle");
		}
		else
		{
			if (_directionalAnimations != null) _directionalAnimations.Add("idle");
		}
		if (_directionalAnimations != null) return;

		_directionalAnimations = new HashSet<string>();
		_directionalAnimations.Add("order");
		_directionalAnimations.Add("eat");
		_directionalAnimations.Add("work");
		_directionalAnimations.Add("cleantable");
		_directionalAnimations.Add("makeup");
		_directionalAnimations.Add("sit");
		_directionalAnimations.Add("make_up_sit");
		_directionalAnimations.Add("shout");
		_directionalAnimations.Add("speakersit");
		_directionalAnimations.Add("thinkabout");
		_directionalAnimations.Add("sit_car");
		_directionalAnimations.Add("order_car");
		_directionalAnimations.Add("drink");
		_directionalAnimations.Add("shocked_sit");
		_directionalAnimations.Add("glass_sit");
		_directionalAnimations.Add("murmur_left_sit");
		_directionalAnimations.Add("murmur_left_sit_once");
		_directionalAnimations.Add("kickabox_once");
		_directionalAnimations.Add("bitepull_b_once");
		_directionalAnimations.Add("bitepull_b");
		_directionalAnimations.Add("sniffair");
		_directionalAnimations.Add("snifffloor");
		_directionalAnimations.Add("idle");
	}

	//provides to Bubble the current Mood
	public string GetCurrentMood()
	{
		return _currentMood.ToString();
	}

	//Fixed update is called every frame and should be where custom game loop code is processed
	//-------------------------------------
	void Update()
	{
		if (_animator != null)
		{
			//Idle animation
			Controllable controllable = GetComponent<Controllable>();
			// The idle timer only runs in gameplay, for the playable character or a Helper, while
			// it is controllable, has an empty action chain and has no Action or Compound
			// component.
			if (_idleAnimationData.id != string.Empty && TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay
				&& (name == TMLevel.Instance.playableCharacter || CompareTag("Helper")) && controllable && controllable._actionChain.Count == 0 && GetComponent<Action>() == null && GetComponent<Compound>() == null)
			{
				_idleAnimationCounter += Time.deltaTime;
				// The counter is not reset here; it goes back to zero on the first frame where any
				// of the conditions above fails.
				if (_idleAnimationCounter > Utils.ToFloat(_idleAnimationData.item))
				{
					Singleton<ActionManager>.Instance.CreateAction(_idleAnimationData);
				}
			}
			else
			{
				_idleAnimationCounter = 0.0f;
			}

			//Walking
			if (IsMoving)
			{
				// _walkSpeed feeds only the distance counters; the actual movement speed is set in
				// MoveToNode.
				if (_walkingSpeedBonus > 0 && gameObject.name == TMLevel.Instance.playableCharacter)
				{
					_walkSpeed = _baseSpeed + _walkingSpeedBonus;
				}

				if (gameObject.name == TMLevel.Instance.playableCharacter && TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
				{
					distanceTraveled += Time.deltaTime * _walkSpeed;
					totalDistanceTraveled += Time.deltaTime * _walkSpeed;
					// Once at least one unit has built up, the amount returned by Utils.Div is
					// subtracted from distanceTraveled; totalDistanceTraveled keeps growing.
					if (distanceTraveled >= 1.0f)
					{
						float n = Utils.Div(distanceTraveled);
						distanceTraveled -= n;
					}
				}
				if (OnWalk != null)
					OnWalk(totalDistanceTraveled, gameObject.name);

				// Mirroring is reset first, so a west-facing flip from a previous frame does not
				// stay on when the direction changes.
				if (_isMirrored == 1)
				{
					transform.rotation = Quaternion.AngleAxis(0.0f, Vector3.up);
					_isMirrored = 0;
				}

				if (_movement != null && _movement.currentDirection != string.Empty)
				{
					if (_movement.currentDirection == "w")
					{
						// With no "walk_w" clip, west is shown as "walk_e" rotated 180 degrees
						// about Y.
						if (!Singleton<AnimationManager>.Instance.HasAnimation(gameObject.name, "walk_w"))
						{
							_baseAnimState = "walk_e";
							if (_isMirrored == 0)
							{
								transform.rotation = Quaternion.AngleAxis(180.0f, Vector3.up);
								_isMirrored = 1;
							}
						}
						else
							_baseAnimState = "walk_w";

					}
					else
					{
						// E.g. direction "n" gives "walk_n".
						_baseAnimState = "walk_" + _movement.currentDirection;
					}
				}
			}
			else
			{
				if (_isMirrored == 1)
				{
					transform.rotation = Quaternion.AngleAxis(0.0f, Vector3.up);
					_isMirrored = 0;
				}

				// A follower uses the leader's action only once it has fired; otherwise
				// localAction stays null.
				Action localAction = null;
				if (leader != null)
				{
					if (leader.GetActiveComponent<Action>() != null && leader.GetActiveComponent<Action>().IsActionFired())
						localAction = leader.GetActiveComponent<Action>();
				}
				else
				{
					localAction = this.GetActiveComponent<Action>();
				}

				// Outside gameplay, a non-walk state from the previous frame is kept unless a
				// story action is active.
				if (string.IsNullOrEmpty(_previousAnimState) || _previousAnimState.StartsWith("walk_") || localAction is ActionStory || TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
				{
					if (localAction != null && localAction.IsActionFired() && !string.IsNullOrEmpty(localAction.aData.emot))
						_baseAnimState = localAction.aData.emot;
					else
						_baseAnimState = "idle";
				}
				else
				{
					_baseAnimState = _previousAnimState;
				}


				// The suffix comes from the facing of the node the character is heading to or
				// standing at.
				string suffix = string.Empty;
				if (_targetNode != null)
				{
					switch (_targetNode.direction)
					{
						case Node.Direction.w:
							suffix = "_w"; break;
						case Node.Direction.n:
							suffix = "_n"; break;
						case Node.Direction.e:
							suffix = "_e"; break;
						case Node.Direction.s:
							suffix = "_s"; break;
						default:
							suffix = string.Empty; break;
					}
				}

				// E.g. a fired "eat" action at a west node gives "eat_w", which is replaced by
				// "eat_e" and mirrored below.
				if (localAction != null && localAction.IsActionFired() && _directionalAnimations.Contains(localAction.aData.emot))
				{
					_baseAnimState = localAction.aData.emot + suffix;
					if (suffix == "_w")
						_baseAnimState = localAction.aData.emot + "_e";
				}
				if (suffix == "_w")
				{
					if (_isMirrored == 0)
					{
						transform.rotation = Quaternion.AngleAxis(180.0f, Vector3.up);
						_isMirrored = 1;
					}
				}
				else
				{
					if (_isMirrored == 1)
					{
						transform.rotation = Quaternion.AngleAxis(0.0f, Vector3.up);
						_isMirrored = 0;
					}
				}

				if (leader != null)
				{
					var leaderAction = leader.GetActiveComponent<Action>();
					// localAction was taken from the same leader call, so for a follower all four
					// checks read the leader's emote.
					if (leaderAction != null && leaderAction.IsActionFired() &&
						(leaderAction.aData.emot == "order" || leaderAction.aData.emot == "eat" || localAction.aData.emot == "sit" ||
						localAction.aData.emot == "thinkabout"))
					{
						_baseAnimState = leaderAction.aData.emot + suffix;
						if (leaderAction.aData.id == "actionEat")
						{
							// Finds this follower's position in the leader's list; follower i is
							// matched with inventory item i. If it is not found, index stays 0.
							int index = 0;
							var leaderScript = leader.GetComponent<CharacterLeader>();
							for (int i = 0; i < leaderScript.followers.Count; i++)
							{
								if (leaderScript.followers[i] == this) index = i;
							}
							Inventory inventory = leader.GetComponent<Inventory>();
							try
							{
								// An item name ending in "drink" or containing "juice" selects
								// drinking. An out-of-range index throws and is caught below,
								// which falls back to eating.
								if (inventory.items[index].ToLower().EndsWith("drink") || inventory.items[index].ToLower().Contains("juice"))
								{
									_baseAnimState = "drink" + suffix;
								}
								else
								{
									_baseAnimState = "eat" + suffix;
								}
							}
							catch
							{
								_baseAnimState = "eat" + suffix;
							}
						}

						// The west branch picks the same clip with an "_e" suffix and flips the
						// sprite; here the index is bounds-checked instead of caught.
						if (suffix == "_w")
						{
							if (leaderAction.aData.id == "actionEat")
							{
								int index = 0;
								CharacterLeader leaderScript = leader.GetComponent<CharacterLeader>();
								for (int i = 0; i < leaderScript.followers.Count; i++)
								{
									if (leaderScript.followers[i] == this) index = i;
								}
								Inventory inventory = leader.GetComponent<Inventory>();
								if (inventory.items.Count > index)
								{
									if (inventory.items[index].ToLower().EndsWith("drink") || inventory.items[index].ToLower().Contains("juice"))
									{
										_baseAnimState = "drink_e";
									}
									else
									{
										_baseAnimState = "eat_e";
									}
								}
								else
								{
									_baseAnimState = "eat_e";
								}
							}
							else
							{
								_baseAnimState = leaderAction.aData.emot + "_e";
							}

							if (_isMirrored == 0)
							{
								transform.rotation = Quaternion.AngleAxis(180.0f, Vector3.up);
								_isMirrored = 1;
							}
						}
						else
						{
							if (_isMirrored == 1)
							{
								transform.rotation = Quaternion.AngleAxis(0.0f, Vector3.up);
								_isMirrored = 0;
							}
						}
					}
					else
					{
						// A leader holding items without a matching fired action makes its
						// followers sit facing east.
						if (leader.GetComponent<Inventory>().items.Count > 0)
						{
							_baseAnimState = "sit_e";
						}
					}
				}
				// North and south facings are never mirrored.
				if (suffix == "_s" || suffix == "_n")
				{
					transform.rotation = Quaternion.AngleAxis(0.0f, Vector3.up);
				}
			}
			//MOOD CALCULATION
			////////////////////////////////////////////
			Satisfaction satClone;

			// Followers share the leader's mood. With no Satisfaction component the mood is left
			// unchanged.
			if (leader != null)
				satClone = leader.GetComponent<Satisfaction>();
			else
				satClone = GetComponent<Satisfaction>();

			_currentAnimState = _baseAnimState;

			if (satClone != null)
			{
				// E.g. a level of 45 is not below 40 but is below 60, so the mood is normal.
				if (satClone.SatisfactionLevel < 40)
				{
					_currentMood = Character.CharacterMood.angry;
				}
				else if (satClone.SatisfactionLevel < 60)
				{
					_currentMood = Character.CharacterMood.normal;
				}
				else
				{
					_currentMood = Character.CharacterMood.happy;
				}
			}


			// Listeners receive a table with a "mood" entry. Only anger plays a sound, chosen by
			// gender, e.g. "CharacterGotAngry_female".
			if (_previousMood != _currentMood)
			{
				Hashtable table = new Hashtable();
				table.Clear();
				table.Add("mood", _currentMood.ToString());

				if (OnChangeMoodEv != null)
					OnChangeMoodEv(this, table);
				switch (_currentMood)
				{
					case CharacterMood.normal:
						break;
					case CharacterMood.happy:
						break;
					case CharacterMood.angry:
						Singleton<SoundManager>.Instance.TryPlaySound("CharacterGotAngry_" + characterGender.ToString()); break;
				}


			}

			//Animation state has changed. Fetch new animations to override the c
			////////////////////////////////////////////
			if (_currentAnimState != _previousAnimState || _currentMood != _previousMood)
			{
				// Resetting to the stored base controller makes the new override wrap the original
				// rather than the previous override.
				_animator.runtimeAnimatorController = _runtimeAnimatorController;

				AnimatorOverrideController overrideController = new AnimatorOverrideController();
				overrideController.runtimeAnimatorController = _animator.runtimeAnimatorController;
				AnimationClip animationClip = null;
				if (TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
				{
					// The clip owner name drops "(Clone)", "Play" and "Direct", e.g.
					// "CookPlay(Clone)" becomes "Cook". Gameplay picks the clip by mood; other
					// timelines pick it by animPrefix.
					animationClip = Singleton<AnimationManager>.Instance.GetAnimation(gameObject.name.Replace("(Clone)", string.Empty).Replace("Play", string.Empty).Replace("Direct", string.Empty), _currentAnimState, _currentMood);
				}
				else
				{
					animationClip = Singleton<AnimationManager>.Instance.GetAnimation(gameObject.name.Replace("(Clone)", string.Empty).Replace("Play", string.Empty).Replace("Direct", string.Empty), _currentAnimState, animPrefix);
				}

				if (animationClip != null)
				{
					// Every state is played through the single "idle" state, whose clip is swapped
					// here.
					overrideController["idle"] = animationClip;
					_animator.runtimeAnimatorController = overrideController;
				}
				else if (!name.StartsWith("Oskar")) Debug.LogError("OverrideClip " + _currentAnimState + " for " + name + " null");

				//Weird overrides
				if (!string.IsNullOrEmpty(_baseAnimState) && _baseAnimState.ToLower().StartsWith("walk"))
				{
					// Walk clips play at twice the walk or story speed from the character data.
					_animator.speed = TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay ?
						2.0f * Utils.ToFloat(characterData.walkSpeed) : 2.0f * Utils.ToFloat(characterData.storySpeed);
				}
				else
				{
					_animator.speed = 1.0f;
				}

				if (isFollower)
				{
					// Followers start at a random normalised time between 0.2 and 0.6, so a group
					// does not animate in lockstep.
					_animator.Play("idle", -1, UnityEngine.Random.Range(0.2f, 0.6f));
				}
				else
				{
					_animator.Play("idle", -1, 0);
				}


				// Recording these stops further rebuilds until the state or the mood changes
				// again.
				_previousAnimState = _currentAnimState;
				_previousMood = _currentMood;
			}
		}
	}

	/// <summary>
	/// Cuts at the last "(" only if it is not the first character: "Guest(Clone)" becomes "Guest",
	/// "Guest (2)" becomes "Guest " with its space, and "(x)" is left as it is.
	/// </summary>
	private string GetSplitedCharName()
	{
		string text = gameObject.name;
		int n = text.LastIndexOf("(");
		if (n > 0)
		{
			text = text.Substring(0, n);
		}
		return text;
	}

	//Called each time the character model receives a MouseUp()
	//-------------------------------------
	public void OnMouseUp()
	{
		// A follower forwards clicks to the Usable that owns its target node. A standing character
		// without its own Usable also forwards them to its target Usable, so both forwards can
		// happen on one click.
		if (isFollower && !GetComponentInChildren<AnimateAndSoundOnClick>() && _targetNode)
		{
			Usable usable = _targetNode.GetComponentInParent<Usable>();
			usable.OnMouseUp();
			usable.OnCharacterMouseUp();
		}
		if (_targetUsable != null && !IsMoving && GetComponent<Usable>() == null)
		{
			_targetUsable.OnMouseUp();
			_targetUsable.OnCharacterMouseUp();
		}
	}

	//Called each time the characters model receives a MouseEnter()
	//-------------------------------------
	public void OnMouseEnter()
	{
		// Hover handling is active only in gameplay and never for characters that carry their own
		// Usable.
		if (TMLevel.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay)
			return;

		if (GetComponent<Usable>() != null)
			return;

		if (isFollower && !GetComponentInChildren<AnimateAndSoundOnClick>() && _targetNode)
		{
			Usable usable = _targetNode.GetComponentInParent<Usable>();
			usable.OnMouseEnter();
			return;
		}

		if (_targetUsable)
		{
			_targetUsable.OnMouseEnter();
		}

		// Self-highlighting applies only when the target Usable's tag contains "queue",
		// "sideobjective" or "entertainer", and the character also has one of the listed action
		// components.
		if (_targetUsable && !(_targetUsable.tag.ToLower().Contains("queue") || _targetUsable.tag.ToLower().Contains("sideobjective") || _targetUsable.tag.ToLower().Contains("entertainer")))
			return;

		if (_targetUsable != null)
		{
			if (GetComponent<ActionRequireItem>() != null || GetComponent<ActionDeliverPackage>() != null || GetComponent<ActionFeeding>() || GetComponent<ActionSimpleLeave>())
			{
				// The first child SpriteRenderer is looked up once and cached for Blink and
				// OnMouseExit.
				if (_spriteRenderer == null)
				{
					_spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
				}
				_spriteRenderer.material = _highlightMaterial;
			}
		}
	}

	//Called each time when d characters model receives a MouseExit()
	//-------------------------------------
	public void OnMouseExit()
	{
		if (TMLevel.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay)
			return;

		if (GetComponent<Usable>() != null)
			return;

		// While blinking, leaving the character restores the blinking material rather than the
		// default one.
		if (_isBlinking)
		{
			Blink(true);
			return;
		}

		if (isFollower && !GetComponentInChildren<AnimateAndSoundOnClick>() && _targetNode)
		{
			Usable usable = _targetNode.GetComponentInParent<Usable>();
			usable.OnMouseExit();
			return;
		}

		if (_targetUsable)
		{
			_targetUsable.OnMouseExit();
		}

		// Mirrors OnMouseEnter; with no target Usable the material is still reset to the default.
		if (_targetUsable && !(_targetUsable.tag.ToLower().Contains("queue") || _targetUsable.tag.ToLower().Contains("sideobjective") || _targetUsable.tag.ToLower().Contains("entertainer")))
			return;

		if (_spriteRenderer == null)
		{
			_spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
		}
		_spriteRenderer.material = _defaultMaterial;
	}

	/// <summary>
	/// true applies the blinking material and makes hover exits keep it; false restores the default
	/// material.
	/// </summary>
	public void Blink(bool state)
	{
		_isBlinking = state;
		if (state)
		{
			if (_spriteRenderer == null)
			{
				_spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
			}
			_spriteRenderer.material = _blinkingMaterial;

		}
		else
		{
			if (_spriteRenderer == null)
			{
				_spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
			}
			_spriteRenderer.material = _defaultMaterial;
		}
	}

	/// <summary>
	/// Clears hover state, then walks to the Usable's player node.
	/// </summary>
	public bool MoveToTarget(Usable destination)
	{
		OnMouseExit();
		return MoveToNode(destination.playerNode);
	}

	/// <summary>
	/// Cancels queue arrivals, remembers the destination for MoveRetry and clears hover. It may
	/// fire in place; otherwise it disables the collider for the walk, leaves the current node and
	/// usables, and resolves the name first as a GameObject and then through Node.Find.
	/// </summary>
	public bool MoveToTarget(string destination)
	{
		NodeQueue.GlobalIncomingCancel(this);
		_destination = destination;
		Blink(false);
		OnMouseExit();

		if (TryFireActionWithTheSamePosition(destination))
			return true;

		if (collider != null)
			collider.enabled = false;

		TryUnsetCurrentNode();
		ReleaseNodes();

		GameObject targetGo = GameObject.Find(destination);
		if (targetGo)
		{
			Node node = targetGo.GetComponent<Node>();
			if (node)
				return MoveToNode(node);
		}

		// _targetNode is overwritten even when nothing is found, so a false return leaves no
		// target, a disabled collider and released nodes.
		_targetNode = Node.Find(destination);
		if (_targetNode)
		{
			return MoveToNode(_targetNode);
		}

		return false;
	}

	private bool TryFireActionWithTheSamePosition(string destination)
	{
		// True when the character already stands on the active NPC node of a target Usable whose
		// tag equals the destination. It returns true even while moving, without firing, so the
		// caller does not walk.
		if (_targetUsable != null && _targetUsable.tag == destination
			&& _currentNode is NodeUsable && _targetUsable.nodeNPC == _currentNode
			&& _currentNode.gameObject.activeInHierarchy)
		{
			if (!IsMoving)
			{
				// Only the first enabled Action on the character fires.
				var firstAction = GetComponents<Action>().Where(a => a.enabled == true).FirstOrDefault();
				if (firstAction != null)
					firstAction.Fire();
			}

			return true;
		}

		return false;
	}

	public bool MoveToNode(Node targetNode)
	{
		TryUnsetCurrentNode();

		// Clears this character's incoming registration at the previous target before switching.
		if (_targetNode)
		{
			_targetNode.ClearIncoming(this);
		}

		_targetNode = targetNode;
		// Followers keep their current _targetUsable.
		if (!isFollower)
			_targetUsable = targetNode is NodeUsable ? (targetNode as NodeUsable).usable : null;

		// At zero distance there is no walk, and arrival is handled immediately.
		if (Vector3.Distance(transform.position, targetNode.transform.position) > 0.0f)
		{
			if (targetNode is NodeQueue)     //cover quick node change while moving to queue node 
				(targetNode as NodeQueue).Incoming(this);

			// Existing Movement components are destroyed so only the new one drives the walk;
			// Unity applies Destroy at the end of the frame.
			Movement[] movements = GetComponents<Movement>();
			foreach (var movement in movements)
			{
				Destroy(movement);
			}
			// Gameplay speed is the data walk speed plus the upgrade bonus; other timelines use
			// the story speed.
			gameObject.AddComponent<Movement>().SetTarget(targetNode.gameObject, TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay ? (Utils.ToFloat(characterData.walkSpeed) + _walkingSpeedBonus) : Utils.ToFloat(characterData.storySpeed));
		}
		else
		{
			MoveToTargetComplete();
		}

		// A leader guides its followers after its own target has been set.
		CharacterLeader characterLeader = GetComponent<CharacterLeader>();
		if (characterLeader != null)
		{
			characterLeader.GuideFollowers();
		}

		var action = GetComponents<Action>().Where(a => a.enabled == true).FirstOrDefault();
		if (action)
		{
			action.OnMove();
		}

		// Always returns true once a node is given.
		return true;
	}

	public void MoveToTargetComplete()
	{
		if (GetComponent<Movement>() != null)
			Destroy(GetComponent<Movement>());

		// If the node refuses registration, e.g. a blocked queue, the method returns after
		// removing Movement, leaving the current node and usable unchanged.
		if (_targetNode)
		{
			//_targetNode is queue, and queue is blocked at the moment, do not unset yet! do not change state yet!
			if (!_targetNode.Register(this))
				return;

			if (_targetNode is NodeUsable)
				_targetUsable = (_targetNode as NodeUsable).usable;
			else
				_targetUsable = null;
		}

		// Set even when _targetNode is null.
		_currentNode = _targetNode;

		if (_targetNode != null)
		{
			// Only a NodeUsable or a plain Node (not a subclass) enables the collider and fires an
			// action; other subclasses such as queue nodes do neither.
			if (_targetNode is NodeUsable || !_targetNode.GetType().IsSubclassOf(typeof(Node)))
			{
				// Controllable characters do not get their collider back on arrival.
				if (GetComponent<Controllable>() == null && !colliderAlwaysDisabled)
				{
					collider.enabled = true;
				}

				var action = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(GetComponents<Action>(), a => a.enabled == true));
				if (action != null)
				{
					action.Fire();
				}
			}
		}

		if (GetComponentInChildren<AnimateAndSoundOnClick>() && !colliderAlwaysDisabled)
		{
			collider.enabled = true;
		}



		// The first enabled action gets OnNodeReach; every action, enabled or not, gets
		// OnNodeReachBackground.
		var currentAction = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(GetComponents<Action>(), a => a.enabled == true));
		if (currentAction)
		{
			currentAction.OnNodeReach(_currentNode);
		}

		var allActions = GetComponents<Action>();
		foreach (var action in allActions)
		{
			action.OnNodeReachBackground(_currentNode);
		}

		CharacterLeader characterLeader = GetComponent<CharacterLeader>();
		if (characterLeader != null)
		{
			characterLeader.GuideFollowers();
		}

		if (_targetNode)
		{
			// Snaps to the node's exact position with z set to 0.
			transform.position = new Vector3(_targetNode.transform.position.x, _targetNode.transform.position.y, 0.0f);
		}
	}

	/// <summary>
	/// Does nothing if no named destination was recorded; if the destination cannot be resolved,
	/// the character is sent to "Exit".
	/// </summary>
	public void MoveRetry()
	{
		if (_destination == string.Empty) return;

		if (!MoveToTarget(_destination))
		{
			ForceLeave();
		}
	}

	public void TryUnsetCurrentNode(bool isLastQueueCharacter = false)
	{
		// Playable characters never clear their node, and other characters clear it only during
		// gameplay.
		if (characterType == CharacterType.playable) return;

		if (_currentNode == null) return;

		if (TMLevel.Instance.GetCurrentTimelineState() == TMLevel.TimelineType.Gameplay.ToString())
			_currentNode.Clear(this);
	}

	/// <summary>
	/// Releases the suspended usable first, then unregisters from the target usable; the fields
	/// themselves are not cleared.
	/// </summary>
	public void ReleaseNodes()
	{
		ReleaseSuspendedUsable();

		if (_targetUsable != null)
		{
			_targetUsable.UnregisterCharacter(this);
		}
	}

	public void ReleaseSuspendedUsable()
	{
		if (_suspendedUsable != null)
		{
			_suspendedUsable.UnregisterCharacter(this);
			// Unregisters, then reports the last action to the usable's current state.
			_suspendedUsable.currentState.OnActionComplete(_lastAction);
		}
	}

	public Usable GetTargetUsable()
	{
		return _targetUsable;
	}

	public Usable GetLastUsable()
	{
		return _lastUsable;
	}

	public Node GetTargetNode()
	{
		return _targetNode;
	}

	public Node GetLastNode()
	{
		return _lastNode;
	}

	public Node GetCurrentNode()
	{
		return _currentNode;
	}

	void OnEnable()
	{
		// The collider starts disabled each time the character is enabled and is switched back on
		// only on arrival.
		if (collider != null)
			collider.enabled = false;
	}

	/// <summary>
	/// Removes any speech bubble, then asks ActionManager for an "ActionLeave" action of type
	/// "ActionDestroy" that moves this actor to the target object.
	/// </summary>
	public void ForceLeave(string target = "Exit")
	{
		var bubble = GetComponent<Bubble>();
		if (bubble != null)
		{
			bubble.TryDestroyCurrentBubble(false);
		}
		ActionData _dataAction = new ActionData();
		_dataAction.actor = gameObject.name;
		_dataAction.id = "ActionLeave";
		_dataAction.type = "ActionDestroy";
		_dataAction.target = target;
		Singleton<ActionManager>.Instance.CreateAction(_dataAction, gameObject, null);
	}

	void OnDestroy()
	{
		// A satisfaction meter marked isFixed is kept; any other meter is destroyed with the
		// character.
		if (_satisfactionMetter && !_satisfactionMetter.isFixed)
			Destroy(_satisfactionMetter.gameObject);
		var bubble = GetComponent<Bubble>();
		if (bubble != null)
		{
			bubble.TryDestroyCurrentBubble(false);
		}
	}

	/// <summary>
	/// Each material is fetched only while its static slot is empty.
	/// </summary>
	private void SetUpMaterials()
	{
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


	/// <summary>
	/// Applies an emote immediately, using the same rebuild as Update but without the missing-clip
	/// log and without restarting non-followers. Recording the previous values keeps the next
	/// Update from rebuilding unless the state it computes differs.
	/// </summary>
	public void InjectEmot(string emot)
	{

		_baseAnimState = emot;
		_currentAnimState = emot;

		_animator.runtimeAnimatorController = _runtimeAnimatorController;

		AnimatorOverrideController overrideController = new AnimatorOverrideController();
		overrideController.runtimeAnimatorController = _animator.runtimeAnimatorController;
		AnimationClip animationClip = null;
		if (TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay)
		{
			animationClip = Singleton<AnimationManager>.Instance.GetAnimation(gameObject.name.Replace("(Clone)", string.Empty).Replace("Play", string.Empty).Replace("Direct", string.Empty), _currentAnimState, _currentMood);
		}
		else
		{
			animationClip = Singleton<AnimationManager>.Instance.GetAnimation(gameObject.name.Replace("(Clone)", string.Empty).Replace("Play", string.Empty).Replace("Direct", string.Empty), _currentAnimState, animPrefix);
		}

		if (animationClip != null)
		{
			overrideController["idle"] = animationClip;
			_animator.runtimeAnimatorController = overrideController;
		}

		//Weird overrides
		if (!string.IsNullOrEmpty(_baseAnimState) && _baseAnimState.ToLower().StartsWith("walk"))
		{
			_animator.speed = TMLevel.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay ? 2.0f * Utils.ToFloat(characterData.walkSpeed) : 2.0f * Utils.ToFloat(characterData.storySpeed);
		}
		else
		{
			_animator.speed = 1.0f;
		}

		if (isFollower)
		{
			_animator.Play("idle", -1, Random.Range(0.2f, 0.6f));
		}

		_previousAnimState = _currentAnimState;
		_previousMood = _currentMood;
	}
}
