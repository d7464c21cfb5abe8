/*
 * Sets the canvas scale factor from the screen width and, in windowed mode, resizes the window to
 * the nearest of three aspect ratios. Resize events are ignored for the first 0.5 s.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class ScaleFactorController : MonoBehaviour
{
    public int offset;
    private float _initDelay = 0.5f;

    private bool _enableEvent;
    private List<float> _aspects;


    void Start()
    {
        // The gate also ensures _aspects exists before AdjustAspectRatio reads it.
        Utils.DelayedCall(this, _initDelay, () => { _enableEvent = true; }, false);

        AdjustScaleFactor(Screen.width);

        _aspects = new List<float>();
        _aspects.Add(16f / 9f);
        _aspects.Add(1.6f);
        _aspects.Add(4f / 3f);
    }

    public static float GetScaleFactorForResolution(int width)
    {
        float scaleFactor = 0.5f;

        if (width > 1024)
        {
            // Integer division steps by 0.125 per full 256 pixels: 1920 gives 896 / 256 = 3, so
            // 0.875; at or below 1024 it scales linearly, 768 giving 0.375.
            scaleFactor += (width - 1024) / 256 * 0.125f;
        }
        else
        {
            scaleFactor *= width / 1024.0f;
        }

        return scaleFactor ;
    }

    private void AdjustScaleFactor(int width)
    {
        try
        {
            // offset adds 0.125 per unit, doubled above 2048 and tripled above 3072: width 2560
            // with offset 1 gives 1.25 + 0.25 = 1.5. Exceptions are discarded.
            float scaleFactor = GetScaleFactorForResolution(width) + (width > 3072 ? 3 : (width > 2048 ? 2 : 1)) * offset * 0.125f;
            GetComponent<CanvasScaler>().scaleFactor = scaleFactor;

            BubbleCanvas bubbleCanvas = FindObjectOfType<BubbleCanvas>();
            if(bubbleCanvas)
            {
                bubbleCanvas.UpdateScaleFactor(scaleFactor);
            }
        }
        catch 
        {
        }
    }

    private void AdjustAspectRatio(int width, int height)
    {
        float currentAspectRatio = (float)width / (float)height;

        // Exact float equality; any other ratio is replaced, e.g. 1280×900 (about 1.42) goes to
        // 4:3 with a height of about 960.
        if(_aspects.Contains(currentAspectRatio))
        {
            return;
        }

        currentAspectRatio = _aspects.OrderBy(value => Mathf.Abs(value - currentAspectRatio)).First();

        Screen.SetResolution(width, (int)(width / currentAspectRatio),false);
    }

    public void OnRectTransformDimensionsChange()
    {
        if(_enableEvent)
        {
            AdjustScaleFactor(Screen.width);
            if(!Screen.fullScreen)
            {
                AdjustAspectRatio(Screen.width, Screen.height);
            }
        }
    }
}
