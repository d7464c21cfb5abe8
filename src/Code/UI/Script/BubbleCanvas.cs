/*
 * Each frame, sizes and places rectTransform so it keeps the fixed backgroundRatio inside the
 * screen. Pixel measures are multiplied by oneOverScaleFactor to turn them into canvas units.
 * Start and OnEnable first set the parent CanvasScaler through UpdateScaleFactor and cache that
 * inverse.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class BubbleCanvas : MonoBehaviour
{

    public RectTransform rectTransform;

    private float backgroundRatio;
    /// <summary>
    /// Stays 1 until UpdateScaleFactor runs, so pixel sizes pass through unscaled.
    /// </summary>
    private float oneOverScaleFactor = 1;

    void Start()
    {
        UpdateScaleFactor(ScaleFactorController.GetScaleFactorForResolution(Screen.width));
    }

    public void UpdateScaleFactor(float newScaleFactor)
    {
        rectTransform.parent.GetComponent<CanvasScaler>().scaleFactor = newScaleFactor;

        backgroundRatio = 1.484058f;
        oneOverScaleFactor = 1f / Utils.GetScaleFactor(rectTransform);
    }

    void OnEnable()
    {
        UpdateScaleFactor(ScaleFactorController.GetScaleFactorForResolution(Screen.width));
    }

    void Update()
    {
        float screenRatio = (float)Screen.width / (float)Screen.height;
        float myHeight = Screen.height;

        //force 16:10
        if (screenRatio < 1.59f && screenRatio > 1.35f)
        {
            screenRatio = 1.6f;
            myHeight = Screen.width * 10f / 16f;
        }

        // Wider than the background: the rect takes the full (forced) height, centred vertically,
        // and its width is height times backgroundRatio, set against the right edge. At 1920x1080
        // the width is about 1603 and the left inset about 317 pixels.
        if (screenRatio > backgroundRatio)
        {
            float newWidth = myHeight * backgroundRatio;
            float difX = Screen.width - newWidth;

            rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, (Screen.height - myHeight) * 0.5f, myHeight * oneOverScaleFactor);
            rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, difX * oneOverScaleFactor, (Screen.width - difX) * oneOverScaleFactor);
        }
        else
        {
            float newHeight = Screen.width / backgroundRatio;
            float difY = Screen.height - newHeight;

            rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, Screen.width * oneOverScaleFactor);
            rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, difY * oneOverScaleFactor, (Screen.height - difY) * oneOverScaleFactor);
        }
    }
}
