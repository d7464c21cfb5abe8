/*
 * Turns Unity IAP purchase and initialization failure reasons into localization keys, then returns
 * LangManager's text for that key. IAPManager passes the result straight to the IAP menu as the
 * description of an error.
 */
using UnityEngine;

using UnityEngine.Purchasing;

public class IAPErrorTranslator
{
	public string TranslateErrorCode(PurchaseFailureReason code)
    {
		string text = string.Empty;

		// The checks are separate ifs, not else-ifs, but a reason equals only one value, so at
		// most one key is chosen.
		if (code == PurchaseFailureReason.PurchasingUnavailable) {
			text = "guiError_purchasingUnavailable";
		}
		if (code == PurchaseFailureReason.ExistingPurchasePending) {
			text = "guiError_existingPurchasePending";
		}
		if (code == PurchaseFailureReason.ProductUnavailable) {
			text = "guiError_productUnavailable";
		}
		if (code == PurchaseFailureReason.SignatureInvalid) {
			text = "guiError_signatureInvalid";
		}
		if (code == PurchaseFailureReason.UserCancelled) {
			text = "guiError_userCancelled";
		}
		if (code == PurchaseFailureReason.PaymentDeclined) {
			text = "guiError_paymentDeclined";
		}
		if (code == PurchaseFailureReason.DuplicateTransaction) {
			text = "guiError_duplicateTransaction";
		}
		if (code == PurchaseFailureReason.Unknown) {
			text = "guiError_unknown";
		}
		// GetTextOrNull gets the key exactly as chosen above, so a reason with no branch sends the
		// initial value unchanged.
		string textTranslated = LangManager.Instance.GetTextOrNull (text);
		return textTranslated;
	}

	public string TranslateInitErrorCode(InitializationFailureReason reason)
	{
		string text = string.Empty;

		if (reason == InitializationFailureReason.PurchasingUnavailable) {
			text = "guiError_purchasingDisabled";
		}
		// Init failures use their own keys, even where the reason name matches a purchase reason.
		if (reason == InitializationFailureReason.NoProductsAvailable) {
			text = "guiError_noProducts";
		}
		if (reason == InitializationFailureReason.AppNotKnown) {
			text = "guiError_AppUnknown";
		}
		string textTranslated = LangManager.Instance.GetTextOrNull (text);
		return textTranslated;
	}
		
}
