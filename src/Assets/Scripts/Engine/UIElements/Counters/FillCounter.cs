/*
 * Scales the fill transform by Value along the axes set in scaleMask, keeping the other axes at 1.
 * When _useGradient is on, it also tints the fill's SpriteRenderer from the gradient.
 */
using UnityEngine;

public class FillCounter : MonoBehaviour
{
    public Transform fill;

    private float _value;

    [SerializeField]
    private Gradient _gradient;

    [SerializeField]
    private bool _useGradient;

    private SpriteRenderer _fillRenderer;

    public Vector3 scaleMask = Vector3.right;

    public float Value {
        get { return _value; }
        set {
            _value = value;
            // Example: a mask of (1,0,0) and a value of 0.4 give a scale of (0.4,1,1).
            fill.localScale = _value * scaleMask + (Vector3.one - scaleMask);
            if(_useGradient)
            {
                _fillRenderer.color = _gradient.Evaluate(value);
            }
        }
    }

    void Awake ()
    {
        _fillRenderer = fill.GetComponent<SpriteRenderer>();
    }
}
