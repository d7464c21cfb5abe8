/*
 * Drives an in-game side menu that lists the alternative items for one slot category and swaps the
 * chosen one into the slot. CallChoice fills six fixed button slots from the item sheet rows of
 * that category, marking each available or locked by comparing the scene's serve count with the
 * row's requirement, then plays the show animations. ChoiceHandler reads the clicked slot index
 * back from the button name and either passes the stored row data to the menu manager or opens an
 * upgrade bubble. Closing hides the info panel, then the frame, and destroys the GameObject, so
 * each instance serves one selection.
 */
#region Usings
using System.Collections.Generic;
using System.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Engine.TM.UI;
using Object = UnityEngine.Object;
#endregion

public class MenuChoiceMenu : MonoBehaviour
{
    public Text headerText;
    public SlotItem changable;
    public GameObject bubble;
    public Text bubbleTitle;
    public Text bubbleDesc;
    public Animator animator;




    /// <summary>
    /// Read only by Initialize, which copies it into the bubble animator's isRightSide flag, so set
    /// it before Initialize runs.
    /// </summary>
    public bool IsRightSide
    {
        get { return _isRightSide; }
        set { _isRightSide = value; }
    }

    /// <summary>
    /// Four shared legend entries in the fixed order Burn, Spill, Tip, Quick, as indexed by
    /// CallChoice and LoadLangTranslations.
    /// </summary>
    public List<GameObject> bonusList;
    public Text legendHeader;

    private Sprite _defaultSprite;
    private ParticleSystem _starBurstParticles;
    private bool _infoShown;
    /// <summary>
    /// Clip lengths cached by Initialize; ShowMenu and HideMenu wait these times before playing the
    /// next animation.
    /// </summary>
    private float _infoHideTime;
    private float _frameShowTime;
    private bool _isRightSide;

    /// <summary>
    /// Parallel per-slot lists indexed 0 to 5; ChoiceHandler expects button i's name to end in the
    /// digit i+1.
    /// </summary>
    public List<GameObject> choiceButtons = new List<GameObject>();
    public List<Image> choiceImages = new List<Image>();
    public List<Image> selectedImages = new List<Image>();
    public List<Image> lockedImages = new List<Image>();
    public List<Image> unlockedImages = new List<Image>();
    public List<GameObject> grids = new List<GameObject>();
    public List<GameObject> bars = new List<GameObject>();
    public List<Text> nameLabels = new List<Text>();

    /// <summary>
    /// Row data captured by CallChoice, one entry per shown slot in sheet order, and passed to the
    /// menu manager when a slot is picked.
    /// </summary>
    private List<string> _choices = new List<string>(); //items
    private List<string> _slots = new List<string>();
    private List<string> _disable = new List<string>();
    private List<string> _linkedSlots = new List<string>();
    private List<string> _linkedItems = new List<string>();

    /// <summary>
    /// Sized for six slots; _progress and _requirement are written only for locked slots, so
    /// entries for available slots keep earlier values.
    /// </summary>
    private bool[] _isItemAvailable = new bool[6];
    private int[] _progress = new int[6];
    private int[] _requirement = new int[6];

    /// <summary>
    /// One-based slot number, as text, of the row matching the current item; CallChoice does not
    /// clear it, so with no match it keeps an earlier value, and with several matches the last one
    /// wins.
    /// </summary>
    private string _currentSelected = string.Empty;

