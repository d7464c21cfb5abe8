/*
 * Changes the alpha of every sprite under the actor, with the mode read from aData.id. An id
 * ending in "in" sets _fadeIn false, and then the sprites go from clear to opaque; any other id
 * sets it true, and they go from opaque to clear. A stationary ghost runs a timed fade from Fire.
 * A moving ghost sets alpha each frame from how far it still is from its target node until the
 * action fires.
 */
using UnityEngine;
using System.Collections;

public class ActionGhost : ActionStory
{
    private bool _fadeIn;
    private bool _stationary;
    private GameObject _target;
    private SpriteRenderer[] _spriteRenderer;
    private Vector3 _startPoint;
    private float _distance;
    private string _moveSpeed;

    public override void Init(ActionData aData)
    {
        // For example, an id ending in "In" gives _fadeIn false.
        _fadeIn = !aData.id.ToLower().EndsWith("in");
        _stationary = aData.id.ToLower().Contains("stationary");
        _startPoint = transform.position;
        _spriteRenderer = GetComponentsInChildren<SpriteRenderer>();
        base.Init(aData);
    }

    public override void Update()
    {
        base.Update();
        if (_stationary)
            return;
            
        if (!_isFired)
        {
            if (!_target)
            {
                var node = GetComponent<Character>().GetTargetNode();
                if (node)
                {
                    _target = node.gameObject;
                    // Distance at the first frame a target node is found, used as the base for the
                    // alpha ratio.
                    _distance = Vector3.Distance(_target.transform.position, _startPoint);
                }
            }

            if (_target)
            {
                // For example, with a start distance of 10 and 4 left, alpha is 0.6 when _fadeIn
                // is false and 0.4 when it is true.
                if (!_fadeIn)
                    foreach (var sprite in _spriteRenderer)
                        sprite.color = new Color(1f, 1f, 1f, 1f - Vector3.Distance(transform.position, _target.transform.position) / _distance);
                else
                    foreach (var sprite in _spriteRenderer)
                        sprite.color = new Color(1f, 1f, 1f, Vector3.Distance(transform.position, _target.transform.position) / _distance);
            }
        }
    }

    public override void Fire()
    {
        base.Fire();

        if (_stationary)
            StartCoroutine(Fade(Utils.ToFloat(aData.duration)));
        else if (!_fadeIn)
        {
            foreach (var sprite in _spriteRenderer)
                sprite.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            foreach (var sprite in _spriteRenderer)
                sprite.color = new Color(1f, 1f, 1f, 0f);
        }
    }

    IEnumerator Fade(float time)
    {
        Color fadeColour = _spriteRenderer[0].color;
        fadeColour.a = _fadeIn ? 1 : 0;
        foreach (var sprite in _spriteRenderer)
            sprite.color = fadeColour;
        // The clamp below makes alpha reach exactly 0 or 1, so this exact comparison ends the
        // loop. With time 0 the step is infinite and is clamped at once.
        while (fadeColour.a != (_fadeIn ? 0 : 1))
        {
            fadeColour.a += _fadeIn ? -Time.deltaTime / time : Time.deltaTime / time;
            if ( _fadeIn ? fadeColour.a < 0f : fadeColour.a > 1f)
                fadeColour.a = _fadeIn ? 0 : 1;
            foreach (var sprite in _spriteRenderer)
                sprite.color = fadeColour;
            yield return null;
        }
    }

    public override void OnComplete()
    {
        base.OnComplete();
        // A stationary ghost that faded to clear is removed on completion.
        if (_stationary && _fadeIn)
            Destroy(gameObject);
    }

    public override void OnDestroy()
    {
        // Only the first renderer is set to the end alpha.
        Color fadeColour = _spriteRenderer[0].color;
        fadeColour.a = _fadeIn ? 0 : 1;
        _spriteRenderer[0].color = fadeColour;
        base.OnDestroy();
    }
}
