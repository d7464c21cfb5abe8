/*
 * Places a speech bubble on screen above whatever is speaking, then shifts it so it stays inside
 * the screen. Init first anchors the bubble's RectTransform at a viewport point. That point comes
 * from a "BubblePivot" child of the bubble, or else from a spot above the character's sprite or
 * above the bubble's collider. In a callback passed to Utils.WaitFrame, it then runs the text
 * fitter, measures the background's edges in screen space, and moves the background sideways or
 * the whole bubble down when an edge passes a screen limit.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleSpeechPrefab : MonoBehaviour
{
	public Bubble.BubbleType type;

	public RectTransform background;

	public TextFitter textFitter;

	[HideInInspector]
	public GridLayoutGroup group;

	[HideInInspector]
	public Image image;

	public Text text;

	[HideInInspector]
	public Character character;

	[HideInInspector]
	public Bubble bubble;

	public BubbleSpeechPrefab()
	{
	}

	/// <summary>
	/// Needs character or bubble set beforehand; with neither set it returns without moving
	/// anything.
	/// </summary>
	public void Init()
	{
		RectTransform rectTransform = base.GetComponent<RectTransform>();
		Vector2 anchorWorld;
		Transform pivot = this.bubble ? this.bubble.transform.Find("BubblePivot") : null;
		if (pivot)
		{
			Vector3 pivotViewport = Camera.main.WorldToViewportPoint(pivot.position);
			rectTransform.anchorMin = pivotViewport;
			rectTransform.anchorMax = pivotViewport;
		}
		else
		{
			if (this.character != null)
			{
				// The anchor is 1.5 world units above the sprite's top: position y plus the
				// sprite's half height plus 1.5.
				anchorWorld = new Vector2(this.character.gameObject.transform.position.x, this.character.gameObject.transform.position.y + this.character.sprite.GetComponent<SpriteRenderer>().sprite.bounds.extents.y + 1.5f);
			}
			else
			{
				if (this.bubble == null)
				{
					return;
				}
				if (this.bubble.GetComponent<BoxCollider2D>())
				{
					anchorWorld = new Vector2(this.bubble.gameObject.transform.position.x, this.bubble.gameObject.transform.position.y + this.bubble.GetComponent<BoxCollider2D>().bounds.extents.y + 1.5f);
				}
				else
				{
					anchorWorld = new Vector2(this.bubble.gameObject.transform.position.x, this.bubble.gameObject.transform.position.y);
				}
			}
			Vector2 anchorViewport = Camera.main.WorldToViewportPoint(anchorWorld);
			// If the tip's pixel height plus the anchor's pixel y passes the screen height, the
			// anchor is clamped 97.5 pixels below the top, e.g. (1080 − 97.5) / 1080 ≈ 0.91 on a
			// 1080-pixel screen.
			if ((base.transform.Find("Tip") as RectTransform).rect.size.y + anchorViewport.y * Screen.height > Screen.height)
			{
				anchorViewport = new Vector2(anchorViewport.x, ((float)Screen.height - 97.5f) / Screen.height);
			}
			rectTransform.anchorMin = anchorViewport;
			rectTransform.anchorMax = anchorViewport;
		}
		// Edge measurement runs in a callback given to Utils.WaitFrame, not inline, so it uses the
		// fitter's width and the layout's preferred height read there.
		Utils.WaitFrame(this, () => {
			if (this.textFitter)
			{
				this.textFitter.Init();
				LayoutGroup layoutGroup = this.background.GetComponent<LayoutGroup>();
				Vector2 bgPos = this.background.position;
				float scaleFactor = GameObject.Find("Canvas").GetComponent<RectTransform>().localScale.x;
				float rightEdge = bgPos.x + scaleFactor * (this.textFitter.width / 2f + layoutGroup.padding.right);
				float leftEdge = bgPos.x - scaleFactor * (this.textFitter.width / 2f + layoutGroup.padding.left);
				LayoutElement layoutElement = this.textFitter.GetComponent<LayoutElement>();
				float topEdge = bgPos.y + scaleFactor * (layoutElement.preferredHeight + layoutGroup.padding.top + layoutGroup.padding.bottom);
				float bgScale = Utils.GetScaleFactor(this.background);
				float width = Engine.TM.UI.HUD.Instance.CurrentHUD.root.GetComponent<RectTransform>().rect.width;
				// At 1.34 or narrower (4:3 is about 1.333) no HUD width is reserved on the left
				// edge.
				if ((float)Screen.width / Screen.height <= 1.34f)
				{
					width = 0f;
				}
				if (this.background)
				{
					if (rightEdge > (float)Screen.width / 2 / bgScale * scaleFactor * 0.995f)
					{
						this.background.anchoredPosition += Vector2.left * ((rightEdge - (float)Screen.width / 2 / bgScale * scaleFactor * 0.995f) / scaleFactor);
					}
					// The left limit adds the HUD width and a 0.5% margin; leftEdge minus that
					// limit is negative here, so adding Vector2.left times it moves the background
					// right.
					if (leftEdge < -(float)Screen.width / 2 / bgScale * scaleFactor + width * scaleFactor + Screen.width * scaleFactor * 0.005f)
					{
						this.background.anchoredPosition += Vector2.left * ((leftEdge - (-(float)Screen.width / 2 / bgScale * scaleFactor + width * scaleFactor + Screen.width * scaleFactor * 0.005f)) / scaleFactor);
					}
					float maxTop = (float)Screen.height / 2 / bgScale * scaleFactor * 0.995f;
					if (topEdge > maxTop)
					{
						// Overflow at the top moves the whole bubble down, not just the
						// background, so the tip moves with it.
						rectTransform.anchoredPosition += Vector2.up * ((maxTop - topEdge) / scaleFactor);
					}
				}
			}
		});
	}
}
