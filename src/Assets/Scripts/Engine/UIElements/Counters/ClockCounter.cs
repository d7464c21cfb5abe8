/*
 * Shows Value as a clock: the hand turns clockwise by Value full turns and the image fill equals
 * Value, so 0.25 gives a quarter turn and a quarter fill.
 */
using UnityEngine;

public class ClockCounter : BaseCounter
{
    [SerializeField]
    private Transform _hand;

    [SerializeField]
    private UnityEngine.UI.Image _fill;

    public override float Value
    {
        get { return _value; }
        set
        {
            _value = value;
            _hand.rotation = Quaternion.Euler(0, 0, -360 * _value);
            _fill.fillAmount = _value;
        }
    }
}
