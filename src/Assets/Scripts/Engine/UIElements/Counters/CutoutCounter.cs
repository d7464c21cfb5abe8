/*
 * Drives a gauge from Value. The arrow's z angle is lerped from the start angle to the end angle,
 * and the same value goes to the material's _Fill property. Lerp clamps the angle to those ends,
 * while _Fill receives the raw value.
 */
using UnityEngine;

public class CutoutCounter : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _rendererToCut;

    [SerializeField]
    private Transform _arrow;

    [SerializeField]
    private float _startAngle;

    [SerializeField]
    private float _endAngle;

    private float _value;

    private Material _cutoutMaterial;

    public float Value {
        get { return _value; }
        set
        {
            _value = value;
            _arrow.rotation = Quaternion.Euler(0, 0, Mathf.Lerp(_startAngle, _endAngle, _value));
            _cutoutMaterial.SetFloat("_Fill", _value);
        }
    }

    void Awake()
    {
        // Reading Renderer.material gives this renderer its own material instance, so _Fill
        // changes touch only this gauge.
        _cutoutMaterial = _rendererToCut.material;
    }

    private void Update()
    {
        _rendererToCut.material = _cutoutMaterial;
    }
}
