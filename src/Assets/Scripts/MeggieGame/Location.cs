/*
 * Registers this location with TMLevel on Awake and hides it unless it is the active location. It
 * does nothing when no TMInitManager is in the scene.
 */
using UnityEngine;

public class Location : MonoBehaviour
{
    private void Awake()
    {
		if (FindObjectOfType<TMInitManager>() == null) {
			return;
		}

        TMLevel.Instance.TryAddLocation(name, this);
        if (TMLevel.Instance.activeLocation != name)
            Deactivate();
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void Activate()
    {
        gameObject.SetActive(true);
    }
}
