/*
 * Describes one outgoing link as enum choices and turns device and choice data into query-string
 * pieces for GHLinkGenerator. GetResponse then opens the resulting link in the system browser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class GHLinkData
{
    public enum Action { up, fbpost ,like,support, video}; //AC
    public enum Games { mm1,d14, d15, fabulous2, fabulous3, hm3, ss1, mc1, dc1 } //Subject or Game
    public enum Partners { appstore, pellano, calravan, none } //Partners
    public enum PrintOnBrowser { no, yes }

    public Action action;
    public Games game;
    public Partners partner;
    public PrintOnBrowser printOnBrowser;


    /// <summary>
    /// Reads the Android secure-settings android_id through the content resolver of the current
    /// Unity activity, and returns an empty string when the value is null. It relies on Android
    /// Java classes.
    /// </summary>
    public string GetDeviceID()
    {
        string result = string.Empty;

        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject resolver = ca.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass secureSettings = new AndroidJavaClass("android.provider.Settings$Secure");
        result = secureSettings.CallStatic<string>("getString", resolver, "android_id");      
        
	    if(result == null)
        {
            result = String.Empty;
        }

        return result;
    }

    /// <summary>
    /// Maps the runtime platform to a short name, splitting iOS into ipad or iphone by device
    /// model; any other platform gives an empty string.
    /// </summary>
    public string GetPlatform()
    {
        string result = string.Empty;
        if (Application.platform == RuntimePlatform.WindowsPlayer) { result = "pc"; }
        if (Application.platform == RuntimePlatform.OSXPlayer) { result = "mac"; }
        if (Application.platform == RuntimePlatform.Android) { result = "android"; }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (SystemInfo.deviceModel.Contains("iPad")) { result = "ipad"; }
            else { result = "iphone"; }
        }
        return result;
    }

    /// <summary>
    /// Adds the print flag piece only when printOnBrowser is yes.
    /// </summary>
    public string ShouldPrintOnBrowser()
    {
        string result = string.Empty;

        if (printOnBrowser == PrintOnBrowser.yes) { result = "&printOnBrowser=true"; }

        return result;
    }

    /// <summary>
    /// Returns &amp;partner= followed by the enum name, e.g. &amp;partner=appstore, or an empty
    /// string for none.
    /// </summary>
    public string GetPartner()
    {
        string result = "&partner=";

        if (partner == Partners.none) { result = string.Empty; }
        else { result += partner.ToString(); }

        return result;
    }

    /// <summary>
    /// Coroutine: waits for the request to finish, then opens the LOCATION response header as a URL
    /// if it is present. Otherwise, and on any error, it opens the requested URL itself.
    /// </summary>
    public static IEnumerator GetResponse(WWW adress)
    {
        Debug.Log("Start connection to " + adress.url);
        yield return adress;

        if (adress.error == null)
        {
            Debug.Log("Connection ok");
            if (adress.responseHeaders.ContainsKey("LOCATION"))
            {
                Debug.Log("GoTo based on header");
                Application.OpenURL(adress.responseHeaders["LOCATION"]);
            }
            else
            {
                Debug.Log("Missing header, going by base url");
                Application.OpenURL(adress.url);
            }
        }
        else
        {
            Debug.Log("Error connecting");
            Debug.Log(adress.error);
            Debug.Log("Trying to go to base url");
            Application.OpenURL(adress.url);
        }
    }
}
