/*
 * Keeps a set of child HidingObjects hidden and, at random intervals between minInterval and
 * maxInterval, shows one picked at random, then hides it again showTime seconds later unless it
 * was already caught. Start gathers the children, hides them without animation and schedules the
 * first show. When the Outro timeline starts, End destroys the manager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HideNSeekManager : MonoBehaviour {

	[Header("Must be the lowest of the three values")]
	public float showTime = 5;
	public float minInterval = 10;
	[Header("Must be the highest of the three values")]
	public float maxInterval = 20;
	/// <summary>
	/// 1.0e+9 acts as "not scheduled": Time.time will not reach it in a normal session.
	/// </summary>
	private float nextShow = 1.0e+9f;
	private float nextHide = 1.0e+9f;
	private bool started = false;

	private List<HidingObject> _objects = new List<HidingObject>();
	private int rand;

	void Start () 
	{
		nextShow = Time.time + UnityEngine.Random.Range(minInterval, maxInterval);
		TMLevel.OnTimelineStart += End;
		foreach (HidingObject o in GetComponentsInChildren<HidingObject>())
		{
			_objects.Add(o);
			o.Hide(false);
		}
		started = true;
	}

	void Update () 
	{
		if(!started) return;
		if(Time.time > nextShow)
		{
			ShowRandom();
		}
		if(Time.time > nextHide)
		{
			// The object may have been destroyed, switched off or caught (isHiding) since it was
			// shown, so it is only hidden if it is still visible.
			if(_objects[rand] != null && _objects[rand].gameObject.activeSelf && !_objects[rand].isHiding)
			{
				_objects[rand].Hide();
			}
			// Pushes the hide time far ahead so this branch runs once per show.
			nextHide = 1.0e+10f;
		}
			
	}

	public void ShowRandom()
	{
		// Caught objects with destroy set are removed here, so the index range only covers live
		// objects.
		_objects.RemoveAll(o => o == null);
		if(_objects.Count == 0) return;
		int randomIndex = UnityEngine.Random.Range(0, _objects.Count);
		// Draws again when it hits the index shown last, unless only one object is left.
		if(randomIndex == rand && _objects.Count > 1)
		{
			ShowRandom();
		}else
		{
			rand = randomIndex;
			_objects[rand].Show();
			nextShow = Time.time + UnityEngine.Random.Range(minInterval, maxInterval);
			nextHide = Time.time + showTime;
		}
	}

	private void End(System.Object sender, Hashtable args)
	{
		try
		{
			if(args["timelineType"].ToString() == "Outro") 
			{
				Destroy(this.gameObject);
				started = false;
			}
		}catch(Exception e)
		{
			Debug.LogError(e.Message + e.StackTrace);
		}
	}

	void OnDestroy()
	{
		TMLevel.OnTimelineStart -= End;
	}
}
