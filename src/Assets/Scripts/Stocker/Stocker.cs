/*
 * Tracks a stock count capped at maxItemsAmount and reports changes through the shared static
 * OnStockerEv. TryPickItem takes items out through DecrementVal, while IncrementVal and the timed
 * Update add them. Each write to stockerCount updates the meter, if there is one, and the
 * per-count sprites when _changeSprites is on. A stocker with targetStocker set keeps its own
 * count unchanged when an item is picked.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void StockerEventHandler(object sender, int id, int current, int max);
public class Stocker : MonoBehaviour {
    /// <summary>
    /// Shared by all stockers; listeners get the sender, the GameObject instance id, the current
    /// count and the maximum.
    /// </summary>
    public static StockerEventHandler OnStockerEv;

	public string TryPickItem() {
		// A pick from empty stock returns an empty id. On success DecrementVal has already raised
		// the event, so listeners hear it a second time here.
		if (targetStocker == null) {
            if(!DecrementVal(1))
            {
                return string.Empty;
            }
            if (OnStockerEv != null)
            {
                OnStockerEv.Invoke(this, this.gameObject.GetInstanceID(),stockerCount, maxItemsAmount);
            }
            if (this.GetComponent<SlotItem>() != null && this.GetComponent<SlotItem>().itemId != string.Empty)
            {
                return this.GetComponent<SlotItem>().itemId;
            }
		    return stockerItems[0].itemId;			
		}
        // With a target set, DecrementVal returns true without changing any count.
        if (!DecrementVal(1))
        {
            return string.Empty;
        }
        if (this.GetComponent<SlotItem>() != null && this.GetComponent<SlotItem>().itemId != string.Empty)
        {
            return this.GetComponent<SlotItem>().itemId;
        }
        else
        {
            if (OnStockerEv != null)
            {
                // Reports the target's id and count, not this stocker's.
                OnStockerEv.Invoke(this, this.targetStocker.gameObject.GetInstanceID(), targetStocker.stockerCount, targetStocker.maxItemsAmount);
            }
            return stockerItems[0].itemId;
        }        
	}

    // ----------------------------

    //Items
    public SlotItem[] stockerItems;
    public int maxItemsAmount;
    public float duration;

    //Restocker
    public Stocker targetStocker;

    public bool timedStocker;
    public int incrementVal = 1;

    public bool compoundRestocker;
    public string restockManySound = string.Empty;

    public string stockerMeterName;
    public Vector3 meterOffset = new Vector3(0f, 0f, 0f);
    private Text _text;
    private GameObject _container;

    private SpriteCounter _meter;

    private float _timelapse;

    [SerializeField]
    private bool _changeSprites;

    [SerializeField]
    private GameObject[] _spritesToChange;

    [SerializeField]
    private bool _forceMeter;

    public SlotItem[] targetSprite;


    public int stockerCount 
    {
        get { return _stockerCount; }
        set
        {
            _stockerCount = value;
            if (_changeSprites)
            {
                UpdateSprites();
            }
            UpdateMeterValue();
        }        
    }
    [SerializeField]
    private int _stockerCount;

    void Start()
    {
        if (targetStocker == null || _forceMeter)
        {
            InitMeter();
        }
        // The serialized starting count never went through the setter, so the sprites are synced
        // once here.
        if (_changeSprites)
        {
            UpdateSprites();
        }
    }

    private void InitMeter()
    {
        // Exceptions here, for example from a missing child, are swallowed, and a stocker without
        // a meter skips meter updates.
        try
        {
            _meter = Utils.FindChildIncludingDeactivated(transform, "StockerMeter").GetComponent<SpriteCounter>();
            _meter.gameObject.SetActive(true);
            UpdateMeterValue();
        }
        catch
        {
            
        }
    }

    private void UpdateSprites()
    {
        // Only the object whose index equals the count stays active. With four objects and a count
        // of 2, only index 2 shows; a count at or above the length hides them all. Null entries
        // are skipped.
        for (int i = 0; i < _spritesToChange.Length; i++)
        {
            if (i == _stockerCount)
            {
                if (_spritesToChange[i])
                {
                    _spritesToChange[i].SetActive(true);	
                }
            }
            else
            {
                if (_spritesToChange[i])
                {
                    _spritesToChange[i].SetActive(false);	
                }
            }
        }
    }

    private void UpdateMeterValue() {
		if (_meter == null) {
            return;
        }
		_meter.Count = stockerCount;
		// Turns on the renderers of the first stockerCount items, limited to the array length; a
		// count of 3 shows items 0 to 2.
		for (int i = 0; i < stockerCount; i++) {
		    if (stockerItems.Length > 0 && i < stockerItems.Length && stockerItems[i])
		    {
		        stockerItems[i].spriteRenderer.enabled = true;
		    }
		}
	}

	public bool IncrementVal(bool oneItem = false) {
        // The step is 1 for oneItem, else incrementVal. With count 4, incrementVal 3 and max 6,
        // the sum 7 exceeds 6, so the count is clamped to 6; both branches return true.
        if (stockerCount + (oneItem ? 1 : incrementVal) <= maxItemsAmount) {
            stockerCount += (oneItem ? 1 : incrementVal);
            if (OnStockerEv != null)
            {
                OnStockerEv.Invoke(this, this.gameObject.GetInstanceID(), stockerCount, maxItemsAmount);
            }
            return true; 
        } else {
            stockerCount = maxItemsAmount;
            if (OnStockerEv != null)
            {
                OnStockerEv.Invoke(this, this.gameObject.GetInstanceID(), stockerCount, maxItemsAmount);
            }
            return true;
        }
	}

	public bool DecrementVal(int amount = 1) {
		if (targetStocker != null) {
			return true;
		}
	 // Refuses to go below zero: count 0 with amount 1 returns false and raises no event.
	 if (stockerCount - amount >= 0) {
            stockerCount -= amount;
            if (OnStockerEv != null)
            {
                OnStockerEv.Invoke(this, this.gameObject.GetInstanceID(), stockerCount, maxItemsAmount);
            }
            return true;
        } 
        return false;
	}

	public virtual void Update() {
        if (duration == 0)
        {
            return;
        }
		_timelapse += Time.deltaTime;
		if (_timelapse > duration) {
			_timelapse = 0;
			IncrementVal();
		}
	}
}
