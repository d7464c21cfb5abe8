/*
 * Moves a game object along a path from a PathSeeker, either one waypoint at a time in a coroutine
 * or by interpolating the whole path on a worker thread. SetTarget picks a room type, asks the
 * seeker for a waypoint queue and starts the coroutine chain: each MoveToPoint pops the next point
 * and calls MoveAlongThePath again when it arrives, until the queue is empty. In threaded mode,
 * InitPath turns the path into arrival times, and the worker thread calls Step to write a position
 * and facing. Update copies those values onto the transform each frame and also passes
 * Time.timeScale back to the thread.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Engine.TM;
using UnityEngine;
using ThreadPriority = System.Threading.ThreadPriority;

#endregion

public class Movement : MonoBehaviour
{
    /// <summary>
    /// Set and cleared by the worker thread; the coroutine path only clears it, once the queue is
    /// empty.
    /// </summary>
    public bool isMoving;
    public float moveSpeed = 2f;
    /// <summary>
    /// One of 'n', 'e', 's' or 'w', chosen from the heading of the current segment.
    /// </summary>
    public char direction = 'n';
    public string currentDirection = "n";

    Coroutine _coroutine;

    /// <summary>
    /// Drained by MoveAlongThePath; _pathList keeps an undrained copy for the threaded mode.
    /// </summary>
    Queue<Vector2> _path = new Queue<Vector2>();
    private PathSeeker _seeker;
    private List<Vector2> _pathList = new List<Vector2>();
    private System.Action _OnReach;

    private Thread _thread;
    /// <summary>
    /// Written by the worker thread and read by ThreadSync on the main thread.
    /// </summary>
    private Vector2 _tPosition;
    private char _tDirection;

    /// <summary>
    /// Arrival time in seconds of each waypoint, measured from the start of the path.
    /// </summary>
    private Queue<float> _timeSteps = new Queue<float>();
    private float _traverseTime;
    private float _currentStep;
    private int _stepIndex;
    private float _nextTimeStep;
    private List<Vector2> _tPath = new List<Vector2>();

    private bool _shutdown;
    private bool _forceshutdown;
    /// <summary>
    /// Copied from Time.timeScale each frame so the worker thread scales its clock without reading
    /// Time itself.
    /// </summary>
    private float _timeScale = 1f;
    private bool _finishedMoving;

    private const bool drawCubes = false;

    private const bool snapToGrid = true;

    public void SetTarget(GameObject target, float speed, System.Action OnFinish = null)
    {
        _OnReach = OnFinish;
        // A speed of 2 gives 10 units per second.
        moveSpeed = 5* speed;
        _seeker = GetComponent<PathSeeker>();

        if (!_seeker)
            _seeker = gameObject.AddComponent<PathSeeker>();

        // Story when not in the gameplay timeline, Player for playable characters, otherwise
        // Default.
        var type = PathRoomType.Default;
        if (TMLevel.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay)
        {
            type = PathRoomType.Story;
        }
        else if (GetComponent<Character>().characterType == Character.CharacterType.playable)
        {
            type = PathRoomType.Player;
        }

        _path = _seeker.Seek(target.transform.position, type);
        _pathList = _path.ToList();

        MoveAlongThePath();
    }

    void Update()
    {
        if (_thread != null)
            ThreadSync();
    }

    /// <summary>
    /// Each call moves to one waypoint and is passed as the coroutine's finish callback, so the
    /// chain repeats until the queue is empty. Then it notifies Character and the one-shot _OnReach
    /// callback.
    /// </summary>
    public void MoveAlongThePath()
    {
        // Stops any running leg so that two coroutines never move the transform at once.
        if (_coroutine != null)
            StopCoroutine(_coroutine);

        if (_path.Count == 0)
        {
            isMoving = false;
            var character = GetComponent<Character>();
            if (character != null)
            {
                character.MoveToTargetComplete();
            }
            if (_OnReach != null)
            {
                _OnReach.Invoke();
                _OnReach = null;
            }
            return;
        }

        if (_path.Count == 0)
        {
            return;
        }

        _coroutine = StartCoroutine(MoveToPoint(_path.Dequeue(), MoveAlongThePath));
    }

    IEnumerator MoveToPoint(Vector3 target, System.Action OnFinish)
    {
        Vector2 origin = transform.position;
        var vector = (Vector2) target - origin;
        // Rotates the vector 45 degrees so the quadrant gives the facing: (1,0) becomes (1,1) and
        // faces e, and (0,1) becomes (-1,1) and faces n.
        var dirVector = new Vector2(vector.x - vector.y, vector.x + vector.y); 

        if (dirVector.x >= 0f && dirVector.y >= 0f)
        {
            currentDirection = "e";
            direction = 'e';
        }
        else if (dirVector.x < 0f && dirVector.y >= 0f)
        {
            currentDirection = "n";
            direction = 'n';
        }
        else if (dirVector.x >= 0f && dirVector.y < 0f)
        {
            currentDirection = "s";
            direction = 's';
        }
        else
        {
            currentDirection = "w";
            direction = 'w';
        }

        var distance = vector.magnitude;

        // Moves speed times deltaTime per frame. The loop stops once the travelled distance passes
        // the leg length, or once the target is within one frame's step.
        for (float delta = 0f; delta <= distance; delta += Mathf.Abs(moveSpeed)*Time.deltaTime)
        {
            transform.position += (Vector3) vector.normalized * Mathf.Abs(moveSpeed) * Time.deltaTime;
            yield return null;

            if (Vector3.Distance(transform.position, target) < Mathf.Abs(moveSpeed) * Time.deltaTime)
                break;
        }

        // Snaps exactly onto the waypoint so small per-frame overshoots don't add up across legs.
        transform.position = target;
        OnFinish();
    }


    /// <summary>
    /// Rebuilds the timing state from _pathList, which still holds every waypoint even after the
    /// coroutine mode has drained _path.
    /// </summary>
    public void MoveAlongThePathThreaded()
    {
        _tPosition = transform.position;
        _stepIndex = 0;
        _currentStep = 0;
        _nextTimeStep = 0;
        _tPath = new List<Vector2>();
        _tPath.AddRange(_pathList);
        _shutdown = true;
        _forceshutdown = true;

        InitPath(_tPath, moveSpeed, out _traverseTime, out _timeSteps);
        _forceshutdown = false;
        _shutdown = false;

        _thread = new Thread(ThreadMovement);
        _thread.Start();
    }

    void ThreadMovement()
    {
        _finishedMoving = false;
        isMoving = true;
        var now = DateTime.Now;
        var previousTime = DateTime.Now;

        float elapsed = 0;
        while (!_shutdown)
        {
            if (_forceshutdown)
            {
                _forceshutdown = false;
                return;
            }
            // Elapsed time is kept in milliseconds, and Step expects seconds. Step sets _shutdown
            // when the last waypoint is reached, which ends the loop.
            _tPosition = Step(elapsed / 1000, out _shutdown);
            Thread.Sleep(1);

            // Real time between iterations is scaled by the game's time scale, so pausing with
            // timeScale 0 freezes progress.
            elapsed += (float)(DateTime.Now - previousTime).TotalMilliseconds*_timeScale;
            previousTime = DateTime.Now;
        }
        isMoving = false;
        _finishedMoving = true;
    }

    /// <summary>
    /// Runs on the main thread: it moves the transform to the thread's latest result and, once the
    /// path is finished, notifies listeners and removes this component.
    /// </summary>
    void ThreadSync()
    {
        transform.position = _tPosition;
        direction = _tDirection;
        _timeScale = Time.timeScale;

        if (_finishedMoving)
        {
            var character = GetComponent<Character>();
            if (character != null)
                character.MoveToTargetComplete();

            if (_OnReach != null)
            {
                _OnReach.Invoke();
                _OnReach = null;
            }
            _finishedMoving = false;
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        _shutdown = true;
    }

    void InitPath(List<Vector2> vectorPath, float speed, out float traverseTime, out Queue<float> timeSteps)
    {
        timeSteps = new Queue<float>();
        timeSteps.Enqueue(0);

        // A single waypoint gets the current position inserted before it, so there is still one
        // segment to travel.
        if (vectorPath.Count == 1)
        {
            vectorPath.Insert(0, transform.position);
        }

        float accumulatedDist = 0;

        for (int i = 1; i < vectorPath.Count; ++i)
        {
            float deltaDist = Vector2.Distance(vectorPath[i], vectorPath[i - 1]);
            accumulatedDist += deltaDist;
            // Path (0,0),(3,4),(3,10) at speed 5 gives times 0, 1 and 2.2, with traverseTime 2.2.
            timeSteps.Enqueue(accumulatedDist/ speed);
        }

        traverseTime = accumulatedDist / speed;
    }

    /// <summary>
    /// Moves to the next segment when time passes its end time; the facing is chosen from that
    /// segment the same way as in MoveToPoint.
    /// </summary>
    Vector2 Step(float time, out bool isFinished)
    {
        isFinished = false;
        try
        {
            // if we hit a new waypoint then dequeue the waypoint in timeSteps
            if (_nextTimeStep <= time)
            {
                if (_timeSteps.Count > 1)
                {
                    _currentStep = _timeSteps.Dequeue();
                    _stepIndex++;
                    _nextTimeStep = _timeSteps.Peek();
                    Vector2 direction = (_tPath[_stepIndex] - _tPath[_stepIndex - 1]);
                    Vector2 direction45 = new Vector2(direction.x - direction.y, direction.x + direction.y); //Turn it 45 degrees

                    if (direction45.x > 0 && direction45.y > 0)
                    {
                        currentDirection = "e";
                        _tDirection = 'e';
                    }
                    else if (direction45.x < 0 && direction45.y > 0)
                    {
                        currentDirection = "n";
                        _tDirection = 'n';
                    }
                    else if (direction45.x > 0 && direction45.y < 0)
                    {
                        currentDirection = "s";
                        _tDirection = 's';
                    }
                    else
                    {
                        currentDirection = "w";
                        _tDirection = 'w';
                    }

                }
                else // hit last waypoint so we are finished
                {
                    isFinished = true;
                }
            }

            // Between times 1 and 2.2, time 1.6 gives a factor of 0.5, halfway along the segment.
            var lerpFactor = (time - _currentStep) / (_nextTimeStep - _currentStep);
            // Vector2.Lerp clamps the factor to 0..1, so past the last time the result stays on
            // the final waypoint.
            var p = Vector2.Lerp(_tPath[_stepIndex - 1], _tPath[_stepIndex], lerpFactor);

            return p;
        }   
        catch (Exception ex)
        {
            Debug.Log(ex);
            throw ex;
        }
    }
}
