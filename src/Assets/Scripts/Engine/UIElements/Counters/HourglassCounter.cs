/*
 * Shows Value as sand moving between two fill images: the top holds 1 − Value and the bottom holds
 * Value, starting full on top and empty below at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class HourglassCounter : BaseCounter
{
    [SerializeField]
    private Image _topHalf;

    [SerializeField]
    private Image _bottomHalf;

    public override float Value
    {
        get { return _value; }
        set
        {
            _value = value;
            _topHalf.fillAmount = 1 - _value;
            _bottomHalf.fillAmount = _value;
        }
    }

    private void Awake()
    {
        _topHalf.fillAmount = 1;
        _bottomHalf.fillAmount = 0;
    }
}