    /// <summary>
    /// Resets the lists and legend, then walks every item sheet row whose #category equals the
    /// slot's category; i advances only on matching rows, so matches fill slots from 0 upward in
    /// sheet order.
    /// </summary>
    public void CallChoice(SlotItem targetChangable)
    {
        var data = PlayerProfile.Data as TMPlayerData;

        SoundManager.Instance.TryPlaySound("OnSideMenuShow");
        changable = targetChangable;
        var i = 0;
        // Only the first locked row shows a progress bar; each later locked row shows a padlock
        // instead.
        var lockedBeforeThisOne = false;
        headerText.text = LangManager.Instance["itemCategory_" + targetChangable.category];
        _choices.Clear();
        _slots.Clear();
        _disable.Clear();
        _linkedSlots.Clear();
        _linkedItems.Clear();
        LoadLangTranslations();
        bonusList[0].SetActive(false);
        bonusList[1].SetActive(false);
        bonusList[2].SetActive(false);
        bonusList[3].SetActive(false);

        // The code relies on a category having at most six rows, since the slot lists and arrays
        // hold six entries.
        foreach (DataRow row in ItemSheet.Instance.itemSheet.dt.Rows)
        {
            if (row["#category"].ToString() == targetChangable.category)
            {
                choiceImages[i].enabled = true;

                if (row["#displayicon"].ToString() != string.Empty)
                {
                    IconManager.Instance.LoadSprite(choiceImages[i], row["#displayicon"].ToString());
                }
                else
                {
                    // Without a display icon, the sprite name is the item name with spaces turned
                    // into underscores and any "_disabled" removed.
                    IconManager.Instance.LoadSprite(choiceImages[i], row["#items"].ToString().Replace(' ', '_').Replace("_disabled", string.Empty));
                }

                _choices.Add(row["#items"].ToString().Replace(' ', '_'));
                _slots.Add(row["#slots"].ToString());
                _disable.Add(row["#disabled"].ToString());
                _linkedSlots.Add(row["#linkedslot"].ToString());
                _linkedItems.Add(row["#linkeditem"].ToString());
                choiceButtons[i].SetActive(true);

                // A slot is available once the scene's serve count for the category reaches
                // #requirement; with 7 served and a requirement of 10 the icon is drawn at half
                // alpha and the slot stores 7 and 10.
                if (data[TMLevel.Instance.sceneNo].GetServeCount(targetChangable.category) >= row["#requirement"].ToString().ToInt())
                {
                    _isItemAvailable[i] = true;
                    choiceImages[i].color = Color.white;
                }
                else
                {
                    _isItemAvailable[i] = false;
                    choiceImages[i].color = new Color(1, 1, 1, 0.5f);
                    _progress[i] = data[TMLevel.Instance.sceneNo].GetServeCount(targetChangable.category);
                    _requirement[i] = row["#requirement"].ToString().ToInt();
                }

                nameLabels[i].text = LangManager.Instance["itemName_" + row["#id"]];

                // Bonus tags are matched by substring, so one string can enable several legends; a
                // shared bonusList entry turns on when any row carries its tag and stays on for
                // the rest of the call.
                var bonuses = row["#bonus"].ToString();

                //Burn
                var burnLegend = grids[i].transform.FindChildIncludingDeactivated("Burn").gameObject;
                if (bonuses.Contains("Burn"))
                {
                    burnLegend.SetActive(true);
                    if (bonusList[0].activeInHierarchy == false)
                    {
                        bonusList[0].SetActive(true);
                    }
                }
                else
                {
                    burnLegend.SetActive(false);
                }

                //Spill
                var spillLegend = grids[i].transform.FindChildIncludingDeactivated("Spill").gameObject;
                if (bonuses.Contains("Spill"))
                {
                    spillLegend.SetActive(true);
                    if (bonusList[1].activeInHierarchy == false)
                    {
                        bonusList[1].SetActive(true);
                    }
                }
                else
                {
                    spillLegend.SetActive(false);
                }

                //Tip
                var tipLegend = grids[i].transform.FindChildIncludingDeactivated("Tip").gameObject;
                if (bonuses.Contains("Tip"))
                {
                    tipLegend.SetActive(true);
                    if (bonusList[2].activeInHierarchy == false)
                    {
                        bonusList[2].SetActive(true);
                    }
                }
                else
                {
                    tipLegend.SetActive(false);
                }

                //Quick
                var quickLegend = grids[i].transform.FindChildIncludingDeactivated("Quick").gameObject;
                if (bonuses.Contains("Quick"))
                {
                    quickLegend.SetActive(true);
                    if (bonusList[3].activeInHierarchy == false)
                    {
                        bonusList[3].SetActive(true);
                    }
                }
                else
                {
                    quickLegend.SetActive(false);
                }


                if (_isItemAvailable[i] == false)           
                {
                    if (!lockedBeforeThisOne)
                    {
                        lockedBeforeThisOne = true;
                        unlockedImages[i].gameObject.SetActive(true);
                        lockedImages[i].gameObject.SetActive(false);
                        bars[i].SetActive(true);
                        // The bar's x scale is the fraction reached, for example 3 of 12 served
                        // gives 0.25.
                        bars[i].transform.FindChildIncludingDeactivated("Progress").localScale = new Vector3(_progress[i]/(float) _requirement[i], 1, 1);
                    }
                    else
                    {
                        bars[i].SetActive(false);
                        unlockedImages[i].gameObject.SetActive(false);
                        lockedImages[i].gameObject.SetActive(true);
                    }

                }
                else                
                {
                    bars[i].SetActive(false);
                    unlockedImages[i].gameObject.SetActive(false);
                    lockedImages[i].gameObject.SetActive(false);
                }

                // With a main group item, forceEquals demands an exact id match and otherwise the
                // row id only has to contain that item's id; without one, the slot's own itemId
                // must match exactly.
                if (changable.mainGroupItem)
                {
                    if (changable.forceEquals)
                    {
                        if (_choices[i].Equals(changable.mainGroupItem.itemId))
                        {
                            _currentSelected = (i + 1).ToString();
                            selectedImages[i].enabled = true;
                        }
                        else
                        {
                            selectedImages[i].enabled = false;
                        }
                    }
                    else if (_choices[i].Contains(changable.mainGroupItem.itemId))
                    {
                        _currentSelected = (i + 1).ToString();
                        selectedImages[i].enabled = true;
                    }
                    else
                    {
                        selectedImages[i].enabled = false;
                    }
                }
                else
                {
                    if (_choices[i].Equals(changable.itemId))
                    {
                        _currentSelected = (i + 1).ToString();
                        selectedImages[i].enabled = true;
                    }
                    else
                    {
                        selectedImages[i].enabled = false;
                    }
                }
                i++;
            }
        }
        // Hides the slots that no matching row filled, from the first unused index through the
        // sixth.
        for (; i < 6; i++)
        {
            choiceImages[i].enabled = false;
            choiceButtons[i].SetActive(false);
            selectedImages[i].enabled = false;
        }

        ShowMenu();
    }

