/*
 * Clickable pickup that plays a show animation, counts down livingTime and plays its hide
 * animation when time runs out. Clicking it first awards 100 points, notifies the level and the
 * HUD, and removes it once the hide clip has played.
 */
using System;
using Engine.TM.UI;
using UnityEngine;

public class Collectible : MonoBehaviour
{
    public Animator animator;
    [Range(1f, 10f)]
    public float livingTime = 5f;
    private bool _collected;

    private void Start()
    {
        Singleton<SoundManager>.Instance.TryPlaySound("Collectible", 0f);
        animator.Play("MouseShow");
    }

    private void Update()
    {
        // The countdown stops once the pickup is collected or expired, so Timeout runs at most
        // once.
        if (this._collected || this.livingTime < 0f)
        {
            return;
        }
        this.livingTime -= Time.deltaTime;
        if (this.livingTime < 0f)
        {
            this.Timeout();
        }
    }

    private void Timeout()
    {
        animator.Play("MouseHide");
    }

    private void Kill()
    {
        Destroy(base.gameObject);
    }

    public void OnMouseUp()
    {
        if (Time.timeScale == 0f)
        {
            return;
        }
        this._collected = true;
        Singleton<BonusManagerV2>.Instance.VisualizeBonusImmediate(base.gameObject, BonusManagerV2.BonusType.Points, 100, 0);
        Singleton<TMLevel>.Instance.CollectibleCollect();
        Singleton<SoundManager>.Instance.TryPlaySound("CollectibleCollect", 0f);
        HUD.Instance.PopMouse();
        // Disabling the collider blocks a second click during the hide animation.
        base.GetComponent<Collider2D>().enabled = false;
        animator.Play("MouseHide");
        // Destruction is delayed by the MouseHide clip length so the animation can finish first.
        Destroy(base.gameObject, Utils.GetAnimationClipDuration(animator, "MouseHide"));
    }
}
