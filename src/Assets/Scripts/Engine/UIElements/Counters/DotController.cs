/*
 * Gives the selected sprite to the dot at index value and the default sprite to every other dot; a
 * value outside the array leaves all dots on default.
 */
using UnityEngine;
using UnityEngine.UI;

public class DotController : MonoBehaviour
{
    [SerializeField]
    private Sprite _defaultSprite;

    [SerializeField]
    private Sprite _selectedSprite;

    [SerializeField]
    private Image[] _dots;

    public void OnValueChange(int value)
    {
        for(int i = 0; i < _dots.Length; i++)
        {
            _dots[i].sprite = i == value ? _selectedSprite : _defaultSprite;
        }
    }
}