    /// <summary>
    /// Returns early when the GameObject is inactive; otherwise plays the hide sound and starts
    /// HideMenu, which ends by destroying the GameObject.
    /// </summary>
    public void Close()
    {

        if (gameObject.activeSelf == false)
        {
            return;
        }
        SoundManager.Instance.TryPlaySound("OnSideMenuHide");
        HideMenu();
    }

    /// <summary>
    /// Closes the menu, calls EndMenu on the level's menu manager and drops the slot reference.
    /// </summary>
    public void ColliderClose()
    {
        Close();
        TMLevel.Instance.menuMenuManager.EndMenu();
        changable = null;
    }

    /// <summary>
    /// The slot index is the last character of the clicked button's name read as a digit and made
    /// zero-based, so a name ending in "3" selects index 2.
    /// </summary>
    public void ChoiceHandler(GameObject go)
    {
        int result;
        int.TryParse(go.name[go.name.Length - 1].ToString(), out result);
        result--;
        if (_isItemAvailable[result])
        {
            if (changable != null)
            {
                TMLevel.Instance.menuMenuManager.ChangeItem(changable, _choices[result], _slots[result], _disable[result],
                    _linkedSlots[result], _linkedItems[result]);

                // Fresh empty lists replace the captured row data once it has been handed to
                // ChangeItem.
                _choices = new List<string>();
                _slots = new List<string>();
                _disable = new List<string>();
                _linkedSlots = new List<string>();
                _linkedItems = new List<string>();

                SoundManager.Instance.TryPlaySound("SwitchShopItems");
            }

            var goIndex = go.name[go.name.Length - 1].ToString();
            int intGoIndex;
            if (int.TryParse(goIndex, out intGoIndex))
            {
                foreach (var item in selectedImages)
                {
                    item.gameObject.SetActive(false);
                }
                selectedImages[intGoIndex - 1].gameObject.SetActive(true);
            }

            Close();

            // The particles attach to the slot before changable is cleared, since
            // ShowUnlockParticles reads its transform.
            ShowUnlockParticles(changable);
            changable = null;
        }
        else
        {
            // For a locked slot, fills the [AMOUNT] and [COUNT] placeholders with the stored
            // requirement and progress and shows the bubble at the button's position.
            bubbleTitle.text = LangManager.Instance["itemUpgradeTitle_" + changable.category].Replace("[AMOUNT]", _requirement[result].ToString());
            bubbleDesc.text = LangManager.Instance["itemUpgradeDesc"].Replace("[AMOUNT]",
                _requirement[result].ToString())
                .Replace("[COUNT]", _progress[result].ToString());

            bubble.transform.position = go.transform.position;
            bubble.GetComponent<Animator>().Play("BubbleShow");
        }
    }

