/*
 * Shows one speech bubble at a time above a character, built from a prefab under the scene's
 * Canvas and tracked in _currentBubble. Each Add method first removes any existing bubble at once,
 * then fills in text or images, links the bubble back to this component and its Character, and
 * calls Init. The pop-in animation plays only when no bubble was replaced, so swapping bubbles
 * looks instant. Bubbles close either immediately, after a delay, or by shrinking to zero, after
 * which iTween calls DestroyBubble here. A timeline-start event closes the current bubble with
 * animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bubble : MonoBehaviour
{
	private BubbleSpeechPrefab _currentBubble;

	public enum BubbleType
	{
		Text,
		Image,
		Group
	}

	void Start()
	{
		// Unsubscribed in OnDestroy so the static event keeps no reference to a destroyed
		// component.
		TMLevel.OnTimelineStart += ClearBubbleOnTimeLineEnd;
	}

	void OnDestroy()
	{
		TMLevel.OnTimelineStart -= ClearBubbleOnTimeLineEnd;
	}

	/// <summary>
	/// Errors are logged, not rethrown, so one failure does not break the other timeline listeners.
	/// </summary>
	void ClearBubbleOnTimeLineEnd(object sender, Hashtable args)
	{
		try
		{
			TryDestroyCurrentBubble(true);
		}
		catch (System.Exception e)
		{
			Debug.LogError(e.Message + e.StackTrace);
		}
	}

	public BubbleSpeechPrefab AddTextBubble(string text)
	{
		// TryDestroyCurrentBubble returns true when it removed a bubble, so with a bubble already
		// showing, animate is false and the new one appears without scaling in.
		bool animate = !TryDestroyCurrentBubble();
		var bubbleGo = CreatePrefab("BubbleSpeechText");
		var bubble = bubbleGo.GetComponent<BubbleSpeechPrefab>();
		bubble.name = "TextBubble_" + gameObject.name;
		var textElement = bubble.text;
		textElement.text = text;
		bubble.type = BubbleType.Text;
		bubble.character = GetComponent<Character>();
		bubble.bubble = this;
		bubble.transform.localScale = Vector3.one;
		bubble.Init();
		_currentBubble = bubble;
		if (animate)
			AnimateSpawn(bubble.gameObject);
		Singleton<SoundManager>.Instance.TryPlaySound("speechBubble");
		return bubble;
	}

	public BubbleSpeechPrefab AddChoiceBubble(string text)
	{
		bool animate = !TryDestroyCurrentBubble();
		var bubbleGo = CreatePrefab("BubbleSpeechChoice");
		var bubble = bubbleGo.GetComponent<BubbleSpeechPrefab>();
		bubble.name = "TextBubble_" + gameObject.name;
		var textElement = bubble.GetComponentInChildren<UnityEngine.UI.Text>();
		textElement.text = text;
		bubble.type = BubbleType.Text;
		bubble.character = GetComponent<Character>();
		bubble.bubble = this;
		bubble.transform.localScale = new Vector3(1, 1, 1);
		bubble.Init();
		_currentBubble = bubble;
		if (animate)
			AnimateSpawn(bubble.gameObject);
		Singleton<SoundManager>.Instance.TryPlaySound("speechBubble");
		return bubble;
	}

	public BubbleSpeechPrefab AddImageBubble(string img)
	{
		return AddGroupBubble(new List<string>() { img });
	}

	public BubbleSpeechPrefab AddGroupBubble(List<string> imageIds)
	{
		bool animate = !TryDestroyCurrentBubble();
		var bubbleGo = CreatePrefab("BubbleSpeechGroup");
		var bubble = bubbleGo.GetComponent<BubbleSpeechPrefab>();
		bubble.name = "GroupBubble_" + gameObject.name;
		var layout = bubble.GetComponent<UnityEngine.UI.GridLayoutGroup>();
		// One image keeps the prefab's layout, two sit side by side in two columns, and three or
		// more (or zero) are wrapped into two rows.
		switch (imageIds.Count)
		{
			case 1:
				// do nothing
				break;
			case 2:
				layout.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
				layout.constraintCount = 2;
				break;
			default:
				layout.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedRowCount;
				layout.constraintCount = 2;
				break;
		}
		foreach (var item in imageIds)
		{
			GameObject imageGo = new GameObject();
			UnityEngine.UI.Image img = imageGo.AddComponent<UnityEngine.UI.Image>();
			img.preserveAspect = true;
			Singleton<IconManager>.Instance.LoadSprite(img, item);
			imageGo.transform.SetParent(layout.transform, false);
		}
		bubble.type = BubbleType.Group;
		bubble.character = GetComponent<Character>();
		bubble.bubble = this;
		bubble.transform.localScale = new Vector3(1, 1, 1);
		bubble.Init();
		if (animate)
			AnimateSpawn(bubble.gameObject);
		// Unlike the text bubbles, this is set after AnimateSpawn and plays no sound.
		_currentBubble = bubble;
		return bubble;
	}

	public bool TryDestroyCurrentBubble(bool animate = false)
	{
		// False tells the Add methods that nothing was replaced.
		if (_currentBubble == null) return false;

		if (animate)
		{
			AnimateClose(_currentBubble.gameObject);
		}
		else
		{
			DestroyImmediate(_currentBubble.gameObject);
		}
		_currentBubble = null;
		return true;
	}

	public bool TryDestroyBubbleDelayed(float delay = 0.0f, bool animate = false)
	{
		if (_currentBubble == null) return false;

		// The bubble is captured now because _currentBubble may point to a newer bubble by the
		// time the delay ends.
		var bubbleToDestroy = _currentBubble;
		Utils.DelayedCall(this, delay, () =>
					{
						try
						{
							if (bubbleToDestroy != null)
							if (animate)
							{
								AnimateClose(bubbleToDestroy.gameObject);
							}
							else
							{
								DestroyImmediate(bubbleToDestroy.gameObject);
							}
						}
						catch (System.Exception e)
						{
							Debug.LogError(e.Message + e.StackTrace);
						}
						// Clears the field only if no other bubble was added during the delay, so
						// a newer bubble stays tracked.
						if (_currentBubble == bubbleToDestroy)
							_currentBubble = null;
					});

		return true;
	}

	GameObject CreatePrefab(string bubbleType)
	{
		var obj = (GameObject)Instantiate(Resources.Load("Prefabs/BubbleSpeech/" + bubbleType, typeof(GameObject)));
		// Setting it as last sibling draws the bubble above the other Canvas children, and zero
		// offsets stretch it to its anchors.
		obj.transform.SetParent(GameObject.Find("Canvas").transform);
		obj.transform.SetAsLastSibling();
		obj.GetComponent<RectTransform>().offsetMin = Vector2.zero;
		obj.GetComponent<RectTransform>().offsetMax = Vector2.zero;
		obj.name = bubbleType;
		return obj;
	}

	string TextSpliter(string text, out int approxLines)
	{
		approxLines = 0;
		return text;
	}

	public void AnimateSpawn(GameObject bubble)
	{
		float time = 0.3f;
		iTween.ScaleFrom(bubble, iTween.Hash("scale", Vector3.zero, "time", time, "easetype", iTween.EaseType.easeOutBack));
	}

	public void AnimateClose(GameObject bubble)
	{
		float time = 0.3f;
		// After 0.3 seconds iTween calls DestroyBubble by name on this GameObject, passing the
		// bubble, so that method must keep its name and parameter.
		iTween.ScaleTo(bubble, iTween.Hash("scale", Vector3.zero, "time", time, "easetype", iTween.EaseType.easeInBack, "oncomplete", "DestroyBubble", "oncompleteparams", bubble, "oncompletetarget", gameObject));
	}

	public void DestroyBubble(GameObject bubble)
	{
		DestroyImmediate(bubble);
	}

	public BubbleSpeechPrefab GetCurrentBubble()
	{
		return _currentBubble;
	}
}
