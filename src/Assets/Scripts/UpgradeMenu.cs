/*
 * Shows a purchase window for one Upgradable at a time and lets the player buy it or close it.
 * Start runs Init, which links every active Upgradable back to this menu and caches the child
 * widgets, then registers the menu with the level and hides it. CallMenu fills the window from the
 * chosen item and shows it, and it greys out the buy button when money is short. Both button
 * handlers end the item's menu session, clear it and call Hide. Hide plays the closing animation
 * and deactivates the object once the clip has run. While the window is open, every Upgradable's
 * collider is off, so clicks cannot open a second menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeMenu : MonoBehaviour
{
    public bool isVisible;
    /// <summary>
    /// Set by Show and cleared by a purchase, so a purchase plays only its own sound and skips the
    /// hide sound.
    /// </summary>
    private bool playHideSound;

    public Engine.TM.UI.HUD hud;

    /// <summary>
    /// Input blocker kept active while the window is open; OnDisable also turns it off, so
    /// deactivating the menu by any path releases it.
    /// </summary>
    [SerializeField]
    private GameObject _mouseInputBlocker;

    private Text _header;
    private Text _description;
    private Text _cost;
    private Image _image;
    private Button _upgradeBtn;
    private Button _exitBtn;

    private Animator _animatorContoller;

    private TMPlayerData _profileData;

    //currently upgraded menu
    private Upgradable _currentUpgradable;


    /// <summary>
    /// Child paths are fixed, so renaming or moving any of these widgets makes the matching lookup
    /// fail here.
    /// </summary>
    private void Init()
    {
        // FindObjectsOfType returns only active objects, so an Upgradable that is inactive at this
        // moment gets no reference to this menu.
        Upgradable[] list = FindObjectsOfType(typeof(Upgradable)) as Upgradable[];
        foreach (Upgradable u in list)
        {
            u.upgradeMenu = this;
        }

        gameObject.SetActive(false);
        _upgradeBtn = transform.Find("UpgradeBtn").GetComponent<Button>();
        _exitBtn = transform.Find("UpgradeExit").GetComponent<Button>();
        _header = transform.Find("DescLayout/UpgradeName").GetComponent<Text>();
        _description = transform.Find("DescLayout/UpgradeDesc").GetComponent<Text>();
        _cost = transform.Find("Mask/CostPanel/UpgradeCost").GetComponent<Text>();
        _image = transform.Find("Mask/UpgradeImage").GetComponent<Image>();

        _animatorContoller = GetComponent<Animator>();

        _profileData = (TMPlayerData)PlayerProfile.Data;
    }

    public void CallMenu(Upgradable u)
    {
        // The menu opens only during the Intro timeline; calls at any other time are ignored.
        if (Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Intro) return;

        _currentUpgradable = u;


        //set values
        _header.text = _currentUpgradable.GetName();
        _description.text = _currentUpgradable.GetDescription();
        _cost.text = _currentUpgradable.GetCost().ToString();
        Singleton<IconManager>.Instance.LoadSprite(_image, "Upgrades/" + _currentUpgradable.GetSpriteName());

        Outline outline = _upgradeBtn.transform.Find("Text").GetComponent<Outline>();

        //if user can't afford change cost color
        if (_profileData.money < _currentUpgradable.GetCost())
        {
            if (outline != null)
            {
                outline.effectColor = new Color(0.196f, 0.196f, 0.196f, 1f);
            }
            _upgradeBtn.interactable = false;
        }
        else
        {
            if (outline != null)
            {
                outline.effectColor = new Color(0, 0, 0, 1f);
            }
            _upgradeBtn.interactable = true;
        }

        isVisible = true;

        // Blocker is switched on before Show so that clicks behind the window are caught from the
        // first frame.
        if (!_mouseInputBlocker.activeSelf)
        {
            _mouseInputBlocker.SetActive(true);
        }

        _animatorContoller.Play("WindowOut");

        Show();
    }
    void Start()
    {
        Init();

        Singleton<TMLevel>.Instance.upgradeMenu = this;

        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        _mouseInputBlocker.SetActive(false);
    }

    private void Show()
    {
        playHideSound = true;
        Singleton<SoundManager>.Instance.TryPlaySound("UpgradeMenuShow", 0f);

        gameObject.SetActive(true);

        // Colliders stay off until Hide's delayed callback turns them back on.
        foreach (Upgradable u in Singleton<TMLevel>.Instance.listOfUpgradables)
        {
            u.GetComponent<BoxCollider2D>().enabled = false;
        }

        _animatorContoller.Play("WindowPopIn");
    }

    private void Hide()
    {
        if (playHideSound) Singleton<SoundManager>.Instance.TryPlaySound("UpgradeMenuHide", 0f);

        if (_mouseInputBlocker.activeSelf)
        {
            _mouseInputBlocker.SetActive(false);
        }

        // Cleared before the closing animation starts, so Escape pressed while the window closes
        // does not call ExitBtnHandler again.
        isVisible = false;

        _animatorContoller.Play("WindowPopOut");

        // Deactivation waits for the length of the WindowPopOut clip, so the animation can finish
        // before the object and its colliders change state.
        Utils.DelayedCall(this, Utils.GetAnimationClipDuration(_animatorContoller, "WindowPopOut"), () =>
        {
            gameObject.SetActive(false);

            foreach (Upgradable u in Singleton<TMLevel>.Instance.listOfUpgradables)
            {
                u.GetComponent<BoxCollider2D>().enabled = true;
            }
        }, false);
    }

    public void UpgradeBtnHandler()
    {
        // Escape or any other caller cannot buy while the button is disabled for lack of money.
        if (!_upgradeBtn.interactable) return;

        playHideSound = false;
        Singleton<SoundManager>.Instance.TryPlaySound("OnItemChoose", 0f);

        //withdraw money
        _profileData.money -= _currentUpgradable.GetCost();
        hud.MoneyAmount = _profileData.money;
        _currentUpgradable.Upgrade();
        _currentUpgradable.OnMenuEnd();

        _currentUpgradable = null;


        // Adds one step of achievement progress for each purchase.
        Singleton<AchievementManager>.Instance.UpdateAchievementProgress("achi_all_upgrades", 1);

        // Profile is saved after both the money change and Upgrade have run, so the saved state
        // includes the purchase.
        Singleton<PlayerProfile>.Instance.SaveProfile();

        Hide();
    }

    public void ExitBtnHandler()
    {
        _currentUpgradable.OnMenuEnd();
        _currentUpgradable = null;

        Hide();
    }

    void Update()
    {
        // Escape acts only while isVisible is set, which runs from CallMenu until the start of
        // Hide.
        if (Input.GetKeyDown(KeyCode.Escape) && isVisible)
        {
            ExitBtnHandler();
        }
    }
}
