using UnityEngine;

/// <summary>
/// Repeated SFXs are generated with a random interval.
/// </summary>
public class RepeatedSFX {
	public string SFX;
	public Vector2 Interval = Vector2.zero;
	private float _nextTime;
	private bool _enabled = true;

	public bool Enabled {
		get {
			return _enabled;
		}
		set {
			if (_enabled != value) {
				_enabled = value;
				_nextTime = 0;
			}
		}
	}
	
	public void Update (Transform transform)
	{
		if (!_enabled || string.IsNullOrEmpty (SFX) || Interval.x <= 0 || Interval.y <= 0) {
			return;
		}
		if (_nextTime <= 0) {
			// Set an initial time
			_nextTime = Time.timeSinceLevelLoad + Random.Range (0, Interval.y);
		} else if (Time.timeSinceLevelLoad >= _nextTime) {
			// Time to play a new SFX
			if (!Singleton<AudioManager>.Instance.IsPlayingFX (SFX)) {
				Singleton<AudioManager>.Instance.PlayFX (SFX, transform);
			}
			_nextTime = Time.timeSinceLevelLoad + Random.Range (Interval.x, Interval.y);
		}
	}
}
