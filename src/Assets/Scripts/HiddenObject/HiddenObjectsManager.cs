using UnityEngine;
using System;
using System.Collections.Generic;

public class HiddenObjectsManager : MonoBehaviour
{

	// Ammount of seconds to wait before starting the spawning of objects
	[SerializeField, Range(1,600)] private float _startDelay = 15;

	// Minimun ammount of seconds between spawns
	[SerializeField, Range(1,60)] private float _minTime = 5;

	// Maximun ammount of seconds between spawns
	[SerializeField, Range(1,60)] private float _maxTime = 10;

	// Whether the scipt should be spawning the objects
	private bool _spawningContinously = false;
	public bool SpawningContinously
	{
		get 
		{
			return _spawningContinously;
		}
		set 
		{
			_spawningContinously = value;
		}
	}

	// List of hidden objects to spawn
	private List<HiddenObject> _hiddenObjects;

	// List of active spawned objects
	private List<HiddenObject> _spawnObjects;

	// Time since last spawn
	private float _deltaTime;

	// True when the time is up for starting to spawn objects
	private bool _isInit;

	/**
	 * Disables an object after being interacted on it and removes its from the list
	 **/
	public void Collect(HiddenObject hoToCollect)
	{
		// Objects not currently spawned are ignored, and collected ones never return to the hidden
		// list, so each object spawns at most once.
		if(!_spawnObjects.Contains(hoToCollect)) return;
		hoToCollect.gameObject.SetActive(false);
		_spawnObjects.Remove(hoToCollect);
	}

	/**
	 * Start the hidden object list and set all objects disabled
	 **/
	private void Start()
	{
		_hiddenObjects = new List<HiddenObject>();
		_spawnObjects = new List<HiddenObject>();

		// Only children active at this point are found, so every hidden object must start enabled
		// in the scene.
		HiddenObject[] hidden = transform.GetComponentsInChildren<HiddenObject>();
		foreach(HiddenObject o in hidden)
		{
			_hiddenObjects.Add(o);
			o.hoManager = this;
			o.gameObject.SetActive(false);
		}
	}

	private void SpawnOne()
	{
		// If there isn't any available object, return
		if(_hiddenObjects.Count <= 0) return;

		// Choose one among the available objects randomly
		int intRoll = UnityEngine.Random.Range(0, _hiddenObjects.Count);

		HiddenObject o = _hiddenObjects[intRoll];

		// Enable the object and move it from the disabled to the active list
		_hiddenObjects.Remove(o);
		o.gameObject.SetActive(true);
		_spawnObjects.Add(o);
	}

	/**
	 * If spawn is true, spawn object continously, else, wait for the timeline to be set into Gameplay, then init
	 **/
	void Update()
	{
		if(_spawningContinously)
		{
			_deltaTime -= Time.deltaTime;
			// The timer starts at zero, so the first object spawns on the first frame after
			// spawning begins; later gaps are random between the min and max.
			if(_deltaTime <= 0)
			{
				SpawnOne();
				_deltaTime = UnityEngine.Random.Range(_minTime, _maxTime);
			}	
		}else if(Singleton<TMLevel>.Instance.currentTimelineType == TMLevel.TimelineType.Gameplay && !_isInit)
		{
			// Set before scheduling so the delayed start is queued only once.
			_isInit = true;
			Utils.DelayedCall(this, _startDelay, () =>
			{
				_spawningContinously = true;
			});	
		}
	}
}
