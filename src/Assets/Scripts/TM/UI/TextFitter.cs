/*
 * Sets the LayoutElement's preferred size to the text's preferred size, with the width capped at
 * maxWidth; nothing changes until Init is called.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class TextFitter : MonoBehaviour
{
	public Text text;

	public float maxWidth = 300f;

	[HideInInspector]
	public float width;

	public void Init()
	{
		Text target = this.text != null ? this.text : base.GetComponentInChildren<Text>();
		LayoutElement layoutElement = base.GetComponent<LayoutElement>();
		// E.g. a text preferring 420 wide, with maxWidth 300, gets width 300.
		this.width = Mathf.Min(target.preferredWidth, this.maxWidth);
		layoutElement.preferredWidth = this.width;
		layoutElement.preferredHeight = target.preferredHeight;
	}
}
