/*
 * Switches the customer ambient sound to match how many Character objects are in the scene. A
 * timeline start of type "Gameplay" begins two repeating calls: UpdateStatus every 3 seconds
 * recounts characters and plays a new ambient only when the density level changes, and UpdateLoop
 * replays the current level every interval seconds. An "Outro" timeline cancels both.
 */
using UnityEngine;
using System;
using System.Collections;

public class CustomerAmbientManager : Singleton<CustomerAmbientManager>
{
    private enum CustomerDensity { low, medium, high }

    public int threshold = 5;
    public int interval = 7;
    private bool _isRunning = false;
    private CustomerDensity _currentDensity;
    private int _customerCount = 0;
    /// <summary>
    /// Starts as high, so the first UpdateStatus plays its level unless that level is high.
    /// </summary>
    private CustomerDensity _previousDensity = CustomerDensity.high;

    public void UpdateStatus()
    {
        _customerCount = FindObjectsOfType<Character>().Length;

        // Integer division picks the level: with threshold 5, 0–4 characters is low, 5–9 medium,
        // 10 or more high.
        switch (_customerCount / threshold)
        {
            case 0:
                _currentDensity = CustomerDensity.low;
                break;

            case 1:
                _currentDensity = CustomerDensity.medium;
                break;

            default:
                _currentDensity = CustomerDensity.high;
                break;
        }

        if (_currentDensity != _previousDensity) Singleton<SoundManager>.Instance.PlayAmbient("Customers_" + _currentDensity);

        _previousDensity = _currentDensity;
    }

    public void UpdateLoop()
    {
        Singleton<SoundManager>.Instance.PlayAmbient("Customers_" + _currentDensity.ToString());
    }

    private void Start()
    {
        Init();
    }

    public override void Init()
    {
        base.Init();
        TMLevel.OnTimelineStart += OnTimelineStart;
    }

    private void OnDestroy()
    {
        TMLevel.OnTimelineStart -= OnTimelineStart;
    }

    private void Begin()
    {
        _isRunning = true;
        InvokeRepeating("UpdateStatus", 0f, 3f);
        InvokeRepeating("UpdateLoop", 1f, interval);
        Singleton<SoundManager>.Instance.PlayAmbient("Customers_low");
    }

    private void End()
    {
        _isRunning = false;
        CancelInvoke();
    }

    private void OnTimelineStart(object sender, Hashtable args)
    {
        try
        {
            // A missing timelineType key gives null, whose ToString throws and is logged by the
            // catch below.
            if (args["timelineType"].ToString() == "Gameplay")
            {
                Begin();
            }

            if (args["timelineType"].ToString() == "Outro")
            {
                End();
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + e.StackTrace);
        }
    }
}
