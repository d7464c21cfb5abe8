/*
 * Inspector settings for a progress bar; the inspector limits the fill time to 1–60.
 */
using UnityEngine;

public class ProgressBarController : MonoBehaviour
{
    public bool forceSpritesOn = false;
    [Range(1,60),SerializeField]
    private float _fillTime = 5f;

    public float FillTime
    {
        get { return _fillTime; }
    }

    public bool disableColliderOnEnd = true;
}
