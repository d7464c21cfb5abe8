/*
 * Presents the in-app purchase offer. On start it plays the exit animation of the level or CE menu
 * behind it, shows only the chapter product next in purchase order, and appends IAPManager's store
 * prices to the two labels. Buy forwards a product id to IAPManager and raises OnBuyStart.
 * RecieveConsoleLog shows a notification that can close the whole menu once dismissed. Hiding
 * replays the matching entry animation, chosen again by CEManager.inCEContent, so both ends read
 * that flag.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPMenu : TMBaseMenu
{
    public static event Action<string, ProductMetadata> OnBuyStart;
    IAPManager IAP;
    string IAPMenuProductToShow;
    public UnityEngine.UI.Text chapterPriceText;
    public UnityEngine.UI.Text fullPriceText;
    string chapterPriceBackup;
    string fullPriceBackup;

    public GameObject NotificationPanel;
    public UnityEngine.UI.Text NotificationTitle;
    public UnityEngine.UI.Text NotificationDesc;
    bool ShouldCloseAll;

    [Serializable]
    public struct PresentedProducts { public string ChapterName; public GameObject ChapterContent; }
    public static event System.Action OnReach;
    public override void OnStart()
    {
        // Labels start from these localization keys, and ShowContent appends the price to whatever
        // text they hold at that point.
        chapterPriceBackup = "#gui_chapterTitle";
        fullPriceBackup = "#gui_fullDescTitle";
        chapterPriceText.text = chapterPriceBackup;
        fullPriceText.text = fullPriceBackup;

        IAP = FindObjectOfType<IAPManager>();

        // Captures the Buy-all container's layout position only once, so later offsets applied in
        // ShowContent are measured from the original spot instead of compounding.
        if (buyAllPosition == Vector3.zero)
        {
            buyAllPosition = new Vector3(BuyAllContainer.transform.localPosition.x, BuyAllContainer.transform.localPosition.y, BuyAllContainer.transform.localPosition.z);
        }

        base.OnStart();
        Singleton<LangManager>.Instance.TranslateTextObjects(this.gameObject);

        if (CEManager.inCEContent)
        {
            MeggieCEMenu menu = UnityEngine.Object.FindObjectOfType<MeggieCEMenu>();
            Animator anim = menu.GetComponent<Animator>();
            anim.Play("WindowOut");
        }
        else
        {
            MeggieLevelMenu menu = UnityEngine.Object.FindObjectOfType<MeggieLevelMenu>();
            Animator anim = menu.GetComponent<Animator>();
            anim.Play("LM_Exit");
        }
        
        Show(0.0f);
        ShowContent();

        if (OnReach != null)
        {
            OnReach();
        }
    }

    public bool isInPurchaseMode = false;

    public GameObject ChaptersContainter;
    public GameObject BuyAllContainer;
    public float BuyAllOffset = 200;
    Vector3 buyAllPosition = Vector3.zero;
    public PresentedProducts[] ProductsToBuy;
    public void ShowContent()
    {
        isInPurchaseMode = true;

        // Picks the first chapter from 2 to 7 not yet bought, e.g. purchased "2" and "3" gives
        // "4"; with nothing bought, or all six bought, it stays "2".
        string lastActiveChapter = "2";

        if (IAPManager.PurchasedChapters.Count > 0)
        {
            for (int i = 2; i <= 7; i++)
            {
                if (IAPManager.PurchasedChapters.Contains(i.ToString()))
                {
                    continue;
                }
                else
                {
                    lastActiveChapter = i.ToString();
                    break;
                }

            }
        }

        for (int m = 0; m < ProductsToBuy.Length; m++)
        {
            PresentedProducts product = ProductsToBuy[m];
            // Matching is by substring, so every product whose ChapterName contains the chapter
            // digit is shown, and the last match in the array becomes IAPMenuProductToShow.
            if (product.ChapterName.Contains(lastActiveChapter))
            {
                IAPMenuProductToShow = product.ChapterName;
                product.ChapterContent.gameObject.SetActive(true);
            }
            else
            {
                product.ChapterContent.gameObject.SetActive(false);
            }
        }

        string price = IAP.GetProductInfo(IAPMenuProductToShow).localizedPriceString;
        string FullPrice = IAP.GetProductInfo("mm.chapter_all").localizedPriceString;
        chapterPriceText.text = chapterPriceText.text + " " + price;
        fullPriceText.text = fullPriceText.text + " " + FullPrice;

        // In CE content, unless the next chapter is 5, the chapter offer is hidden and Buy-all
        // moves up by BuyAllOffset; the two-argument Vector3 sets z to 0.
        if (CEManager.inCEContent && lastActiveChapter != "5")
        {
            ChaptersContainter.gameObject.SetActive(false);
            BuyAllContainer.transform.localPosition = new Vector3(buyAllPosition.x, buyAllPosition.y + BuyAllOffset);
        }
        else
        {
            ChaptersContainter.gameObject.SetActive(true);
            BuyAllContainer.transform.localPosition = buyAllPosition;
        }
    }


    public void RecieveConsoleLog(string titleLog, string descLog, bool close = false)
    {
        // Kept until CloseNotificationPanel, which then also exits this menu.
        ShouldCloseAll = close;
        NotificationTitle.text = titleLog;
        NotificationDesc.text = descLog;

        NotificationPanel.GetComponent<Animator>().Play("WindowIn");
        Singleton<LangManager>.Instance.TranslateTextObject(NotificationTitle);
        Singleton<LangManager>.Instance.TranslateTextObject(NotificationDesc);
    }

    public void CloseNotificationPanel()
    {
        NotificationPanel.GetComponent<Animator>().Play("WindowOut");
        if (ShouldCloseAll)
        {
            OnExitButton();
        }
        
    }

    public override void OnHideStart()
    {
        base.OnHideStart();
        // Tries a sound named after this type, "OnIAPMenuHide", and falls back to the generic menu
        // sound when that one does not play.
        if (!Singleton<SoundManager>.Instance.TryPlaySound("On" + this.GetType().FullName + "Hide", 0.0f))
        {
            Singleton<SoundManager>.Instance.TryPlaySound("OnMenuHide", 0.0f);
        }
    }
    public override void OnHideComplete()
    {
        base.OnHideComplete();

        if (CEManager.inCEContent)
        {
            TMUIManager.Instance.ChangeFSMState("OnCompleteCE");
            MeggieCEMenu menu = UnityEngine.Object.FindObjectOfType<MeggieCEMenu>();
            Animator anim = menu.GetComponent<Animator>();
            anim.Play("WindowIn");
        }
        else
        {
            TMUIManager.Instance.ChangeFSMState("OnComplete");
            MeggieLevelMenu menu = UnityEngine.Object.FindObjectOfType<MeggieLevelMenu>();
            Animator anim = menu.GetComponent<Animator>();
            anim.Play("LM_Enter");
        }
    }

    public override void OnExitButton()
    {
        // Ignored while any menu is mid-transition, so a second tap cannot start another hide.
        if (BaseMenu._changingState)
        {
            return;
        }
        isInPurchaseMode = false;
        this.Hide(0.0f);
    }

    public void Buy(string product)
    {
        IAP.BuyProductID(product);
        if (OnBuyStart != null)
        {
            OnBuyStart(product, IAP.GetProductInfo(product));
        }
	}
}
