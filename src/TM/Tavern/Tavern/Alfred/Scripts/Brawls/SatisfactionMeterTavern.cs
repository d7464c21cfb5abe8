/*
 * Satisfaction meter that can show some of its child images with an alternate sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class SatisfactionMeterTavern : SatisfactionMetter
{
    /// <summary>
    /// The first count images get the alternate sprite and the rest get the default, so count 2
    /// over 5 images gives 2 alternate and 3 default. An empty image array is first filled from the
    /// child Images.
    /// </summary>
    public void SetAlternateImages(int count)
    {
        if (images.Length == 0)
        {
            images = transform.GetComponentsInChildren<Image>();
        }

        for (int i = 0; i < images.Length; i++)
        {
            if(i < count)
            {
                images[i].sprite = _alternateImage;
            }
            else
            {
                images[i].sprite = _defaultImage;
            }
        }
    }

    [SerializeField]
    private Sprite _defaultImage;

    [SerializeField]
    private Sprite _alternateImage;
}
