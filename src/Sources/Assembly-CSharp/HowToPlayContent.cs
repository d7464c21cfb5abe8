/*
 * Copies a page's sprite and text into its Image and Text; a null page is stored but leaves the
 * shown sprite and text unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

internal class HowToPlayContent : MonoBehaviour
{
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Text _text;
    private HowToPlay.HowToPlayData _data;
    public void Bind(HowToPlay.HowToPlayData data)
    {
        this._data = data;
        if (this._data == null)
        {
            return;
        }
        this._image.sprite = this._data.sprite;
        this._text.text = _data.text;
    }
}
