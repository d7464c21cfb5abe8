/*
 * Runs Unity IAP. It builds the store configuration from the default product catalog, handles the
 * store callbacks, validates receipts, and turns purchased product ids into chapter numbers in the
 * static PurchasedChapters list. Chapters 2 to 7 are mirrored in PlayerPrefs under
 * "unlockedChapter_" keys holding "true" or "false". Awake creates any missing keys and reloads
 * the true ones, and each valid purchase or failed validation writes the list back. IAPMenu,
 * LevelMenu and MeggieCEMenu are found with FindObjectOfType and told about results.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAPManager : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Static, so every IAPManager instance shares one store connection, and a later instance's
	/// Start skips initialization once it exists.
	/// </summary>
	private static IStoreController storeController;
	private static IExtensionProvider storeExtensions;

	public static List<string> PurchasedChapters = new List<string>();
	public static List<string> ChaptersToAnimate = new List<string>();
	/// <summary>
	/// Holds the product ids read from validated receipts, which ValidityCheck uses to decide which
	/// purchases to keep.
	/// </summary>
	public static List<string> ValidatedChapters = new List<string>(); // from receipt validation
	
	private IAppleExtensions m_AppleExtensions;
	private IAPErrorTranslator errorTranslator;
	private ProductCatalog catalog;

	public static event Action<string, ProductMetadata> OnBuy;

	private void Awake()
	{
		// ReadChapterStates runs first so every chapter key exists before LoadBackupList reads it.
		ReadChapterStates();

		LoadBackupList();

		errorTranslator = new IAPErrorTranslator();
	}

	private void Start()
	{
		if (storeController == null) 
		{
			InitializePurchasing();
		}
	}
		
	public void InitializePurchasing() 
	{
		if (IsInitialized()) 
		{
			Debug.Log("Already initialised, returning");
			return;
		}

		catalog = ProductCatalog.LoadDefaultCatalog();

		var module = StandardPurchasingModule.Instance();
		var builder = ConfigurationBuilder.Instance(module);

		// Products with store-specific ids are registered under those ids, and the others under
		// their catalog id only.
		foreach (var item in catalog.allProducts)
		{
			if (item.allStoreIDs.Count > 0)
			{
				var ids = new IDs();
				foreach (var storeID in item.allStoreIDs)
				{
					ids.Add(storeID.id, storeID.store);
				}
				builder.AddProduct(item.id, item.type, ids);
			}
			else
			{
				builder.AddProduct(item.id, item.type);
			}
		}

		// This call is asynchronous: the result comes later through OnInitialized or
		// OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized()
	{
		// Both are set together in OnInitialized, so a null means initialization has not finished
		// or failed.
		return (storeController != null && storeExtensions != null);
	}

	public void BuyProductID(string productId)
	{
		if (IsInitialized()) 
		{
			Product product = storeController.products.WithID(productId);
			if (product !=null) {
				Debug.Log(product.definition.id);
				Debug.Log(product.availableToPurchase);
			}

			if (product != null && product.availableToPurchase) 
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				//Buying Products Asynchronously (via callback)
				storeController.InitiatePurchase(product);
			}
			else 
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				NotifyIAPMenu("#gui_errorIAP", "#gui_errorNotFoundOrAvailable");
			}
		}
		else 
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
			NotifyIAPMenu("#gui_errorIAP", "#gui_errorNotConnectedToShop");
		}

	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("On initialised");

		// Overall Purchasing system, configured with products for this application.
		storeController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		storeExtensions = extensions;

		// The Apple extension stored here is also used by AppleRestoreTransaction, which therefore
		// needs initialization to have finished.
		m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
		// Sets the callback to be invoked when App Store informs app there is a deferred purchase.
		m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("Initialise failed: " + error);

		string text = errorTranslator.TranslateInitErrorCode(error);
		NotifyIAPMenu ("#gui_errorInitFailed", text);
	}
		
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) 
	{
		// this means validation success
        bool validPurchase = true; 

		// Validate throws IAPSecurityException for a receipt that fails, and that exception drives
		// the catch branch below.
		CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
			AppleTangle.Data(), Application.identifier);

		try {
			// On Google Play, result has a single product ID.
			// On Apple stores, receipts contain multiple products.
			IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);

			// The validated product receipt is returned on the result
			Debug.Log("Receipt is valid. Contents:");

			// For informational purposes, we list the receipt(s)
			foreach (IPurchaseReceipt productReceipt in result)
			{
				// Full product ids are stored, not chapter numbers, and an id can be added more
				// than once.
				ValidatedChapters.Add(productReceipt.productID);
				Debug.Log ("validatedID: " + productReceipt.productID);
				Debug.Log("validatedDate: " + productReceipt.purchaseDate);
				Debug.Log("validatedTransaction: " + productReceipt.transactionID);
			}
		} catch (IAPSecurityException) {
			Debug.Log("Invalid receipt, not unlocking content");
			// An invalid receipt shows an error, closes the menu, and rebuilds PurchasedChapters
			// from validated receipts only.
			NotifyIAPMenu("#gui_errorIAP", "#gui_errorValidity", true);
			ValidityCheck();
            validPurchase = false;
		}

		if (validPurchase) {
            // create notification when adding new item to a list
            string chapterToAdd = e.purchasedProduct.definition.id;
            // The second '_' field of the product id gives the chapters: "all", or numbers joined
            // by '.'. For example, a product "pack_3.4" adds "3" and "4" unless they are already
            // present.
            string[] chapterArray = chapterToAdd.Split('_');
            Debug.Log ("Unlocked chapter/s " + chapterArray[1]);

            if (chapterArray[1] == "all")
            {
                // "all" unlocks chapters 2 to 7.
                for (int i = 2; i <= 7; i++)
                {
                    if (!PurchasedChapters.Contains(i.ToString()))
                    {
                        PurchasedChapters.Add(i.ToString());
                        // Only newly added chapters are queued for the unlock animation.
                        ChaptersToAnimate.Add(i.ToString());
                    }
                }
            }
            else
            {
                string[] innerArray = chapterArray[1].Split('.'); 
                
                foreach (var item in innerArray)
                {
                    if (!PurchasedChapters.Contains((item)))
                    {
                        PurchasedChapters.Add(item);
                        ChaptersToAnimate.Add(item);
                    }
                }
            }

            // reset list if not in purchase mode
            IAPMenu iapMenu = FindObjectOfType<IAPMenu>();
            // The animation queue is kept only while an IAP menu is open in purchase mode.
            if (iapMenu == null ||!iapMenu.isInPurchaseMode)
            {
                ChaptersToAnimate.Clear();
            }

            LevelMenu levelMenu = FindObjectOfType<LevelMenu> ();

            if (levelMenu != null) {
                levelMenu.CheckUnlockedChapters ();
            }

            // The extras menu is refreshed only in CE content and only once chapter 7 is owned.
            if (CEManager.inCEContent && PurchasedChapters.Contains("7"))
            {
                FindObjectOfType<MeggieCEMenu>().CheckUnlockedChaptersExtras();
            }

            NotifyIAPMenu("#gui_successIAP", "#gui_paymentComplete", true);
            SaveNewChapterStates();
        }

        // Notify the rest of the application that the purchase is completed
        if (OnBuy != null)
        {
            // Listeners hear about the purchase even when its receipt failed validation.
            OnBuy(e.purchasedProduct.definition.id, e.purchasedProduct.metadata);
        }
        
		// The purchase is reported as finished on both the valid and the invalid path.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		string text = errorTranslator.TranslateErrorCode(p);
		NotifyIAPMenu ("#gui_paymentFailed", text);
	}


	/// <summary>
	/// Keeps only store products whose full id appears in ValidatedChapters, then rebuilds
	/// PurchasedChapters from those ids.
	/// </summary>
	private void ValidityCheck() // on failed transaction
	{

		// save temp list
		List<string> validatedPurchases = new List<string>();
		
		// based on original list of purchased products
		foreach (var item in storeController.products.all)
		{
			if (ValidatedChapters.Contains(item.definition.id))
			{
				validatedPurchases.Add(item.definition.id);
				Debug.Log (item.definition.id + " is validated");
			}
		}

		// Clearing first drops every chapter without a validated receipt, and SaveNewChapterStates
		// then stores those chapters as "false".
		PurchasedChapters.Clear ();
		if (validatedPurchases.Count > 0)
		{
			if(validatedPurchases.Contains("all"))
			{
				for (int i = 2; i <= 7; i++)
				{
					PurchasedChapters.Add(i.ToString());
				}
			}
			else
			{
				foreach (var item in validatedPurchases)
				{
					// Each id is parsed as in ProcessPurchase: the second '_' field is split on
					// '.'.
					string[] wordArray = item.Split('_');

					string[] innerArray = wordArray[1].Split('.');

					foreach (var item2 in innerArray)
					{
						if (!PurchasedChapters.Contains((item2)))
						{
							PurchasedChapters.Add(item2);
						}
					}
				}
			}
		}

		LevelMenu levelMenu = FindObjectOfType<LevelMenu> ();
        
        if (levelMenu != null) {
            levelMenu.CheckUnlockedChapters ();
		}
		
		if (CEManager.inCEContent)
		{
			FindObjectOfType<MeggieCEMenu>().CheckUnlockedChaptersExtras();
		}

		SaveNewChapterStates();
	}

	/// <summary>
	/// Returns the metadata of the first purchasable product whose id contains the given text and
	/// throws if there is none. It needs the store to be initialized.
	/// </summary>
	public ProductMetadata GetProductInfo(string ProductNameIndex)
	{
		foreach (Product e in storeController.products.all) {
			Debug.Log ("Found products " + e.definition.id);
			if (e.availableToPurchase && e.definition.id.Contains(ProductNameIndex)) {
				return e.metadata;
			}
		}

		throw new Exception ("Product " + ProductNameIndex + " not found");
	}

	/// <summary>
	/// Does nothing when no IAPMenu is in the scene, so messages from other scenes are dropped.
	/// </summary>
	private void NotifyIAPMenu(string titleLog, string descLog, bool close = false)
    {
        IAPMenu iapMenu = FindObjectOfType<IAPMenu> ();

		if (iapMenu != null) {
			iapMenu.RecieveConsoleLog(titleLog, descLog, close);
		}
	}

	private void OnDeferred(Product item)
	{
		string lang = LangManager.Instance.GetTextOrNull ("gui_productIAP");
		// The localized label is joined directly to the raw product id.
		string productLog = lang + item.definition.id; 
		NotifyIAPMenu ("#gui_deferredIAP", productLog);
	}

	public void AppleRestoreTransaction()
	{
		m_AppleExtensions.RestoreTransactions(OnTransactionsRestored);
	}

	private void OnTransactionsRestored(bool success)
	{
	}

	/// <summary>
	/// Creates any missing chapter key as "false" and saves PlayerPrefs only when something was
	/// created.
	/// </summary>
	private void ReadChapterStates()
	{
		string keyName = "unlockedChapter_";
		bool keyMod = false;

		for (int i = 2; i <= 7; i++)
		{
			string finalKeyName = keyName + i.ToString();
			
			if (!PlayerPrefs.HasKey(finalKeyName))
			{
				PlayerPrefs.SetString(finalKeyName, "false");
				keyMod = true;
			}
		}

		if (keyMod)
			PlayerPrefs.Save();
	}

	/// <summary>
	/// Flips only the keys whose stored value differs from PurchasedChapters, and saves only if a
	/// key changed.
	/// </summary>
	private void SaveNewChapterStates()
	{
		string keyName = "unlockedChapter_";
		bool keyMod = false;

		for (int i = 2; i <= 7; i++)
		{
			string ci = i.ToString();
			string finalKeyName = keyName + ci;

			if (PurchasedChapters.Contains(ci))
			{
				if (PlayerPrefs.GetString(finalKeyName) == "false")
				{
					PlayerPrefs.SetString(finalKeyName, "true");
					keyMod = true;
				}
			}
			else
			{
				if (PlayerPrefs.GetString(finalKeyName) == "true")
				{
					PlayerPrefs.SetString(finalKeyName, "false");
					keyMod = true;
				}
			}
		}

		if (keyMod)
			PlayerPrefs.Save();
		
		ChapterBackupLogger();
	}

	/// <summary>
	/// Restores owned chapters from the saved "true" keys without adding duplicates, so purchases
	/// survive without a store connection.
	/// </summary>
	private void LoadBackupList()
	{
		string keyName = "unlockedChapter_";

		for (int i = 2; i <= 7; i++)
		{
			string ci = i.ToString();
			string finalKeyName = keyName + ci;
			if (PlayerPrefs.GetString(finalKeyName) == "true")
			{
				if (!PurchasedChapters.Contains(ci))
					PurchasedChapters.Add(ci);
			}
		}

		LevelMenu levelMenu = FindObjectOfType<LevelMenu> ();

		if (levelMenu != null) {
			levelMenu.CheckUnlockedChapters ();
		}
		ChapterBackupLogger();
	}

	/// <summary>
	/// Writes the stored state of each chapter key to the debug log.
	/// </summary>
	private void ChapterBackupLogger()
    {
		string keyName = "unlockedChapter_";

		for (int i = 2; i <= 7; i++)
		{
			string ci = i.ToString();
			string finalKeyName = keyName + ci;

			if (PlayerPrefs.HasKey(finalKeyName))
			{
				Debug.Log(finalKeyName + " " + PlayerPrefs.GetString(finalKeyName));
			}
			else {
				Debug.Log("No key for chapter: " + finalKeyName);

			}
		
		}
	}
}
