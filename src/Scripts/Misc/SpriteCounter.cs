/*
 * Displays an integer by setting a SpriteRenderer's sprite to the spriteNumbers entry at that
 * index.
 */
using UnityEngine;

public class SpriteCounter : MonoBehaviour {
    public Sprite[] spriteNumbers;
    public SpriteRenderer spriteToChange;

    int _count;
    public int Count
    {
        get
        {
            return _count;
        }
        set
        {
            // An out-of-range index or a missing renderer is only logged as a warning. _count is
            // stored first, so it changes even when the sprite does not.
            try
            {
                _count = value;
                spriteToChange.sprite = spriteNumbers[_count];
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(e.Message);
            }
        }
    }
}
