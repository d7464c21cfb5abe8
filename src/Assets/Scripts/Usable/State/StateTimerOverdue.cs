/*
 * Overdue phase of a timer usable: configures the base timer with the _burned suffix and plays the
 * usable's overdue sound or a default. On timeout it stops the child particle system first.
 */
using UnityEngine;

public class StateTimerOverdue : StateTimer {

    public StateTimerOverdue() {}

	public override void Start () {
		Init(MaterialManager.Mat.DEFAULT, true, "_burned", 2f);
		base.Start();
        var usable = GetComponent<Usable>();
        Singleton<SoundManager>.Instance.TryPlaySound(usable.timerSoundOverdue.Length > 0 ? usable.timerSoundOverdue : "TimerOverdue");
	}

    public override void Timeout()
    {
		var particles = GetComponentInChildren<ParticleSystem>();
		if (particles) {
			particles.Stop();
		}
		base.Timeout();
    }
}
