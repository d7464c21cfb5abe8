/*
 * Cycles through its child objects as a brawl animation. Start hides every child. After Begin,
 * each time _interval seconds pass, it shows one child, scaled up from zero, and hides the
 * previous one. End hides the current child.
 */
using UnityEngine;
using System.Collections.Generic;

public class BrawlAnim : MonoBehaviour
{
    private bool _isStarted;
    private float _internalCounter;
    [SerializeField]
    private float _interval = 0.6f;
    private List<GameObject> _objects = new List<GameObject>();
    private GameObject _current;
    private System.Random _random;

    void Start()
    {
        foreach (Transform child in transform)
        {
            _objects.Add(child.gameObject);
            child.gameObject.SetActive(false);
        }
        _internalCounter = _interval;
        _random = new System.Random();
    }

    void Update()
    {
        if(!_isStarted)
        {
            return;
        }
        if(_internalCounter > 0)
        {
            _internalCounter -= Time.deltaTime;
        }
        else
        {
            Show();
            _internalCounter = _interval;
        }
    }

    void Show()
    {
        if(_current)
        {
            _current.SetActive(false);
        }
        var newCurrent = _current;
        // With more than one child, moving the shown child to the end and drawing from the first
        // Count-1 slots stops the same child from showing twice in a row.
        _objects.Remove(newCurrent);
        if (newCurrent)
        {
            _objects.Add(newCurrent);
        }
        _current = _objects[_random.Next(_objects.Count - 1)];
        _current.SetActive(true);
        iTween.ScaleFrom(_current, Vector3.zero, .3f);
    }

    public void Begin()
    {
        _isStarted = true;
    }

    public void End()
    {
        _isStarted = false;
        if (_current)
        {
            _current.SetActive(false);
        }
    }
}
