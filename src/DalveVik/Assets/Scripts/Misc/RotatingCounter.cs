/*
 * Shows a value as a dial where each whole unit is one full clockwise turn of the arrow. For
 * example, 0.25 turns it a quarter turn.
 */
using UnityEngine;

public class RotatingCounter : MonoBehaviour 
{
    public Transform arrow;

    float _value;
    public float Value
    {
        get
        {
            return _value;
        }
        set
        {
            _value = value;
            arrow.rotation = Quaternion.Euler(0, 0, -_value * 360);
        }
    }
}
