/*
 * Holds SideObjective variants, each subscribing in Init to a game event and driving the shared
 * sideObjectiveInfo counter, meter and completion flag. Events arrive as a sender plus a
 * Hashtable. Handlers compare the sender's full type name with sideObjectiveInfo.action, and the
 * args entry named by sheetParam with the space-separated param. Positive variants count matches
 * toward timesToService and call OnComplete. Negative variants mark themselves completed in Start
 * and call Fail on a forbidden event, stock level or timeout. Init is guarded by _isInit, and
 * OnDestroy removes the handlers Init added.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class SideObjectiveService : SideObjective
{
	#region privates
	/// <summary>
	/// Holds the Time.time of each counted action, oldest first, so Update can expire the entries
	/// one at a time.
	/// </summary>
	private Queue<float> timeQueue = new Queue<float>();
	#endregion

	#region overrides
	public override void CheckAction(object sender, Hashtable args)
	{
		// A time of 0 means there is no expiry window, so the event goes straight to the base
		// handler.
		if(sideObjectiveInfo.time == 0)
		{
			base.CheckAction(sender, args);
			return;
		}

		// When sheetParam is set but missing from args, the event is dropped, including the base
		// call.
		if(sideObjectiveInfo.sheetParam != string.Empty && args.ContainsKey(sideObjectiveInfo.sheetParam) == false){
			return;
		}				
		// An empty param accepts any action of the right type. Otherwise the args value must equal
		// one of param's whitespace-separated words.
		if(sender.GetType().FullName == sideObjectiveInfo.action && (sideObjectiveInfo.param == string.Empty || sideObjectiveInfo.param.Split().Contains(args[sideObjectiveInfo.sheetParam].ToString())))
			{
				timeQueue.Enqueue(Time.time);
			}

		base.CheckAction(sender, args);
	}

	void Update()
	{
		if(sideObjectiveInfo.time == 0)				
			return;
		if(sideObjectiveInfo.sideObjectiveCompleted)				
			return;
		if(timeQueue.Count == 0)				
			return;

		// At most one entry expires per frame. With time 5, an action at 10.0 s is removed, and
		// the counter drops by one on the first frame after 15.0 s.
		if(Time.time - timeQueue.Peek() > sideObjectiveInfo.time)
		{
			timeQueue.Dequeue();
			sideObjectiveInfo.counter --;
			UpdateMeter();
		}
	}

	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();	

		// Clearing sheetParam when param is empty means CheckAction no longer requires that key in
		// args.
		if(sideObjectiveInfo.param == string.Empty)
			sideObjectiveInfo.sheetParam = string.Empty;

		Action.OnActionServiceEv += CheckAction;
		UsableState.OnStateServiceEv += CheckAction;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		Action.OnActionServiceEv -= CheckAction;
		UsableState.OnStateServiceEv -= CheckAction;
	}
	#endregion
}

public class SideObjectiveServiceInRow	: SideObjective
{
	#region privates
	/// <summary>
	/// Holds the sheetParam value of the last matching action, so the counter measures a run of
	/// consecutive equal values.
	/// </summary>
	string lastGroup = string.Empty;
	#endregion

	#region overrides
	/// <summary>
	/// Checks the action.
	/// </summary>
	public override void CheckAction(object sender, Hashtable args)
	{
		if(sideObjectiveInfo.sideObjectiveCompleted)
			return;
		
		if(!isActive)
			return;
		
		if(!args.ContainsKey(sideObjectiveInfo.sheetParam))
			return;
		
		string tmpGroup = args[sideObjectiveInfo.sheetParam].ToString();

		if(sender.GetType().FullName == sideObjectiveInfo.action)
		{
			// Example: values A, A, B give counters 1, 2, then 1 again with lastGroup set to B.
			// Events from other senders keep the count but still refresh the meter and the
			// completion check.
			if(lastGroup!=string.Empty && lastGroup == tmpGroup)
			{
				sideObjectiveInfo.counter ++;
			}
			else 
			{
				lastGroup = tmpGroup;
				sideObjectiveInfo.counter = 1;
			}
		}

		UpdateMeter();
		if(sideObjectiveInfo.counter == sideObjectiveInfo.timesToService)
			OnComplete();
	}

	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();

		Action.OnActionServiceEv += CheckAction;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		Action.OnActionServiceEv -= CheckAction;
	}
	#endregion
}

public class SideObjectiveServiceItem : SideObjective
{
	#region overrides
	/// <summary>
	/// Checks the action.
	/// </summary>
	public override void CheckAction(object sender, Hashtable args)
	{	
		if(!isActive)
			return;
		
		if(!args.ContainsKey(sideObjectiveInfo.sheetParam))
			return;

		// Only an args entry named itemID is handled, and it is read as a List<string>.
		if(sideObjectiveInfo.sheetParam != "itemID")
			return;

		if(sideObjectiveInfo.sideObjectiveCompleted)
			return;

		List<string> items = args[sideObjectiveInfo.sheetParam] as List<string>;
		string[] itemsInParam = sideObjectiveInfo.param.Split(' ');

		List<string> foundItems;
		int delta = 0;

		// Every matching entry counts, duplicates included: items [a, a, b] with param "a b" give
		// a delta of 3.
		for (int i = 0; i < itemsInParam.Length; i++) 
		{
			foundItems = items.FindAll(s => s.Equals(itemsInParam[i]));
			delta += foundItems.Count;
		}

		// One event can add several to the counter, so completion is tested with >= rather than
		// equality.
		if(sender.GetType().FullName == sideObjectiveInfo.action && delta > 0)
		{				
			OnSideObjectiveActionFire();
			OnSideObjectiveActionComplete();
			sideObjectiveInfo.counter += delta;
			UpdateMeter();
			if(sideObjectiveInfo.counter >= sideObjectiveInfo.timesToService)
				OnComplete();
		}
	}

	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();

		Action.OnActionServiceEv += CheckAction;
		UsableState.OnStateServiceEv += CheckAction;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		Action.OnActionServiceEv -= CheckAction;
		UsableState.OnStateServiceEv -= CheckAction;
	}
	#endregion
}

public class SideObjectiveServiceItemNegative : SideObjective
{
	public override void Start()
	{
		base.Start();
		sideObjectiveInfo.sideObjectiveCompleted = true;
	}
	#region overrides
	/// <summary>
	/// Checks the action.
	/// </summary>
	public override void CheckAction(object sender, Hashtable args)
	{	
			if(!isActive)
				return;
			
			if(!args.ContainsKey(sideObjectiveInfo.sheetParam))
				return;

			if(sideObjectiveInfo.sheetParam != "itemID")
				return;

			// Only events whose actor value starts with "Kid" are checked.
			if (!args.Contains("actor"))
				return;

			if (!args["actor"].ToString().StartsWith("Kid"))
				return;

			List<string> items = args[sideObjectiveInfo.sheetParam] as List<string>;
			string[] itemsInParam = sideObjectiveInfo.param.Split(' ');

			List<string> foundItems;
			int delta = 0;

			for (int i = 0; i < itemsInParam.Length; i++) 
			{
				foundItems = items.FindAll(s => s.Equals(itemsInParam[i]));
				delta += foundItems.Count;
			}

			// Any listed item in a matching action fails the objective; the count does not matter.
			if(sender.GetType().FullName == sideObjectiveInfo.action && delta > 0)
			{				
				Fail();
			}
	}

	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();

		Action.OnActionServiceEv += CheckAction;
		UsableState.OnStateServiceEv += CheckAction;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		Action.OnActionServiceEv -= CheckAction;
		UsableState.OnStateServiceEv -= CheckAction;
	}
	#endregion
}

public class SideObjectiveSimple : SideObjective
{
	#region privates
	private Queue<float> timeQueue = new Queue<float>();
	#endregion

	#region overrides
	/// <summary>
	/// Checks the action.
	/// </summary>
	public override void CheckAction(object sender, Hashtable args)
	{
		
		// Listens to Action.OnActionEv and reacts only when the "event" value equals eventName.
		// After that it works like SideObjectiveService, except that param is always compared,
		// with no empty-param shortcut.
		if(!args.ContainsKey("event"))
			return;
		
		if(args["event"].ToString() != sideObjectiveInfo.eventName)
			return;
		
		if(sideObjectiveInfo.time == 0)
		{
			base.CheckAction(sender, args);
			return;
		}
		
		if(!args.ContainsKey(sideObjectiveInfo.sheetParam))
			return;
		
		if(sender.GetType().FullName == sideObjectiveInfo.action && sideObjectiveInfo.param.Split().Contains(args[sideObjectiveInfo.sheetParam].ToString()))
		{
			timeQueue.Enqueue(Time.time);
		}
		
		base.CheckAction(sender, args);
	}

	void Update()
	{
		if(sideObjectiveInfo.time == 0)
			return;
		if(sideObjectiveInfo.sideObjectiveCompleted)
			return;
		if(timeQueue.Count == 0)
			return;

		// Same expiry as SideObjectiveService: at most one timestamp, and one counter step, per
		// frame.
		if(Time.time - timeQueue.Peek() > sideObjectiveInfo.time)
		{
			timeQueue.Dequeue();
			sideObjectiveInfo.counter --;
			UpdateMeter();
		}
	}

	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();

		Action.OnActionEv += CheckAction;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		Action.OnActionEv -= CheckAction;	
	}
	#endregion
}

public class SideObjectiveSimpleNegative : SideObjective
{
	public override void Start()
	{
		base.Start();
		// Starts completed, and this class adds no event handler of its own.
		sideObjectiveInfo.sideObjectiveCompleted = true;
	}
	#region overrides
	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();	
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
	}
	#endregion
}

public class SideObjectiveStarInHalf : SideObjective
{
	#region privates
	private bool _starAcquired = false;
	#endregion

	#region publics
	/// <summary>
	/// Any star acquired while the objective is active and unfinished completes it; starNoumber is
	/// not checked.
	/// </summary>
	public void StarAcquired(int starNoumber)
	{
		if(!isActive)
			return;

		if(sideObjectiveInfo.sideObjectiveCompleted)
			return;
		
			 OnComplete();
	}

	void Update()
	{
		if(sideObjectiveInfo.sideObjectiveCompleted)
			return;
		
		// Here timesToService is a limit compared with TMLevel's LevelTime, not a count.
		if(Singleton<TMLevel>.Instance.LevelTime>sideObjectiveInfo.timesToService)
			Fail();
	}
	#endregion
	
	#region overrides
	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();	

		TMLevel.OnStarAcquired += StarAcquired;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		TMLevel.OnStarAcquired -= StarAcquired;
	}

	protected override void InitGUI()
	{
		base.InitGUI();
		// InitGUI builds the meter as usual, and then DeactivateProgressCircle hides it;
		// subclasses can override that step.
		DeactivateProgressCircle();
	}

	protected virtual void DeactivateProgressCircle()
	{
		_sideObjectiveMeter.SetActive(false);
	}

	#endregion
}

public class SideObjectiveStartNegative : SideObjective
{
	public override void Start()
	{
		base.Start();
		sideObjectiveInfo.sideObjectiveCompleted = true;
	}
	#region overrides
	public override void CheckAction(object sender, Hashtable args)
	{		
		// Handled only while sideObjectiveCompleted is still true, as Start sets it.
		if(!sideObjectiveInfo.sideObjectiveCompleted)
			return;	
		if(!args.ContainsKey(sideObjectiveInfo.sheetParam))
			return;
		
		// A null or empty param fails on any state start from the listed type. Otherwise the value
		// must equal param exactly.
		if(sender.GetType().FullName == sideObjectiveInfo.action
		   && (args[sideObjectiveInfo.sheetParam].ToString() == sideObjectiveInfo.param || string.IsNullOrEmpty(sideObjectiveInfo.param)))
			Fail();
	}

	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();

		UsableState.OnStateStartEv += CheckAction;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();

		UsableState.OnStateStartEv -= CheckAction;	
	}
	#endregion
}

public class SideObjectiveStockerCondition : SideObjective
{
	#region privates
	private Dictionary<string,int> lessThan = new Dictionary<string, int>();
	private Dictionary<string,int> moreThan = new Dictionary<string, int>();
	#endregion

	#region overrides
	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();

		// param holds whitespace-separated limits such as "A<3 B>10", keyed by stocker name.
		// Because Dictionary.Add is used, a name repeated within one kind of limit throws.
		string[] conditions = sideObjectiveInfo.param.Split();
		foreach (string c in conditions) 
		{
			if(c.Contains("<"))
			{
				string[] s = c.Split('<');
				lessThan.Add(s[0],Utils.ToInt(s[1]));
			}
			if(c.Contains(">"))
			{
				string[] s = c.Split('>');
				moreThan.Add(s[0],Utils.ToInt(s[1]));
			}
		}
		Stocker.OnStockerEv += OnStockerEventHandler;
	}

	public override void Start()
	{
		base.Start();
		sideObjectiveInfo.sideObjectiveCompleted = true;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		Stocker.OnStockerEv -= OnStockerEventHandler;
	}

	public void OnStockerEventHandler(object sender, int id, int current, int max)
	{
		if(!(sender is Stocker))
			return;
		Stocker stock = sender as Stocker;
		// Limits are looked up by the stocker's object name and are strict: with "A<3", a current
		// of 2 fails and 3 does not.
		int val = 1000;
		if(lessThan.TryGetValue(stock.name, out val) && current<val)
			Fail();
		if(moreThan.TryGetValue(stock.name, out val) && current>val)
			Fail();

	}

	#endregion
}

public class SideObjectiveTimeout : SideObjective
{
	public override void Start()
	{
		base.Start();
		sideObjectiveInfo.sideObjectiveCompleted = true;
	}

	#region overrides
	public override void CheckAction(object sender, Hashtable args)
	{		
		if(!sideObjectiveInfo.sideObjectiveCompleted)
			return;	
		if(!args.ContainsKey(sideObjectiveInfo.sheetParam))
			return;
		string a = sender.GetType().FullName;
		string b = args[sideObjectiveInfo.sheetParam].ToString();
		// action is split on spaces, and the sender matches if it equals either of the first two
		// names. The sheetParam value must also equal param exactly.
		string[] s = sideObjectiveInfo.action.Split(new char[]{' '}, System.StringSplitOptions.RemoveEmptyEntries);
		if((a == s[0] || a == s[1])
		   && b == sideObjectiveInfo.param)
		{
			Fail();
		}
	}
	
	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();

		Action.OnActionTimeoutEv += CheckAction;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		Action.OnActionTimeoutEv -= CheckAction;	
	}
	#endregion
}

public class SideObjetiveRestockInTime : SideObjective
{
	private float _timeDelta;
	private int _currFreeSlot;
	/// <summary>
	/// Up to _slotsCount (3) stockers below max are tracked as remaining seconds and stocker id,
	/// packed into the first _currFreeSlot entries.
	/// </summary>
	private float[] _cooldown; 
	private int[] _cooldownId;
	private int _slotsCount = 3;

	public override void Start()
	{
		base.Start();
		sideObjectiveInfo.sideObjectiveCompleted = true;
		_cooldown = new float[_slotsCount];
		_cooldownId = new int[_slotsCount];
	}

	public override void UpdateMeter()
	{	
		if(_sideObjectiveFill == null)
			return;
		// The meter shows counter as a fraction of param, the allowed seconds: counter 4 with
		// param 10 fills 0.4.
		_sideObjectiveFill.fillAmount = 1f * sideObjectiveInfo.counter / Utils.ToInt(sideObjectiveInfo.param);
	}

	private void ResetMeter()
	{
		sideObjectiveInfo.counter = Utils.ToInt(sideObjectiveInfo.param);
		UpdateMeter();
	}

	private void Update()
	{
		if(!isActive)
			return;
		
		if(!sideObjectiveInfo.sideObjectiveCompleted)
			return;

		// With no stocker waiting, the counter is reset to param, which keeps the meter full.
		if(_currFreeSlot <= 0)
		{
			ResetMeter();
		}
		else
		{
			UpdateCooldowns();
		}
	}

	private void UpdateCooldowns()
	{
		// Each waiting cooldown drops by deltaTime, and the smallest, truncated to whole seconds,
		// becomes the counter; 100 only seeds that minimum. Cooldowns of 7.6 and 3.2 give 3, and
		// 0.9 gives 0, which calls Fail.
		float time = 100;

		if(_currFreeSlot > 0)
		{
			for(int i=0;i<_currFreeSlot;i++)
			{
				_cooldown[i] -= Time.deltaTime;
				if(_cooldown[i]<time)
					time = _cooldown[i];
			}
		}
		if(time <= 0)
			time = 0;

		sideObjectiveInfo.counter = (int) time;
		UpdateMeter();

		if(sideObjectiveInfo.counter <= 0)
			Fail();
	}

	private bool SlotRegistered(int id)
	{
		if(_currFreeSlot > 0)
		{
			for(int i=0;i<_currFreeSlot;i++)
			{
				if(_cooldownId[i] == id)
					return true;
			}
		}
		return false;
	}

	private void RegisterSlot(int id)
	{
		// A stocker is tracked once. A fourth stocker below max, while three are already waiting,
		// is not tracked.
		if(!SlotRegistered(id) && _currFreeSlot < _slotsCount)
		{
			_cooldownId[_currFreeSlot] = id;	
			_cooldown[_currFreeSlot] = Utils.ToFloat(sideObjectiveInfo.param);
			_currFreeSlot ++;
		}
	}

	private void UnregisterSlot(int id)
	{
		if(SlotRegistered(id))
		{
			for(int i=0;i<_currFreeSlot;i++)
			{
				if(_cooldownId[i]==id)
				{
					// The entry is zeroed, and SortSlots then packs the remaining entries to the
					// front in their old order. An id of 0 is treated as an empty entry.
					_cooldownId[i] = 0;
					_cooldown[i] = 0;
				}
			}
			SortSlots();
		}
	}

	/// <summary>
	/// Sorts the slots.
	/// </summary>
	private void SortSlots()
	{
		float[] tmpCooldown = new float[_slotsCount];
		int[] tmpCooldownId = new int[_slotsCount];
		for(int i=0;i<_slotsCount;i++)
		{
			tmpCooldownId[i] = _cooldownId[i];
			tmpCooldown[i] = _cooldown[i];
			_cooldown[i] = 0;
			_cooldownId[i] = 0;
		}
		_currFreeSlot = 0;
		for(int j=0;j<_slotsCount;j++)
		{
			if(tmpCooldownId[j] != 0)
			{
				_cooldownId[_currFreeSlot] = tmpCooldownId[j];
				_cooldown[_currFreeSlot] = tmpCooldown[j];
				_currFreeSlot ++;
			}
		}

	}
	
	public void StockerEventHandler(object sender, int id, int curr, int max){
		// Example: a stocker at 3 of 5 starts or keeps its countdown, and one at 5 of 5 drops it.
		if(curr<max)
		{
			RegisterSlot(id);
		}
		else
		{
			UnregisterSlot(id);
		}
	}

	protected override void Init()
	{
		if(_isInit) 
			return;
		base.Init();

		Stocker.OnStockerEv += StockerEventHandler;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		Stocker.OnStockerEv -= StockerEventHandler;
	}
}
