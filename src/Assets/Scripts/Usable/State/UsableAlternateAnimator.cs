/*
 * When a gameplay timeline starts, swaps the Usable's animator and first animation for the
 * alternates that match the slot item's id. The subscription lasts from Start to OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

internal class UsableAlternateAnimator : MonoBehaviour{
    public SlotItem slotItem;
    public List<Animator> alternateAnimators = new List<Animator>();
    public List<string> alternateItems = new List<string>();
    public List<StringStringPair> alternateAnimations = new List<StringStringPair>();

    void Start() {
        TMLevel.OnTimelineStart += OnGameStart;
    }

    void OnDestroy() {
        TMLevel.OnTimelineStart -= OnGameStart;
    }

	void OnGameStart(object sender, System.Collections.Hashtable args) {
        if (args["timelineType"] as string != TMLevel.TimelineType.Gameplay.ToString()) {
            return;
        }
		if (!slotItem) {
			return;
		}
        // The three lists are parallel by index; if any is empty or their lengths differ, nothing
        // changes.
        if (alternateAnimators.Count == 0 || alternateItems.Count != alternateAnimators.Count || alternateAnimations.Count != alternateItems.Count) {
            return;
        }
        var itemId = slotItem.itemId;
        if (alternateItems.Contains(itemId)) {
            var usable = GetComponent<Usable>();
            // With items a and b and item id b, index 1 picks the second animator and the second
            // animation.
            var index = alternateItems.IndexOf(itemId);
            usable.animator = alternateAnimators[index];
            usable.animations[0] = alternateAnimations[index];
        }
	}
}
