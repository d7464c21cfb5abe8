/*
 * Runs one level from its data sheets. Awake derives the level's numbers and balance info from
 * TMInitManager.currentLevel, Init loads the sheets under that name, and Start builds a timeline
 * for each Intro, Gameplay and Outro sheet that exists. A coroutine then waits for the timelines
 * and their location scenes, and BeginLevel either holds the level in shop edition or starts the
 * chosen timeline. Update advances the running timeline by frame time, and SetNextTimeline chains
 * Intro to Gameplay to Outro and then to FinishLevel. The Score setter awards stars against
 * difficulty thresholds, and FinishLevel hands over to the completion menu once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine.TM.UI;
using UnityEngine;
using UnityEngine.UI;

public delegate void TMLevelEvHandler(object sender, Hashtable args);
public delegate void TMLevelGenericEvHandler();

// The level controller, on the level scene's "TMLevel" object: reads the level's sheets, runs its timelines and keeps its score.
public class TMLevel : BaseSheetManager<TMLevel>
{
    /// <summary>
    /// Start builds timelines for Intro, Gameplay and Outro only; ShopBtnHandler and MenuBtnHandler
    /// write Intro and PRESENT into currentTimelineType without starting any timeline.
    /// </summary>
    public enum TimelineType
    {
        Intro,
        Gameplay,
        Outro,
        PlayerProfile,
        PRESENT
    }

    public static event TMLevelEvHandler OnTimelineStart;
    /// <summary>
    /// Raised from each timeline's end handler with that timeline's type, whether or not the level
    /// then moves on.
    /// </summary>
    public static event System.Action<TimelineType> OnTimelimeEnd;
    public static event TMLevelGenericEvHandler OnDayEnd;
    /// <summary>
    /// Raised once per star crossed, with the new star count, so one score change can raise it
    /// several times.
    /// </summary>
    public static event System.Action<int> OnStarAcquired;
    public static event System.Action OnIntroSkip;
    public static event System.Action OnOutroSkip;
    public static event System.Action OnGameplayStart;
    public static event System.Action OnGameplayEnd;
    public static event TMLevelGenericEvHandler OnUpgradeMode;

    /// <summary>
    /// Public view of the phase, written by SetTimeline and also by the shop and menu handlers; the
    /// private _timelineType, which drives Update, skipping and SetNextTimeline, changes only in
    /// SetTimeline.
    /// </summary>
    public TimelineType currentTimelineType;

    public string LevelName;
    public int sceneNo;
    public int levelNo;
    public bool isChallenge;
    public string playableCharacter;
    public string currency;
    public int traySize = 5;

    /// <summary>
    /// Seconds into the current timeline: SetTimeline resets it to 0, and Update and JumpTo replace
    /// it with whatever the timeline returns.
    /// </summary>
    public float LevelTime;
    public bool timeLineFinished;
    public bool hasDayEnded;
    public bool hasLevelEnded;
    public bool isPaused;
    public bool isMouseCollected;
    public bool wasFirstThinkAbout;
    public bool ignoreEditToggleSounds;
    /// <summary>
    /// Never lowered here; the Score setter raises it up to 3, or up to 1 in a challenge.
    /// </summary>
    public int StarsAcquired;
    public int scenesPlayed;
    public float ScenesDelay = 10f;

    public SideObjective sideObjective;
    public MenuMenuManager menuMenuManager = new MenuMenuManager();
    public UpgradeMenu upgradeMenu;
    public List<Upgradable> listOfUpgradables = new List<Upgradable>();
    public List<string> unlockedItems = new List<string>();

    public Dictionary<string, Location> locations = new Dictionary<string, Location>();
    /// <summary>
    /// Read when the component is created, then read again in Awake.
    /// </summary>
    public string activeLocation = TMInitManager.currentScene;

    [SerializeField]
    private float _actorsDelay = 2f;
    [SerializeField]
    private float _movieDuration = 30f;

    private int _score;
    private bool _isInit;
    /// <summary>
    /// Stays false until the first SetTimeline, which lets SetNextTimeline tell leaving the shop
    /// apart from moving to the next timeline.
    /// </summary>
    private bool _isTimelineSet;
    private bool _isPlaying;
    /// <summary>
    /// Set when SetNextTimeline advances and cleared by SetTimeline, so each timeline moves on at
    /// most once however many callers ask.
    /// </summary>
    private bool _isNextTimelineSet;
    private bool _isFinished;
    private TimelineType _timelineType;
    /// <summary>
    /// Null while the current type has no sheet.
    /// </summary>
    private TMTimeline _timeline;
    private Dictionary<TimelineType, TMTimeline> _timelines = new Dictionary<TimelineType, TMTimeline>();
    private Dictionary<string, HashSet<string>> _possibilities = new Dictionary<string, HashSet<string>>();
    /// <summary>
    /// Filled by InsertPossibilityOfCategory and merged into every dictionary later passed to
    /// SetPossibilities, so these entries survive a replacement.
    /// </summary>
    private Dictionary<string, HashSet<string>> _forcedPossibilities = new Dictionary<string, HashSet<string>>();
    private MovieSet _movieSet;
    private LevelInfoData _levelInfo;
    private Button _skipButton;

    public int Score
    {
        get { return _score; }
        set
        {
            _score = value;

            // Before the HUD exists the score is only stored; BeginLevel later passes the stored
            // Score to HUD.InitLevel.
            if (HUD.Instance != null)
            {
                HUD.Instance.UpdateScore(_score);
            }

            // Starts from the stars already held, so no star is counted twice or taken back. With
            // thresholds 100, 200 and 300 and no stars, setting 250 passes stars 0 and 1 (events
            // with 1 and 2) and stops at 300; a later 320 starts at star 2 and gives the third. A
            // challenge tests only threshold 0. GetScoreRange reads _levelInfo, so Awake must have
            // run.
            for (int star = StarsAcquired; star < (isChallenge ? 1 : 3) && _score >= GetScoreRange(star); star++)
            {
                StarsAcquired = star + 1;
                if (OnStarAcquired != null) OnStarAcquired(StarsAcquired);
            }
        }
    }

    /// <summary>
    /// Calls Init first so the sheets are loaded even before Start; without a MovieSet sheet it
    /// returns null and tries again on the next read.
    /// </summary>
    public MovieSet MovieSet
    {
        get
        {
            if (_movieSet == null)
            {
                Init();
                Sheet movieSetSheet = this["MovieSet"];
                if (movieSetSheet != null) _movieSet = new MovieSet(movieSetSheet);
            }
            return _movieSet;
        }
    }

    #region Init

    public override void Awake()
    {
        base.Awake();

        // MeggieInitManager calls Awake again once the level scene is up
        if (LevelName == TMInitManager.currentLevel) return;

        LevelName = TMInitManager.currentLevel;
        // LevelName needs at least two parts around the separator: parts 7 and 13 make a challenge
        // (13 > 12 for scene 7), parts 3 and 11 too (11 > 10 for any other scene), parts 3 and 10
        // do not.
        string[] level = LevelName.Split(Utils.Separators.Underscore);
        sceneNo = Utils.ToInt(level[0]);
        levelNo = Utils.ToInt(level[1]);
        isChallenge = levelNo > (sceneNo == 7 ? 12 : 10);

        _levelInfo = Singleton<BalanceSheet>.Instance.levelInfoData[LevelName];
        playableCharacter = _levelInfo.playableCharacter;
        currency = _levelInfo.currency;
        activeLocation = TMInitManager.currentScene;
    }

    /// <summary>
    /// The guard lets MovieSet and the base class both call this while the sheets load once;
    /// fileName comes from LevelName, so Awake must run before the first call.
    /// </summary>
    public override void Init()
    {
        if (_isInit) return;
        _isInit = true;

        fileName = LevelName;
        base.Init();
    }

    public override void Start()
    {
        base.Start();

        // A type without a sheet is skipped, so _timelines can hold fewer than three entries.
        foreach (TimelineType type in new[] { TimelineType.Intro, TimelineType.Gameplay, TimelineType.Outro })
        {
            Sheet sheet = this[type.ToString()];
            if (sheet == null) continue;

            TMTimeline timeline = new TMTimeline();
            TimelineType timelineType = type;
            // Each handler reports the type it was built for, through the copied timelineType.
            timeline.OnTimelineEndEvent += () => OnTimelineEnd(timelineType);
            timeline.Init(sheet, type);
            _timelines.Add(type, timeline);
        }

        AddSideObjective();
        StartCoroutine(LoadLocations());
    }

    /// <summary>
    /// Reads only the first row of the SideObjective sheet, which must exist and hold a row.
    /// #objective names the component type; when Type.GetType cannot resolve it, the base
    /// SideObjective is added instead.
    /// </summary>
    private void AddSideObjective()
    {
        Sheet sheet = this["SideObjective"];
        Sheet.Row row = sheet[sheet.Keys.First()];

        Type type = Type.GetType(row["#objective"]) ?? typeof(SideObjective);
        sideObjective = (SideObjective)gameObject.AddComponent(type);

        SideObjectiveInfo info = sideObjective.sideObjectiveInfo;
        info.objective = row["#objective"];
        info.param = row["#param"];
        info.sheetParam = row["#sheetParam"];
        info.action = row["#action"];
        info.item = row["#item"];
        info.timesToService = Utils.ToInt(row["#timesToService"]);
        info.time = Utils.ToFloat(row["#time"]);
        info.text = Singleton<LangManager>.Instance["sideObjective_description_" + LevelName];
        info.eventName = row["#eventName"];
        info.enabledObjects = row["#enabledObjects"];
        info.reward = Utils.ToInt(row["#reward"]);
    }

    private IEnumerator LoadLocations()
    {
        // Polls once per frame until every timeline has FinishedLoading, and only then reads their
        // locationsToLoad, requesting each one that is neither loaded nor the current scene.
        while (_timelines.Values.Any(t => !t.FinishedLoading))
        {
            yield return null;
        }

        foreach (TMTimeline timeline in _timelines.Values)
        {
            foreach (string location in timeline.locationsToLoad)
            {
                if (!Singleton<BaseSceneManager>.Instance.IsSceneLoaded(location) && location != TMInitManager.currentScene)
                {
                    Singleton<BaseSceneManager>.Instance.LoadLevel(location);
                }
            }
        }

        // The all-loaded wait is registered only once the HUD has loaded, so BeginLevel finds the
        // HUD and every requested location in place.
        Singleton<BaseSceneManager>.Instance.DoWhenHUDLoaded(() => Singleton<BaseSceneManager>.Instance.DoWhenAllLoaded(BeginLevel));
    }

    private void BeginLevel()
    {
        DevUtils devUtils = FindObjectOfType<DevUtils>();
        if (devUtils != null) devUtils.LevelLoaded = true;
        // Day length is the latest #start in the Gameplay sheet, not the end of the last action:
        // rows starting at 10, 95 and 240 give 240.
        float dayLength = 0f;
        foreach (Sheet.Row row in this[TimelineType.Gameplay.ToString()])
        {
            dayLength = Mathf.Max(dayLength, Utils.StringToTime(row["#start"]));
        }

        float[] scoreRanges = { GetScoreRange(0), GetScoreRange(1), GetScoreRange(2), 0f };
        // The fourth mark sits past the third threshold: 100 above it when it exceeds 1200 (1500
        // gives 1600), 50 otherwise (900 gives 950).
        scoreRanges[3] = scoreRanges[2] + (scoreRanges[2] > 1200 ? 100 : 50);
        FindObjectOfType<HUD>().InitLevel(LevelName, scoreRanges, dayLength, Score, 0f, traySize, isChallenge);

        Singleton<ItemSheet>.Instance.LoadCurrentLevelItemSheet();
        menuMenuManager.Init();

        // In the shop the level waits: its play button ends the edition (SetNextTimeline) and MidLevelOverlay starts the timeline
        if (TMInitManager.isShopModeActivated)
        {
            if (TMInitManager.isShopInMenuMode) MenuBtnHandler(true);
            return;
        }

        // Outside the shop the edition is closed and bonuses set, slot items switch to gameplay
        // and upgrades apply before the chosen timeline starts.
        EndEdition();
        menuMenuManager.SwitchSlotItemsToGameplayMode();
        ApplyUpgrades();
        SetTimeline(TMInitManager.choosenTimeline);
    }

    private void EndEdition()
    {
        menuMenuManager.EndEdition();
        MenuMenuManager.SetBonuses();
    }

    #endregion

    #region Timelines

    private void Update()
    {
        // Play, stop and pause only gate this step; LevelTime is kept while stopped.
        if (!_isPlaying || _timeline == null || isPaused) return;

        // Step gets the proposed time and returns the time to keep, so the timeline decides where
        // the clock stands. The HUD is not null-checked here; it was loaded before BeginLevel ran.
        LevelTime = _timeline.Step(LevelTime + Time.deltaTime);

        if (_timelineType == TimelineType.Gameplay)
        {
            HUD.Instance.UpdateTime(LevelTime);
        }
    }

    public void SetTimeline(TimelineType type)
    {
        // Stops any pending Invoke of FindAnyCurrentAction on the ActionManager before the new
        // timeline begins.
        Singleton<ActionManager>.Instance.CancelInvoke("FindAnyCurrentAction");

        _isTimelineSet = true;
        _isNextTimelineSet = false;
        _timelineType = type;
        _timelines.TryGetValue(type, out _timeline);
        currentTimelineType = type;
        LevelTime = 0f;
        timeLineFinished = false;

        // Gameplay starts where the intro started, even when the intro was skipped in another location
        TMTimeline intro;
        if (type == TimelineType.Gameplay && _timelines.TryGetValue(TimelineType.Intro, out intro) && intro.StartingLocation != string.Empty && intro.StartingLocation != activeLocation)
        {
            ChangeLocation(intro.StartingLocation);
        }

        // Only the intro and outro take music from the level info; gameplay starts none here.
        string music = type == TimelineType.Intro ? _levelInfo.introMusic : type == TimelineType.Outro ? _levelInfo.outroMusic : string.Empty;
        if (!string.IsNullOrEmpty(music))
        {
            Singleton<SoundManager>.Instance.PlayMusic(music);
        }

        // Listeners get the type's name as a string under the key "timelineType".
        if (OnTimelineStart != null) OnTimelineStart(this, new Hashtable { { "timelineType", type.ToString() } });
        if (type == TimelineType.Gameplay && OnGameplayStart != null) OnGameplayStart();

        // The skip button shows only outside gameplay.
        AttachSkipButtonIfNull(type != TimelineType.Gameplay);
        TimelinePlay();

        // A type without a sheet moves straight on: with no Intro sheet, SetTimeline(Intro) ends
        // here by calling SetNextTimeline, which starts Gameplay.
        if (_timeline == null)
        {
            SetNextTimeline();
        }
    }

    public void SetNextTimeline()
    {
        // Leaving the shop: the edition ends, the chosen timeline is started by MidLevelOverlay
        if (!_isTimelineSet)
        {
            EndEdition();
            return;
        }

        // Only the first call per timeline advances; later calls from the skip button or elsewhere
        // return here.
        if (_isNextTimelineSet) return;
        _isNextTimelineSet = true;

        switch (_timelineType)
        {
            // Intro leads to Gameplay, Gameplay raises OnGameplayEnd and leads to Outro, and any
            // other type finishes the level.
            case TimelineType.Intro:
                SetTimeline(TimelineType.Gameplay);
                break;
            case TimelineType.Gameplay:
                if (OnGameplayEnd != null) OnGameplayEnd();
                SetTimeline(TimelineType.Outro);
                break;
            default:
                FinishLevel();
                break;
        }
    }

    /// <summary>
    /// Marks the end and raises events but does not move to the next timeline; that waits for a
    /// SetNextTimeline call.
    /// </summary>
    private void OnTimelineEnd(TimelineType type)
    {
        timeLineFinished = true;
        if (OnTimelimeEnd != null) OnTimelimeEnd(type);

        if (type == TimelineType.Gameplay)
        {
            hasDayEnded = true;
            if (OnDayEnd != null) OnDayEnd();
        }
    }

    public void TimelinePlay()
    {
        _isPlaying = true;
    }

    public void TimelineStop()
    {
        _isPlaying = false;
    }

    /// <summary>
    /// Needs a current timeline; _timeline is null when the current type has no sheet.
    /// </summary>
    public void JumpTo(string actionId)
    {
        LevelTime = _timeline.JumpTo(actionId);
    }

    public string GetCurrentTimelineState()
    {
        return currentTimelineType.ToString();
    }

    public void AttachSkipButtonIfNull(bool isActive)
    {
        // The listener is added once, when the HUD is first found; later calls only show or hide
        // the button, and a call before the HUD exists is retried on the next one.
        if (_skipButton == null && HUD.Instance != null)
        {
            _skipButton = HUD.Instance.skipBtn;
            _skipButton.onClick.AddListener(SkipTimeline);
        }

        if (_skipButton != null)
        {
            _skipButton.gameObject.SetActive(isActive);
        }
    }

    private void SkipTimeline()
    {
        if (_timelineType == TimelineType.Intro && OnIntroSkip != null) OnIntroSkip();
        if (_timelineType == TimelineType.Outro && OnOutroSkip != null) OnOutroSkip();

        TimelineStop();
        SetNextTimeline();
    }

    #endregion

    #region Score and level end

    /// <summary>
    /// The profile's difficulty picks the row and the star picks the column, both 0 to 2:
    /// difficulty 1 and star 2 read score2, difficulty 0 reads the fields ending in e, difficulty 2
    /// those ending in h.
    /// </summary>
    public float GetScoreRange(int star)
    {
        string[][] scores =
        {
            new[] { _levelInfo.score0e, _levelInfo.score1e, _levelInfo.score2e },
            new[] { _levelInfo.score0, _levelInfo.score1, _levelInfo.score2 },
            new[] { _levelInfo.score0h, _levelInfo.score1h, _levelInfo.score2h }
        };
        return Utils.ToInt(scores[PlayerProfile.Data.difficulty][star]);
    }

    public void CollectibleCollect()
    {
        isMouseCollected = true;
        // Goes through the Score setter, so the HUD and stars update too.
        Score += 100;
    }

    public void FailChallenge()
    {
        // Outside a challenge a failure changes nothing.
        if (isChallenge)
        {
            FinishLevel();
        }
    }

    public void FinishLevel()
    {
        // Runs once; later calls from skipping, failing or the timeline chain return here.
        if (_isFinished) return;
        _isFinished = true;

        TimelineStop();
        hasLevelEnded = true;
        // SetNextTimeline sets _isNextTimelineSet before it raises OnGameplayEnd, so this raises
        // it only when gameplay ends without passing through there.
        if (_timelineType == TimelineType.Gameplay && !_isNextTimelineSet && OnGameplayEnd != null) OnGameplayEnd();

        LevelComplete levelComplete = TMUIManager.Instance.GetMenu<LevelComplete>();
        // Profile data and achievements are processed before the menu state changes to OnComplete.
        levelComplete.ProcessProfileData();
        levelComplete.UpdateAchievements();
        TMUIManager.Instance.ChangeFSMState("OnComplete");
    }

    #endregion

    #region Actors and locations

    public GameObject CreateActorIfNull(ActionData aData)
    {
        // The actor text is space-separated names, each passed through RandomGroupCharacter; the
        // first pick selects the prefab under Prefabs/Actors and names the new object. Each call
        // makes a new instance; an empty text or missing prefab gives null.
        string[] group = aData.actor.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(member => Singleton<BalanceSheet>.Instance.RandomGroupCharacter(member)).ToArray();

        GameObject prefab = group.Length > 0 ? Resources.Load("Prefabs/Actors/" + group[0], typeof(GameObject)) as GameObject : null;
        if (prefab == null) return null;

        GameObject actor = Instantiate(prefab);
        actor.name = group[0];

        // With two or more members this actor leads the group: text "X Y" gives an actor built
        // from the pick for X whose leader holds both picks.
        if (group.Length > 1)
        {
            CharacterLeader leader = actor.GetComponent<CharacterLeader>();
            if (leader == null) leader = actor.AddComponent<CharacterLeader>();
            leader.InitGroup(group);
        }
        return actor;
    }

    public string RandomGroupItem(string text, List<string> exclude = null)
    {
        string item = Singleton<BalanceSheet>.Instance.RandomGroupItem(text);
        // With an exclude list and a first pick that differs from text, it picks again uniformly
        // among the group's members not excluded; if all are excluded, the first pick stands.
        // Members a b c, excluding a and b, always give c.
        if (exclude != null && item != text)
        {
            List<string> items = Singleton<BalanceSheet>.Instance.groupItems[text].Split(' ').Except(exclude).ToList();
            if (items.Count > 0) item = items[UnityEngine.Random.Range(0, items.Count)];
        }
        return item;
    }

    public void TryAddLocation(string locationName, Location location)
    {
        // The first Location registered under a name stays; later ones are ignored.
        if (!locations.ContainsKey(locationName))
        {
            locations.Add(locationName, location);
        }
    }

    public void ChangeLocation(string target)
    {
        Location location;
        // Missing or null entries are skipped, yet activeLocation still becomes target.
        if (locations.TryGetValue(activeLocation, out location) && location != null) location.Deactivate();

        activeLocation = target;

        if (locations.TryGetValue(target, out location) && location != null) location.Activate();
    }

    #endregion

    #region Menu edition, shop and upgrades

    public Dictionary<string, HashSet<string>> GetPossibilities()
    {
        return _possibilities;
    }

    public void SetPossibilities(Dictionary<string, HashSet<string>> possibilities)
    {
        // Forced entries are merged into the dictionary passed in, which is kept rather than
        // copied, so the caller's dictionary changes too.
        foreach (KeyValuePair<string, HashSet<string>> forced in _forcedPossibilities)
        {
            if (!possibilities.ContainsKey(forced.Key)) possibilities[forced.Key] = new HashSet<string>();
            possibilities[forced.Key].UnionWith(forced.Value);
        }
        _possibilities = possibilities;
    }

    public void InsertPossibilityOfCategory(string category, string itemId)
    {
        // Writes to both sets so the item stays after a later SetPossibilities replaces the
        // current set.
        foreach (Dictionary<string, HashSet<string>> possibilities in new[] { _possibilities, _forcedPossibilities })
        {
            if (!possibilities.ContainsKey(category)) possibilities[category] = new HashSet<string>();
            possibilities[category].Add(itemId);
        }
    }

    public bool GetTip(string item)
    {
        // Searches every SlotItem in the scene on each call.
        return FindObjectsOfType<SlotItem>().Any(slot => slot.itemId == item && slot.ContainsBonus("Tip"));
    }

    public void ShopBtnHandler(bool isForced)
    {
        // Marks the phase as Intro without starting a timeline, then puts every upgradable in
        // upgrade mode.
        currentTimelineType = TimelineType.Intro;
        menuMenuManager.SwitchSlotItemsState(false);
        foreach (Upgradable upgradable in listOfUpgradables.Where(u => u != null))
        {
            upgradable.ActivateUpgradeMode();
        }
        if (OnUpgradeMode != null) OnUpgradeMode();
    }

    public void MenuBtnHandler(bool isForced)
    {
        // Undoes ShopBtnHandler's upgrade mode and marks PRESENT; unlike it, raises no event.
        currentTimelineType = TimelineType.PRESENT;
        menuMenuManager.SwitchSlotItemsState(true);
        foreach (Upgradable upgradable in listOfUpgradables.Where(u => u != null))
        {
            upgradable.DeactivateUpgradeMode();
        }
    }

    public void ApplyUpgrades()
    {
        // Null entries are skipped; each upgradable leaves upgrade mode before its linked object
        // is upgraded.
        foreach (Upgradable upgradable in listOfUpgradables.Where(u => u != null))
        {
            upgradable.DeactivateUpgradeMode();
            upgradable.UpgradeLinkedObject();
        }
    }

    #endregion

    #region Movie set

    public int GetScenesAmount()
    {
        return Utils.ToInt(_levelInfo.scenesToPlay);
    }

    public float GetActorsDelay()
    {
        return _actorsDelay;
    }

    public float GetMovieDuration()
    {
        return _movieDuration;
    }

    #endregion
}
