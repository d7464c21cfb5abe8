/*
 * Shows scoring and bonus feedback: a sound, a popup bubble on the HUD canvas and a coin flying to
 * the progress bar. Init loads one popup prefab per BonusType from Resources and subscribes to
 * BonusElement destruction. The VisualizeBonus overloads raise OnBonus at once and queue the
 * visual, and Update releases one queued bonus per bonusInterval. VisualizeBonusImmediate skips
 * the queue. _firedBonuses and _cascadeStep go up as bonuses fire and down, clamped at zero, as
 * their popups are destroyed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Engine.Base.UI;

public delegate void BonusManagerV2Ev(BonusManagerV2.BonusType bonusType, int count, string text);
public class BonusManagerV2 : Singleton<BonusManagerV2>
{
    /// <summary>
    /// Gets the bonus type, a count and a text; the string overloads pass points as the count.
    /// </summary>
    public static event BonusManagerV2Ev OnBonus;
    /// <summary>
    /// Raised when a bonus other than Points, Tip or Message is fired.
    /// </summary>
    public static event ActionEvHandler PremiumBonusEvent;

    public enum BonusType
	{
		Points,
		Tip,
		Quick,
		FullOrder,
		FullSet,
		CashCombo,
		XInARow,
		Collectible,
		NoActor,
		Message,
		AllScenes
	}

	/// <summary>
	/// Seconds between two queued bonuses being fired.
	/// </summary>
	public float bonusInterval = 1.0f;
	int _firedBonuses = 0;

    Queue<BonusChainElement> _bonusQueue = new Queue<BonusChainElement>();

    /// <summary>
    /// Index passed to SoundManager.PlayCascade when a bonus type has no sound of its own; it rises
    /// with each such bonus and drops as popups are destroyed.
    /// </summary>
    private int _cascadeStep = 0;
    private float _timer = 0.0f;
    private ProgressBar _progressBar;
    private GameObject _progressBarCoinPrefab;

    private Dictionary<BonusType, GameObject> _prefabs = new Dictionary<BonusType, GameObject>();

    public override void Init()
    {
        BonusElement.OnDestroyEv += OnBonusElementDestroy;

        GameObject[] prefabs = Resources.LoadAll<GameObject>("Prefabs/NewBonusTMP");

        foreach (GameObject g in prefabs)
        {
            BonusType bt = g.GetComponent<BonusElement>().bonusType;
            // If several prefabs share a BonusType, the first one loaded is kept.
            if (!_prefabs.ContainsKey(bt))
            {
                _prefabs.Add(bt, g);
            }
        }

        base.Init();
    }

    public void ResetCascade()
    {
        _cascadeStep = 0;
    }

    public void VisualizeBonusImmediate(GameObject g, BonusType bonusType, int points, int count = 0)
    {
        if (OnBonus != null) OnBonus(bonusType, count, string.Empty);

        BonusManagerV2.BonusChainElement bce = new BonusChainElement(g.transform.position, g.GetInstanceID(), bonusType, points, count);

        FireBonus(bce);
    }

    public void VisualizeBonus(Character c, BonusType bonusType, int points, int count = 0)
    {
        if (OnBonus != null) OnBonus(bonusType, count, string.Empty);

        // Character bonuses are placed 4 units above the character's position.
        BonusManagerV2.BonusChainElement bce = new BonusChainElement(c.transform.position + new Vector3(0f, 4f, 0f), c.GetInstanceID(), bonusType, points, count);

        _bonusQueue.Enqueue(bce);
    }

    public void VisualizeBonus(GameObject g, BonusType bonusType, int points, int count = 0)
    {
        if (OnBonus != null) OnBonus(bonusType, count, string.Empty);

        BonusManagerV2.BonusChainElement bce = new BonusChainElement(g.transform.position, g.GetInstanceID(), bonusType, points, count);

        _bonusQueue.Enqueue(bce);
    }

    public void VisualizeBonus(GameObject g, BonusType bonusType, int points, Vector3 offset, int count = 0)
    {
        if (OnBonus != null) OnBonus(bonusType, count, string.Empty);

        BonusManagerV2.BonusChainElement bce = new BonusChainElement(g.transform.position + offset, g.GetInstanceID(), bonusType, points, count);

        _bonusQueue.Enqueue(bce);
    }

    public void VisualizeBonus(GameObject c, BonusType bonusType, int points, string text)
    {
        if (OnBonus != null) OnBonus(bonusType, points, text);

        BonusManagerV2.BonusChainElement bce = new BonusChainElement(c.transform.position + new Vector3(0f, 4f, 0f), c.GetInstanceID(), bonusType, points, 0, text);

        _bonusQueue.Enqueue(bce);
    }

    public void VisualizeBonus(Character c, BonusType bonusType, int points, string text)
    {
        if (OnBonus != null) OnBonus(bonusType, points, text);

        BonusManagerV2.BonusChainElement bce = new BonusChainElement(c.transform.position + new Vector3(0f, 4f, 0f), c.GetInstanceID(), bonusType, points, 0, text);

        _bonusQueue.Enqueue(bce);
    }

    private void Start()
    {
        Init();
    }

    private void Update()
    {
        // The timer keeps counting below zero while the queue is empty, so a newly queued bonus
        // fires on the next frame. For example, with an interval of 1 and three bonuses queued
        // together, they fire at about 0, 1 and 2 seconds.
        _timer -= Time.deltaTime;

        if (_timer <= 0f && _bonusQueue.Count > 0)
        {
            FireCurrentBonus();
        }
    }

    private void OnDestroy()
    {
        BonusElement.OnDestroyEv -= OnBonusElementDestroy;
    }
    
    private void FireCurrentBonus()
    {
        // Resetting the timer here is what spaces out the queued bonuses; FireBonus alone does not
        // touch it.
        _timer = bonusInterval;

        BonusChainElement bce = _bonusQueue.Dequeue();

        FireBonus(bce);
    }

    private void FireBonus(BonusChainElement current)
    {
        // A sound named after the bonus type takes priority; the cascade sound and its step
        // increment are used only when no such sound plays.
        if (!Singleton<SoundManager>.Instance.TryPlaySound(current.bonusType.ToString()))
        {
            Singleton<SoundManager>.Instance.PlayCascade(_cascadeStep++);
        }

        _firedBonuses++;

        // Every fired BonusType needs a prefab loaded in Init, or this indexer throws.
        GameObject sGo = GameObject.Instantiate(_prefabs[current.bonusType]);
        BonusElement bonus = sGo.GetComponent<BonusElement>();
        bonus.Init(current.points, current.count);

        // The progress bar is looked up again when the cached one was destroyed or is inactive.
        if (_progressBar == null || !_progressBar.isActiveAndEnabled) _progressBar = FindObjectOfType<ProgressBar>();

        if (_progressBarCoinPrefab == null) _progressBarCoinPrefab = (GameObject)Resources.Load("Prefabs/Other/Coin/RotationgCoin", typeof(GameObject));

        GameObject go = Instantiate(_progressBarCoinPrefab);
        ProgressBarIncome income = go.AddComponent<ProgressBarIncome>();
        income.Initialize(Camera.main.WorldToScreenPoint(current.position), _progressBar);

        sGo.transform.SetParent(GameObject.Find("BubbleCanvas").transform);
        sGo.transform.SetAsLastSibling();
        Utils.SetLayer(sGo, "HUD");

        Vector2 viewportPos = Camera.main.WorldToViewportPoint(current.position);

        RectTransform rt = sGo.GetComponent<RectTransform>();
        rt.localScale = Vector3.one;

        // Anchoring both corners to the viewport point places the bubble over the world position,
        // since viewport coordinates run from 0 to 1 like anchors.
        rt.anchorMin = viewportPos;
        rt.anchorMax = viewportPos;

        rt.anchoredPosition = viewportPos;

        // The bubble is positioned under BubbleCanvas first and then moved under its Panel child.
        sGo.transform.SetParent(GameObject.Find("BubbleCanvas/Panel").transform);

        if (current.bonusType == BonusType.Message)
        {
            // Message bubbles show the localized string for the key "bonusText_" followed by the
            // queued text.
            bonus.bonusText.text = Singleton<LangManager>.Instance["bonusText_" + current.text];
        }

        if (current.bonusType != BonusType.Points && current.bonusType != BonusType.Tip && current.bonusType != BonusType.Message && PremiumBonusEvent != null)
        {
            Hashtable h = new Hashtable();
            h.Add("bonus", "bonus");
            PremiumBonusEvent(this, h);
        }
    }

    private void OnBonusElementDestroy(BonusElement sender)
    {
        // Each destroyed popup lowers both counters by one, and the checks below keep them from
        // going below zero.
        _firedBonuses--;
        _cascadeStep--;

        if (_firedBonuses < 0)
        {
            _firedBonuses = 0;
        }

        if (_cascadeStep < 0)
        {
            _cascadeStep = 0;
        }
    }

    /// <summary>
    /// One queued bonus: where it appears, what it shows and which object caused it.
    /// </summary>
    private class BonusChainElement
	{
		public Vector2 position;
		public int id;
		public BonusType bonusType;
		public int points;
		public int count;
        public string text;

        public BonusChainElement(Vector2 position, int id, BonusType bonusType, int points, int count = 0, string text = "")
		{
			this.position = position;
			this.id = id;
			this.bonusType = bonusType;
			this.points = points;
            this.count = count;
            this.text = text;
        }
	}
}
