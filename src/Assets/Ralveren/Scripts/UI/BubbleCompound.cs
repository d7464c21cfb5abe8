/*
 * Shows a compound-item bubble: CallBubble builds one from a prefab under Canvas and makes it the
 * static Instance; AddItem and AddFinalItem swap sprites after their animation clips finish, and
 * DestroyBubble plays a hide clip before clearing Instance and destroying the object. Any timeline
 * start destroys the bubble.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BubbleCompound : MonoBehaviour {

	public Image mainItem;
	public Image addedItem;
	public Image plus;
	public Animator animator;

	/// <summary>
	/// Holds the most recently created bubble; DestroyBubble sets it back to null when its hide
	/// clip ends.
	/// </summary>
	public static BubbleCompound Instance;

	RectTransform _rectTransform;
	Character _character;

	void Start()
	{
		TMLevel.OnTimelineStart += TimeLineChangeHandler;
	}

	void OnDestroy()
	{
		TMLevel.OnTimelineStart -= TimeLineChangeHandler;
	}

	void TimeLineChangeHandler(object sender, Hashtable args)
	{
		DestroyBubble();
	}

	public static BubbleCompound CallBubble(Character c, string item, string group = "")
	{
		GameObject bubble = Instantiate(Resources.Load<GameObject>("Prefabs/BubbleSpeech/BubbleCompound"));
		bubble.transform.SetParent(GameObject.Find("Canvas").transform);
		bubble.transform.localScale = Vector3.one;
		BubbleCompound bc = bubble.GetComponent<BubbleCompound>();
		bc.Init(c, item, group);
		Instance = bc;
		return bc;
	}

	void Init(Character c, string item, string group)
	{
		_character = c;
		_rectTransform = GetComponent<RectTransform>();

		// With the default empty group, the lookup name is just _Compound.
		GameObject go = GameObject.Find(group + "_Compound");
		if (go)
		{
			// Equal min and max anchors pin the bubble to one viewport point, the anchor object's
			// position.
			_rectTransform.anchorMax = Camera.main.WorldToViewportPoint(go.transform.position);
			_rectTransform.anchorMin = Camera.main.WorldToViewportPoint(go.transform.position);
			_rectTransform.anchoredPosition = Camera.main.WorldToViewportPoint(go.transform.position);
		}
		else
		{
			// Without an anchor object, the bubble goes 3 world units above the character.
			_rectTransform.anchorMax = Camera.main.WorldToViewportPoint(new Vector3(_character.transform.position.x, _character.transform.position.y + 3, _character.transform.position.z));
			_rectTransform.anchorMin = Camera.main.WorldToViewportPoint(new Vector3(_character.transform.position.x, _character.transform.position.y + 3, _character.transform.position.z));
			_rectTransform.anchoredPosition = Camera.main.WorldToViewportPoint(new Vector3(_character.transform.position.x, _character.transform.position.y + 3, _character.transform.position.z));
		}


		// The main icon is loaded with an underscore appended to the item key.
		Singleton<IconManager>.Instance.LoadSprite(mainItem, item + "_");

		animator.Play("CompoundBubbleShow");




	}

	public void AddItem(string item, string newItem)
	{
		Singleton<IconManager>.Instance.LoadSprite(addedItem, item);
		animator.Play("CompoundBubbleAddItem");

		// The main icon switches to the new item only after the add animation has played.
		Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, "CompoundBubbleAddItem"), delegate()
		{
			Singleton<IconManager>.Instance.LoadSprite(mainItem, newItem);
		});
	}

	public void AddFinalItem(string item, string newItem, bool moveItem)
	{
		addedItem.color = Color.white;
		Singleton<IconManager>.Instance.LoadSprite(addedItem, item);
		animator.Play("CompoundBubbleFinalize");

		Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, "CompoundBubbleFinalize"), delegate()
		{
			DestroyBubble();
			// The item image is launched toward the inventory only after the bubble's hide starts,
			// and only when moveItem is true.
			if (moveItem)
				MoveToInventory(newItem);
		});
	}

	void MoveToInventory(string newItem)
	{
		GameObject go = Instantiate(Resources.Load("Prefabs/UsableUI/MovingImage", typeof(GameObject))) as GameObject;
		// The image starts from the plus sign and receives the inventory capacity.
		go.GetComponent<ImageMover>().Launch(plus.gameObject, newItem, _character.GetComponent<Inventory>().GetCapacity());
	}

	public void DestroyBubble()
	{
		addedItem.sprite = null;
		animator.Play("CompoundBubbleHide");

		Utils.DelayedCall(this, Utils.GetAnimationClipDuration(animator, "CompoundBubbleHide"), delegate()
		{
			Instance = null;
			Destroy(gameObject);
		});

	}

}
