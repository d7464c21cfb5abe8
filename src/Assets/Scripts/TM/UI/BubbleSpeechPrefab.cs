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

	public void Init()
	{
		RectTransform component = base.GetComponent<RectTransform>();
		Vector2 vector;
		Transform transforms = this.bubble ? this.bubble.transform.Find("BubblePivot") : null;
		if (transforms)
		{
			Vector3 vector3 = Camera.main.WorldToViewportPoint(transforms.position);
			component.anchorMin = vector3;
			component.anchorMax = vector3;
		}
		else
		{
			if (this.character != null)
			{
				vector = new Vector2(this.character.gameObject.transform.position.x, this.character.gameObject.transform.position.y + this.character.sprite.GetComponent<SpriteRenderer>().sprite.bounds.extents.y + 1.5f);
			}
			else
			{
				if (this.bubble == null)
				{
					return;
				}
				if (this.bubble.GetComponent<BoxCollider2D>())
				{
					vector = new Vector2(this.bubble.gameObject.transform.position.x, this.bubble.gameObject.transform.position.y + this.bubble.GetComponent<BoxCollider2D>().bounds.extents.y + 1.5f);
				}
				else
				{
					vector = new Vector2(this.bubble.gameObject.transform.position.x, this.bubble.gameObject.transform.position.y);
				}
			}
			Vector2 vector1 = Camera.main.WorldToViewportPoint(vector);
			if ((base.transform.Find("Tip") as RectTransform).rect.size.y + vector1.y * (float)Screen.height > (float)Screen.height)
			{
				vector1 = new Vector2(vector1.x, (float)((float)Screen.height - 97.5f) / (float)Screen.height);
			}
			component.anchorMin = vector1;
			component.anchorMax = vector1;
		}
		Utils.WaitFrame(this, () => {
			if (this.textFitter)
			{
				this.textFitter.Init();
				LayoutGroup layoutGroup = this.background.GetComponent<LayoutGroup>();
				Vector2 vector2 = this.background.position;
				float scaleFactor = GameObject.Find("Canvas").GetComponent<RectTransform>().localScale.x;
				float single = vector2.x + scaleFactor * (this.textFitter.width / 2f + (float)layoutGroup.padding.right);
				float single1 = vector2.x - scaleFactor * (this.textFitter.width / 2f + (float)layoutGroup.padding.left);
				LayoutElement layoutElement = this.textFitter.GetComponent<LayoutElement>();
				float scaleFactor1 = vector2.y + scaleFactor * (layoutElement.preferredHeight + (float)layoutGroup.padding.top + (float)layoutGroup.padding.bottom);
				float single2 = Utils.GetScaleFactor(this.background);
				float width = Engine.TM.UI.HUD.Instance.CurrentHUD.root.GetComponent<RectTransform>().rect.width;
				if ((float)Screen.width / (float)Screen.height <= 1.34f)
				{
					width = 0f;
				}
				if (this.background)
				{
					if (single > (float)Screen.width / 2 / single2 * scaleFactor * 0.995f)
					{
						this.background.anchoredPosition += Vector2.left * ((single - (float)Screen.width / 2 / single2 * scaleFactor * 0.995f) / scaleFactor);
					}
					if (single1 < -(float)Screen.width / 2 / single2 * scaleFactor + width * scaleFactor + (float)Screen.width * scaleFactor * 0.005f)
					{
						this.background.anchoredPosition += Vector2.left * ((single1 - (-(float)Screen.width / 2 / single2 * scaleFactor + width * scaleFactor + (float)Screen.width * scaleFactor * 0.005f)) / scaleFactor);
					}
					float width1 = (float)Screen.height / 2 / single2 * scaleFactor * 0.995f;
					if (scaleFactor1 > width1)
					{
						component.anchoredPosition += Vector2.up * ((width1 - scaleFactor1) / scaleFactor);
					}
				}
			}
		});
	}
}
