/*
 * Caches every BoxCollider2D under this object at Start, its own included, and turns them all on
 * when asked, so EnableHiddenObjects relies on Start having run.
 */
using UnityEngine;

public class HiddenObjectsContainer : MonoBehaviour {

    BoxCollider2D[] childrenColiders;
	
	private void Start ()
    {
        childrenColiders = GetComponentsInChildren<BoxCollider2D>();
	}

    public void EnableHiddenObjects()
    {
        foreach(BoxCollider2D i in childrenColiders)
        {
            i.enabled = true;
        }
    }
}
