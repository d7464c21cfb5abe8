/*
 * Displays one story entry: Bind copies an OurStoriesData's sprite, description, header and
 * subheader into the serialized UI fields, and a null argument leaves the current display
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

class OurStoriesContent : MonoBehaviour
{
    public void Bind(OurStories.OurStoriesData data)
    {
        _data = data;
        if (_data == null)
            return;

        _image.sprite = _data.sprite;
        _text.text = _data.text;
        _header.text = data.header;
        _subHeader.text = data.subHeader;
    }

    [SerializeField]
    private Image _image;

    [SerializeField]
    private Text _text;

    [SerializeField]
    private Text _header;

    [SerializeField]
    private Text _subHeader;

    private OurStories.OurStoriesData _data;
}
