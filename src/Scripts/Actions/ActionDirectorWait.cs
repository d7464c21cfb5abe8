/*
 * Waiting director that cycles idle animations. After a random wait of 3.5 to 6.5 s it plays
 * director_idle_e, then 0.9 s later returns to speakersit and restarts the timer.
 */
using System;
using UnityEngine;

public sealed class ActionDirectorWait : ActionWait
{
	private float timeWaiting;

	private float timeToAnimation;

	private string previousEmot = string.Empty;

	private void Start()
	{
		// Chosen once per instance, so every cycle uses the same interval.
		this.timeToAnimation = UnityEngine.Random.Range(3.5f, 6.5f);
	}

	public override void Update()
	{
		this.timeWaiting += Time.deltaTime;
		if (this.timeWaiting > this.timeToAnimation)
		{
			this.previousEmot = this.aData.emot;
			this.aData.emot = "director_idle_e";
		}
		if (this.timeWaiting > this.timeToAnimation + 0.9f)
		{
			this.aData.emot = "speakersit";
			this.timeWaiting = 0f;
		}
	}
}
