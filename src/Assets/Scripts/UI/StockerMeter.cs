/*
 * Each frame, pins this UI element's anchors to the viewport point of target's world x and y, so
 * it follows that object on screen. Init must run first, since Update uses the RectTransform it
 * caches.
 */
using UnityEngine;
using UnityEngine.UI;

public class StockerMeter : MonoBehaviour {
    public Text counterText;

    public GameObject target;
    private RectTransform rectT;

    public void Init()
    {
        rectT = this.GetComponent<RectTransform>();
    }

    public void Update()
    {
        if (target != null)
        {
            Vector3 v3Object = new Vector3(target.gameObject.transform.position.x,
                                        target.gameObject.transform.position.y, 0.0f);
            Vector3 v3Screen = Camera.main.WorldToViewportPoint(v3Object);

            rectT.anchorMin = v3Screen;
            rectT.anchorMax = v3Screen;
        }
        
    }
}