    /// <summary>
    /// Instantiates the sparkle prefab on first use and afterwards reuses that one ParticleSystem,
    /// moving it under the given slot and restarting it.
    /// </summary>
    private void ShowUnlockParticles(SlotItem si)
    {
        //Get Particles
        if (_starBurstParticles == null)
        {
            var particlesPrefab = Resources.Load("Prefabs/Particles/UnlockSparkles") as GameObject;
            var particles = Instantiate(particlesPrefab);
            _starBurstParticles = particles.GetComponent<ParticleSystem>();
        }

        _starBurstParticles.transform.SetParent(si.transform);
        _starBurstParticles.transform.position = si.transform.position;
        _starBurstParticles.transform.localScale = Vector3.one;
        _starBurstParticles.gameObject.SetActive(true);
        _starBurstParticles.Play();
        si.KillParticles(_starBurstParticles.gameObject, 0f);
    }


    /// <summary>
    /// Sets up the bubble's side flag and hidden state and caches the clip durations; run it before
    /// CallChoice, or the show and hide delays read zero.
    /// </summary>
    public void Initialize()
    {
        _defaultSprite = choiceImages[0].sprite;


        bubble.GetComponent<Animator>().SetBool("isRightSide", _isRightSide);
        bubble.GetComponent<Animator>().Play("BubbleHidden");
        changable = null;

        _frameShowTime = Utils.GetAnimationClipDuration(animator, "MenuShow");
        _infoHideTime = Utils.GetAnimationClipDuration(animator, "InfoHide");
    }

    /// <summary>
    /// A left click that hits no UI element and no 2D collider at the main camera's world point
    /// closes the menu through ColliderClose; clicks on UI leave it open.
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            var hit = Physics2D.Raycast(HUD.Instance.camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;
            List<RaycastResult> raysastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, raysastResults);
            if (raysastResults.Count > 0)
                return;
            hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (!hit)
            {
                ColliderClose();

            }
        }
   
}


    /// <summary>
    /// Each bonus label is the first Text found under its bonusList entry.
    /// </summary>
    private void LoadLangTranslations()
    {

      
        legendHeader.text = LangManager.Instance["itemBonus_header"];
        bonusList[0].transform.GetComponentInChildren<Text>().text = LangManager.Instance["itemBonus_burn"];
        bonusList[1].transform.GetComponentInChildren<Text>().text = LangManager.Instance["itemBonus_spill"];
        bonusList[2].transform.GetComponentInChildren<Text>().text = LangManager.Instance["itemBonus_tip"];
        bonusList[3].transform.GetComponentInChildren<Text>().text = LangManager.Instance["itemBonus_quick"];
    }

    
    /// <summary>
    /// Toggles the info panel on animator layer 1 and keeps _infoShown in step with it.
    /// </summary>
    public void SwapInfoState()
    {
        if (_infoShown)
            animator.Play("InfoHide", 1);
        else
            animator.Play("InfoShow", 1);

        _infoShown = !_infoShown;
    }

    /// <summary>
    /// The frame plays on layer 0; the info panel on layer 1 is shown only after the MenuShow clip
    /// length has passed.
    /// </summary>
    void ShowMenu()
    {
        animator.Play("MenuShow", 0);

        this.DelayedCall(_frameShowTime, () =>
        {
            animator.Play("InfoShow", 1);
            _infoShown = true;
        });
    }

    /// <summary>
    /// If the info panel is up it hides first and the frame waits InfoHide's length; in both paths
    /// the GameObject is destroyed once MenuHide's clip length elapses.
    /// </summary>
    void HideMenu()
    {
        
        bubble.GetComponent<Animator>().Play("BubbleHidden");
        if (_infoShown)
        {
            animator.Play("InfoHide", 1);
            this.DelayedCall(_infoHideTime, () =>
            {
                animator.Play("MenuHide", 0);
                _infoShown = false;
                Destroy(this.gameObject, Utils.GetAnimationClipDuration(animator, "MenuHide"));
            });
        }
        else
        {

            animator.Play("MenuHide", 0);
            _infoShown = false;
            Destroy(this.gameObject, Utils.GetAnimationClipDuration(animator, "MenuHide"));
        }
    }
}
