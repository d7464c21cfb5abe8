/*
 * Shows one popup at a time, either a new-product notice or an achievement, and queues requests
 * that arrive while one is showing. Pop shows a popup and schedules CheckQueue after showTime plus
 * delay. CheckQueue either clears isBusy or plays a snapshot of the queue through the Enumerate
 * coroutine, which calls CheckQueue again at the end. isBusy stays true until a check finds the
 * queue empty, so requests made during a batch join the next batch instead of interrupting.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class PopupFrame : Singleton<PopupFrame>
{
    public Animator animator;
    public Text title;
    public Text descriptoion;
    public Image icon;
    public ImageSwapper swapper;
    bool isBusy;
    List<string> popupQueue = new List<string>();
    float showTime = 3, delay = 0.6f;
    [SerializeField]
    float _achievementScale = 1;
    [SerializeField]
    float _imageScale = 1;

    public void Pop(string popId)
    {
        if (isBusy)
        {
            popupQueue.Add(popId);
            return;
        }
        isBusy = true;
        ShowOnce(popId);
        Utils.DelayedCall(this, showTime + delay, () => { CheckQueue(); }, true);
    }

    void ShowOnce(string popId)
    {
        // Whether an achievement sprite named after the id exists decides the branch. With none,
        // popId is treated as an item id for the product texts and icon.
        Sprite sprite = Resources.Load<Sprite>("Prefabs/Achievements/" + popId);
        if (sprite == null)
        {
            title.text = Singleton<LangManager>.Instance["popUp_newProduct"];
            descriptoion.text = string.Format(Singleton<LangManager>.Instance["popUp_newProductUnlocked"],
                Singleton<LangManager>.Instance["itemName_" + popId]);
            Singleton<IconManager>.Instance.LoadSprite(icon, popId);
            Singleton<SoundManager>.Instance.TryPlaySound("NewItemPopUp");
            icon.rectTransform.localScale = Vector3.one * _imageScale;
        }
        else
        {

            title.text = Singleton<LangManager>.Instance[popId + "_title"];
            descriptoion.text = String.Format(Singleton<LangManager>.Instance[popId + "_description"], Singleton<AchievementManager>.Instance.achievements[popId].Value);
            icon.sprite = sprite;
            Singleton<SoundManager>.Instance.TryPlaySound("AchievementPopUp");
            var ps = GetComponentInChildren<ParticleSystem>();
            if (ps)
            {
                // When timeScale is zero, scaled-time particles would not advance, so a helper
                // fires them instead if the particle object has one.
                if (Time.timeScale > 0)
                    ps.Play();
                else
                {
                    var anim = ps.GetComponent<AnimateParticlesWithoutTimeScale>();
                    if (anim)
                        anim.FireParticles();
                }
                    
            }
            icon.rectTransform.localScale = Vector3.one * _achievementScale;
        }
        animator.Play("AchiPopupPop");
    }

    void HandleQueue()
    {
        // Copying and then clearing means Pop calls made during the run fill a fresh queue for the
        // next check.
        var list = new List<string>(popupQueue);
        popupQueue.Clear();
        StartCoroutine(Enumerate(list, showTime, delay));
    }

    void CheckQueue()
    {
        if (popupQueue.Count > 0)
            HandleQueue();
        else
            isBusy = false;
    }

    /// <summary>
    /// Each entry is cast to string, so the list must hold only strings.
    /// </summary>
    public IEnumerator Enumerate(System.Collections.IEnumerable list, float showTime, float delay)
    {
        float fulldelay = showTime + delay;
        foreach (var popup in list)
        {
            ShowOnce((string)popup);
            yield return new WaitForSecondsRealtime(fulldelay);
        }
        CheckQueue();
    }
}
