/*
 * Shows and hides a popup for one achievement. ShowInfoFrame fills the title, description,
 * progress text, fill bar and icon, turns on a mouse-input blocker, plays WindowIn and marks the
 * owning menu as having a frame open. Closing by the back button or Escape plays WindowOut, then
 * deactivates the frame and blocker after a short delay. A completed achievement gets its id added
 * once to the player's hints, and OnAchievementCheck subscribers receive the viewed id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AchievementInfoFrame : MonoBehaviour
{
    public static event Action<string> OnAchievementCheck;
    
    public Text achiTitle;
    public Text achiDescription;
    public Text achiProgress;
    public Image progressBar;
    public Image achiIcon;
    public Button backBtn;
    public ImageSwapper swapper;
    public Animator animator;
    [SerializeField] private GameObject _mouseInputBlocker;
    public AchievementMenu achievementMenu;

    /// <summary>
    /// Seconds between starting WindowOut and deactivating the frame and input blocker.
    /// </summary>
    private float _delay = 0.35f;

    private void Start()
    {
        swapper = GetComponent<ImageSwapper>();
        animator.Play("WindowHidden");
    }

    public void ShowInfoFrame(string achiId, string achiTitle, string achiDescription, int progress, int max)
    {
        this.achiTitle.text = achiTitle;
        // The description is a format string whose {0} receives the localized max value.
        this.achiDescription.text = string.Format(achiDescription, Singleton<LangManager>.Instance[max]);
        achiProgress.text = Singleton<LangManager>.Instance[progress] + " / " + Singleton<LangManager>.Instance[max];
        // The float cast avoids integer division; for example, progress 3 of max 10 fills the bar
        // to 0.3.
        progressBar.fillAmount = (float) progress / max;
        achiIcon.sprite = swapper.SwapAchiIcon(achiId);
        if (!_mouseInputBlocker.activeSelf)
        {
            _mouseInputBlocker.SetActive(true);
        }
        gameObject.SetActive(true);
        animator.Play("WindowIn");
        achievementMenu.isFrameOpen = true;
        if (progress >= max && !PlayerProfile.Data.Hints.Contains(achiId))
        {
            PlayerProfile.Data.Hints.Add(achiId);
        }

        if (OnAchievementCheck != null)
        {
            OnAchievementCheck.Invoke(achiId);
        }
    }

    public void BackButtonHandler()
    {
        // The menu's isFrameOpen flag is cleared 0.1 s later rather than at once, while Hide's own
        // deactivation waits for _delay.
        Utils.DelayedCall(achievementMenu, 0.1f, () => { achievementMenu.isFrameOpen = false; }, false);
        Hide();
    }

    public void Hide()
    {
        animator.Play("WindowOut");
        Utils.DelayedCall(this, _delay, () =>
        {
            gameObject.SetActive(false);
            if (_mouseInputBlocker.activeSelf)
            {
                _mouseInputBlocker.SetActive(false);
            }
        }, false);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonHandler();
        }
    }
}
