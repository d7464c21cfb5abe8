/*
 * Relays each of the four Unity mouse callbacks this object receives to the target GameObject by
 * the same message name; with no target assigned, every callback does nothing.
 */
using UnityEngine;

public class MouseEventToTarget : MonoBehaviour {
    public GameObject target;

    public void OnMouseDown() {
        if (target != null) {
            // DontRequireReceiver keeps the send from raising an error when the target has no
            // matching method.
            target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnMouseUp() {
        if (target != null) {
            target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnMouseEnter() {
        if (target != null) {
            target.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnMouseExit() {
        if (target != null) {
            target.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
        }
    }
}
