/*
 * Keeps one AudioListener alive across scene loads, and every frame destroys any other
 * AudioListener component it finds, so that only this one is left.
 */
using UnityEngine;

public class PersistentAudioListener:MonoBehaviour {
    private AudioListener _audioListener;

    // Use this for initialization
    void Start () {
        DontDestroyOnLoad(gameObject);
        _audioListener = GetComponent<AudioListener>();

        if (_audioListener == null) {
            _audioListener = gameObject.AddComponent<AudioListener>();
        }
    }
	
    // Update is called once per frame
    void Update () {
        // The scene is scanned every frame, so listeners that arrive with a newly loaded scene are
        // removed on the next Update.
        var foundListeners = FindObjectsOfType<AudioListener>();

        foreach(var item in foundListeners) {
            if (item != _audioListener) {
                Debug.Log("killing " + item.name);
                Destroy (item);
            }
        }
    }
}
