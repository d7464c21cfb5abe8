/*
 * Bonus pickup that appears with a sound and animation and can't be clicked at first.
 * EnableCollider turns on clicks and spawns a hint arrow. A click awards 100 points, completes the
 * ActionFakeMouse in the scene and destroys the pickup.
 */
using UnityEngine;

public class FakeCollectible : MonoBehaviour
{
    public Animator animator;

    private void OnEnable()
    {
        Singleton<SoundManager>.Instance.TryPlaySound("Collectible");
        animator.Play("MouseShow");
        GetComponent<Collider2D>().enabled = false;
    }

    public void EnableCollider()
    {
        GetComponent<Collider2D>().enabled = true;
        Singleton<TMHintManager>.Instance.SpawnHintArrow("FakeCollectible");
    }

    public void OnMouseUp()
    {
        // Clicks are ignored while the game is paused, for example while a tutorial pop-up holds
        // the time scale at 0.
        if(Time.timeScale == 0)
        {
            return;
        }
        Singleton<BonusManagerV2>.Instance.VisualizeBonus(gameObject, BonusManagerV2.BonusType.Points, 100);
        Singleton<SoundManager>.Instance.TryPlaySound("CollectibleCollect");
        FindObjectOfType<ActionFakeMouse>().OnComplete();
        Destroy(gameObject);
    }
}
