/*
 * Spawns a pulse animation under this object at every new touch point and destroys it once the
 * "Pulse" clip's length has passed.
 */
using UnityEngine;

public class TapVisualizer : MonoBehaviour 
{
    [SerializeField]
    private Animator _pulseAnimator;
	
    void Update () 
    {
        if (Input.touchCount > 0)
            foreach (var touch in Input.touches)
            {
                // Only the Began phase counts, so a held finger makes one pulse rather than one
                // per frame.
                if (touch.phase == TouchPhase.Began)
                {
                    MakePulse(touch.position);
                }
            }
	}

    void MakePulse(Vector3 position)
    {
        Animator pulseAnim =  Instantiate(_pulseAnimator);
        pulseAnim.transform.SetParent(transform);
        // The touch position is in screen pixels and is used as a world position without
        // conversion.
        pulseAnim.transform.position = position;
        pulseAnim.Play("Pulse");
        Utils.DelayedCall(this, Utils.GetAnimationClipDuration(pulseAnim, "Pulse"), () => Destroy(pulseAnim.gameObject), true);
    }
}
