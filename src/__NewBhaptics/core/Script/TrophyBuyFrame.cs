/*
 * Popup for buying or viewing one trophy. ShowFrame fills the texts, icon and cost, shows either
 * the locked or the unlocked description, allows buying only when the profile's premium covers the
 * cost, plays "WindowIn" and sets trophyMenu.isFrameOpen. BuyButtonHandler spends the premium,
 * records the trophy, advances "achi_all_trophies", saves, unlocks the source TrophyObject,
 * crossfades to the unlocked description and raises OnBuy. Back or Escape hides the window and
 * clears isFrameOpen 0.1 s later, so the menu's own Escape check does not act on the same press.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrophyBuyFrame : MonoBehaviour
{
    // Text components
    public Text trophyTitle;
    public Text trophyDescription;
    public Text trophyUnlockedDescription;
    public Text trophyCost;

    // Particles
    [SerializeField]
    private ParticleSystem _buyParticles;
    [SerializeField]
    private ScrollRect _scrollRect;
    [SerializeField]
    private CanvasGroup _descriptionGroup;
    [SerializeField]
    private CanvasGroup _scrollGroup;

    //Trophy object components
    public Image trophyIcon;

    //Trophy buy data
    private int _diamondsNeeded;
    private TrophyObject _trophy;
    private string _trophyId;

    //Buttons
    public Button backBtn;
    public Button buyButton;
    public GameObject costInfoPanel;

    private ImageSwapper swapper;
    
    public Animator animator;
    [SerializeField]
    private GameObject _mouseInputBlocker;
    public TrophyMenu trophyMenu;

    private bool _isShowing;
    /// <summary>
    /// Seconds between starting "WindowOut" and deactivating the frame. It is a fixed value, while
    /// the "WindowIn" timing comes from the clip length.
    /// </summary>
    private float _delay = 0.35f;

    public static event System.Action<string> OnBuy;

    private void Awake()
    {
        swapper = GetComponent<ImageSwapper>();
    }

    public void ShowFrame(TrophyObject source, string trophyId, string trophyTitle, string trophyDescription, string trophyDescriptionUnlocked, int cost, bool isUnlocked)
    {
        _trophyId = trophyId;

        this.trophyTitle.text = trophyTitle;
        this.trophyDescription.text = trophyDescription;
        this.trophyUnlockedDescription.text = trophyDescriptionUnlocked;
        this.trophyCost.text = cost.ToString();

        trophyUnlockedDescription.gameObject.SetActive(isUnlocked);
        this.trophyDescription.gameObject.SetActive(!isUnlocked);
        

        // Locked state: the description group and scroll area are transparent and the locked
        // description is opaque. Unlocked state is the reverse. UpdateValue animates from the
        // first state to the second.
        _scrollGroup.alpha = isUnlocked ? 1 : 0;
        _descriptionGroup.alpha = isUnlocked ? 1 : 0;
        this.trophyDescription.color = isUnlocked ?
            new Color(this.trophyDescription.color.r, this.trophyDescription.color.g, this.trophyDescription.color.b, 0) :
            new Color(this.trophyDescription.color.r, this.trophyDescription.color.g, this.trophyDescription.color.b, 1);
        
        
        costInfoPanel.SetActive(!isUnlocked);

        _diamondsNeeded = cost;
        _trophy = source;

        // The icon comes from the sibling ImageSwapper found in Awake, and an id missing from its
        // list yields a null sprite.
        this.trophyIcon.sprite = swapper.SwapAchiIcon(trophyId);


        if (!_mouseInputBlocker.activeSelf)
        {
            _mouseInputBlocker.SetActive(true);
        }

        //check available diamonds
        if (PlayerProfile.Data.premium >= _diamondsNeeded)
        {
            buyButton.interactable = true;
            Outline highlight = buyButton.GetComponentInChildren<Outline>(true);
            if (highlight != null)
            {
                highlight.effectColor = new Color(0, 0, 0, 1);
            }
        }
        else
        {
            Outline highlight = buyButton.GetComponentInChildren<Outline>(true);
            if (highlight != null)
            {
                highlight.effectColor = new Color(0.196f, 0.196f, 0.196f, 1);
            }
            buyButton.interactable = false;
        }

        buyButton.gameObject.SetActive(!isUnlocked);

        this.gameObject.SetActive(true);
        animator.Play("WindowIn");
        _isShowing = true;
        // While _isShowing is true, Update keeps the scroll view pinned to the top for the length
        // of the "WindowIn" clip.
        Utils.DelayedCall(this,
            Utils.GetAnimationClipDuration(animator, "WindowIn"),
            delegate { _isShowing = false; }, true);

        this.trophyMenu.isFrameOpen = true;
    }

    /// <summary>
    /// The premium is deducted and the trophy recorded before the achievement update. The explicit
    /// SaveProfile afterwards persists both even when that update returns early, for example
    /// because "achi_all_trophies" is already completed.
    /// </summary>
    public void BuyButtonHandler()
    {
        //check, just in case..
        if (PlayerProfile.Data.premium >= _diamondsNeeded)
        {
            PlayerProfile.Data.premium -= _diamondsNeeded;
            PlayerProfile.Data.Trophies.Add(_trophyId);

            //Increment achievement whenever player buys trophy
            AchievementManager.Instance.UpdateAchievementProgress("achi_all_trophies", 1, true);
            PlayerProfile.Instance.SaveProfile();

            // UnlockTrophy refreshes the menu's diamond label, so it must come after the
            // deduction.
            _trophy.UnlockTrophy();
            costInfoPanel.SetActive(false);
            buyButton.gameObject.SetActive(false);

            if (_buyParticles)
            {
                _buyParticles.Play();
            }
            Crossfade();
            if(OnBuy != null)
            {
                OnBuy.Invoke(_trophyId);
            }
        }
    }

    public void BackButtonHandler()
    {
        Utils.DelayedCall(trophyMenu, 0.1f, delegate { trophyMenu.isFrameOpen = false; }, false);
        Hide();
    }

    public void Hide()
    {
        animator.Play("WindowOut");

        Utils.DelayedCall(this, _delay, delegate
            {
                this.gameObject.SetActive(false);
                if (_mouseInputBlocker.activeSelf)
                {
                    _mouseInputBlocker.SetActive(false);
                }
            }, false);
    }

    private void Crossfade()
    {
        trophyUnlockedDescription.gameObject.SetActive(true);
        // iTween calls UpdateValue on this GameObject by name with values from 0 to 1 over one
        // second.
        iTween.ValueTo(this.gameObject, iTween.Hash("time", 1f, "from", 0f, "to", 1f, "onupdate", "UpdateValue"));
    }

    /// <summary>
    /// At value 0 this matches the locked look from ShowFrame, and at 1 the unlocked look. At 0.25
    /// the groups are 25% opaque and the old description is 75% opaque.
    /// </summary>
    private void UpdateValue(float value)
    {
        _scrollRect.verticalNormalizedPosition = 1;
        _descriptionGroup.alpha = value;
        _scrollGroup.alpha = value;
        trophyDescription.color = new Color(trophyDescription.color.r, trophyDescription.color.g, trophyDescription.color.b, 1 - value);
    }

    /// <summary>
    /// Update runs only while the frame is active, so Escape closes the popup only after ShowFrame
    /// has opened it.
    /// </summary>
    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonHandler();
        }

        if (_isShowing)
        {
            _scrollRect.verticalNormalizedPosition = 1;
        }
    }
}
