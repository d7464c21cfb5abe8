/*
 * Runs a two-step rating prompt. On Start, each label field, which holds a localization key, is
 * replaced by its translated text, so the dialogs should be shown only after Start. A yes on the
 * welcome alert opens the rate screen. A no opens a second alert that offers to write to the
 * support address or close.
 */
using UnityEngine;

namespace PaperPlaneTools
{
public class TMRateDialogs : MonoBehaviour
{
	public TMRateUs rateScreen;

	//Welcome rate screen
	[Header ("WELCOME DIALOG:")]
	public string welcomeRateTitle = "gui_WelcomeRateTitle";
	public string yesButton = "gui_rateYesButton";
	public string noButton = "gui_rateNoButton";

	//Dislike dialog
	[Header ("DISLIKE DIALOG:")]
	public string eMail = "mobilesupport@studio.example";
	public string dislikeTitle = "gui_dislikeTitle";
	public string sendMail = "gui_sendMail";
	public string close = "gui_close";

	// Use this for initialization
	void Start () {

		welcomeRateTitle = Singleton<LangManager>.Instance [welcomeRateTitle];
		yesButton = Singleton<LangManager>.Instance [yesButton];
		noButton = Singleton<LangManager>.Instance [noButton];
		dislikeTitle = Singleton<LangManager>.Instance [dislikeTitle];
		sendMail = Singleton<LangManager>.Instance [sendMail];
		close = Singleton<LangManager>.Instance [close];
	}

	public void ShowWelcomeRatingScreen ()
	{
		new Alert (string.Empty, welcomeRateTitle)
			.SetPositiveButton (yesButton, onLikeButton)
			.SetNegativeButton (noButton, onDislikeButton)
			.Show ();
	}

	void onLikeButton ()
	{
		rateScreen.ShowRateBox ();
	}

	void onDislikeButton ()
	{
        new Alert(string.Empty, dislikeTitle)
            .SetPositiveButton(sendMail, sendFeedback)
            .SetNegativeButton(close, null)
            .Show();
	}

	void sendFeedback() {

		// A mailto link passes the address to the device's mail handler.
		Application.OpenURL ("mailto:" + eMail);
	}
}
}
