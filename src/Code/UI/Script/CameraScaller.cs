/*
 * Frames the main orthographic camera on an area with half-sizes 10.24 by 6.9, whose ratio equals
 * spriteRatio. It recomputes only when the resolution or _lerpVal has changed. Zoom and UnZoom run
 * coroutines that move _lerpVal between 0 and 1. Update blends the base framing toward
 * _targetNode's position and _targetSize by that value.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class CameraScaller : MonoBehaviour
{
    [SerializeField]
    private bool _debug;

    private Vector2 _prevResolution;
    [SerializeField]
    private Transform _targetNode;
    [SerializeField]
    private float _lerpVal;
    [SerializeField]
    private float _targetSize;
    /// <summary>
    /// Compared with _lerpVal so that zoom progress triggers a recompute even when the resolution
    /// is unchanged.
    /// </summary>
    [SerializeField]
    private float _prevLerpVal;

    private void Update()
    {
        Vector2 screenResolution = new Vector2(Screen.width, Screen.height);
        if (!_prevResolution.Equals(screenResolution) || _lerpVal != _prevLerpVal)
        {
            Camera camera = Camera.main;
            _prevResolution = screenResolution;
            //get current resolution
            float screenHeight = Screen.height;
            float screenWidth = Screen.width;
            float screenRatio = screenWidth / screenHeight;
            float hDif = 0f;
            float wDif = 0f;
            //visual scale
            float scaleRatio = 1f;

            //force 16:10
            if (!_debug && screenRatio < 1.59f && screenRatio > 1.35f)
            {
                float newHeight = screenWidth * 10f / 16f;

                hDif = screenHeight - newHeight;
                screenHeight = newHeight;
                Debug.Log("scaling down height, black bars at top and bottom - force 16:10");
                Debug.Log("hDif " + hDif);
                scaleRatio = Screen.height / screenHeight;
                screenRatio = 1.6f;
            }

            float spriteRatio = 1.484058f;

            // Wider than spriteRatio: x is shifted so that at unforced ratios the unzoomed right
            // edge stays at 20.48. At 1920x1080, difX is about 317.2 and targetX about 2.03, so x
            // is about 8.21 with a half-width of 12.27.
            if (screenRatio > spriteRatio)
            {
                float newWidth = screenHeight * spriteRatio;
                float difX = screenWidth - newWidth;
                float targetX = 10.24f * difX / newWidth;
                
                if (_targetNode)
                {
                    camera.transform.localPosition = Vector3.Lerp(
                        new Vector3(10.24f - targetX, -6.9f, camera.transform.localPosition.z),
                        new Vector3(_targetNode.position.x, _targetNode.position.y, camera.transform.localPosition.z),
                        _lerpVal
                    );
                    camera.orthographicSize = Mathf.Lerp(
                        6.9f,
                        _targetSize,
                        _lerpVal
                    );
                }
                else
                {
                    camera.transform.localPosition = new Vector3(10.24f - targetX, -6.9f, camera.transform.localPosition.z);
                    camera.orthographicSize = 6.9f * scaleRatio;
                }
            }
            else
            {
                // Narrower: the half-width becomes exactly 10.24, and yOffset keeps the top edge
                // at y 0. At 1024x768, difY is 78 and yOffset is -0.78, so y is -7.68 with size
                // 7.68.
                float targetHeight = screenWidth / spriteRatio;
                float difY = screenHeight - targetHeight;
                float yOffset = -(6.9f * difY) / targetHeight;

                camera.orthographicSize = 10.24f / screenRatio;
                camera.transform.localPosition = new Vector3(10.24f, yOffset - 6.9f, camera.transform.localPosition.z);

                if (_targetNode)
                {
                    camera.transform.localPosition = Vector3.Lerp(
                        new Vector3(10.24f, yOffset - 6.9f, camera.transform.localPosition.z),
                        new Vector3(_targetNode.position.x, _targetNode.position.y, camera.transform.localPosition.z),
                        _lerpVal
                    );
                    camera.orthographicSize = Mathf.Lerp(
                        10.24f / screenRatio,
                        _targetSize,
                        _lerpVal
                    );
                }
                else
                {
                    camera.transform.localPosition = new Vector3(10.24f, yOffset - 6.9f, camera.transform.localPosition.z);
                    camera.orthographicSize = 10.24f / screenRatio;
                }
            }
            _prevLerpVal = _lerpVal;
        }
    }

    public void Zoom(Transform target, float time)
    {
        _targetNode = target;
        // A zero time jumps straight to the target instead of starting a coroutine that divides by
        // it.
        if (time == 0f)
        {
            _lerpVal = 1f;
            return;
        }
        StartCoroutine(ZoomRoutine(time));
    }

    IEnumerator ZoomRoutine(float time)
    {
        // Time 0.5 at 60 fps adds about 0.033 per frame and ends in about 30 frames, and the last
        // line clamps the overshoot to 1.
        while (_lerpVal < 1f)
        {
            _lerpVal += Time.deltaTime / time;
            yield return null;
        }
        _lerpVal = 1f;
    }

    public void UnZoom(float time)
    {
        if (time == 0f)
        {
            _lerpVal = 0f;
            return;
        }
        StartCoroutine(UnZoomRoutine(time));
    }

    IEnumerator UnZoomRoutine(float time)
    {
        // _targetNode is kept until the end, so the camera eases back from the target rather than
        // snapping to the base framing.
        while (_lerpVal > 0f)
        {
            _lerpVal -= Time.deltaTime / time;
            yield return null;
        }
        _lerpVal = 0f;
        _targetNode = null;
    }

    public void ZoomReset()
    {
        // Clears the target at once, and the next Update reframes if _lerpVal was nonzero.
        _targetNode = null;
        _lerpVal = 0f;
    }
}
