/*
 * Keeps the required Collider2D disabled from Start until TMLevel raises OnTimelineStart, then
 * enables it and removes this component.
 */
using System.Collections;
using UnityEngine;
using PlayerProfileNS;

[RequireComponent(typeof(Collider2D))]
class DisableColliderInShop : MonoBehaviour
{
    Collider2D _myCollider;

    void Start()
    {
        _myCollider = GetComponent<Collider2D>();
        _myCollider.enabled = false;
        TMLevel.OnTimelineStart += TimelineEvent;
    }

    void OnDestroy()
    {
        TMLevel.OnTimelineStart -= TimelineEvent;
    }

    void TimelineEvent(object sender, Hashtable args)
    {
        _myCollider.enabled = true;
        // Destroying the component runs OnDestroy, which unsubscribes the handler from the static
        // event.
        Destroy(this);
    }
}
